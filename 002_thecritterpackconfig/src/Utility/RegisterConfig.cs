/*
 * Loads the critter switches from the mod's JSON config file, creating or rewriting that file as
 * needed, then copies each switch into the world config as a boolean named after the critter plus
 * "Enabled". RegisterConfig only starts ModConfig.ReadConfig, and ModConfig keeps the loaded
 * object in a static field that the copy step reads.
 */
using thecritterpack.Config;
using Vintagestory.API.Common;

namespace thecritterpack.Utility
{
    public class RegisterConfig : ModSystem
    {
        /// <summary>
        /// StartPre runs before the other start phases, so the flags are already set when later
        /// phases run.
        /// </summary>
        public override void StartPre(ICoreAPI api)
        {
            base.StartPre(api);
            ModConfig.ReadConfig(api);
        }
    }

    internal static class ModConfig
    {
        private static TheCritterPackConfig config;

        public static void ReadConfig(ICoreAPI api)
        {
            try
            {
                config = LoadConfig(api);
                // A null result is treated as a missing file: defaults are written, then read
                // back.
                if (config == null)
                {
                    GenerateConfig(api);
                    config = LoadConfig(api);
                }
                else
                {
                    // Storing a copy of the loaded values rewrites the file with every current
                    // field while keeping the user's choices.
                    GenerateConfig(api, config);
                }
            }
            catch
            {
                // Any exception while loading or storing replaces the file with all-true defaults,
                // which discards the user's settings.
                GenerateConfig(api);
                config = LoadConfig(api);
            }

            api.World.Config.SetBool("HedgehogEnabled", config.Hedgehog);
            api.World.Config.SetBool("DuckEnabled", config.Duck);
            api.World.Config.SetBool("YakEnabled", config.Yak);
            api.World.Config.SetBool("SquirrelEnabled", config.Squirrel);
            api.World.Config.SetBool("CrabEnabled", config.Crab);
            api.World.Config.SetBool("CrowEnabled", config.Crow);
            api.World.Config.SetBool("RobinEnabled", config.Robin);
            api.World.Config.SetBool("WoodlouseEnabled", config.Woodlouse);
            api.World.Config.SetBool("WaxwingEnabled", config.Waxwing);
            api.World.Config.SetBool("SnailEnabled", config.Snail);
            api.World.Config.SetBool("FieldmouseEnabled", config.Fieldmouse);
            api.World.Config.SetBool("HousesparrowEnabled", config.Housesparrow);
            api.World.Config.SetBool("ChipmunkEnabled", config.Chipmunk);
        }

        static TheCritterPackConfig LoadConfig(ICoreAPI api)
        {
            return api.LoadModConfig<TheCritterPackConfig>("CrittersPackageConfig.json");
        }

        static void GenerateConfig(ICoreAPI api)
        {
            api.StoreModConfig(new TheCritterPackConfig(), "CrittersPackageConfig.json");
        }

        static void GenerateConfig(ICoreAPI api, TheCritterPackConfig previousConfig)
        {
            api.StoreModConfig(new TheCritterPackConfig(previousConfig), "CrittersPackageConfig.json");
        }
    }
}
