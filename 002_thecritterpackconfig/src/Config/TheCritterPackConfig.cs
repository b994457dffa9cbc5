/*
 * Holds one on/off switch per critter, each true by default, and is the shape of the mod's JSON
 * config file.
 */
namespace thecritterpack.Config
{
    internal class TheCritterPackConfig
	{
		/// <summary>
		/// Each public field becomes one key in the stored JSON, and ModConfig maps it to a world
		/// config flag of the same name plus "Enabled".
		/// </summary>
		public bool Hedgehog = true;
		public bool Yak = true;
		public bool Duck = true;
		public bool Squirrel = true;
		public bool Woodlouse = true;
		public bool Crow = true;
		public bool Crab = true;
		public bool Robin = true;
		public bool Waxwing = true;
		public bool Snail = true;
		public bool Fieldmouse = true;
		public bool Housesparrow = true;
		public bool Chipmunk = true;
		public TheCritterPackConfig()
		{
		}
		/// <summary>
		/// Copies every switch from a loaded config, so storing the copy writes the user's values
		/// back out.
		/// </summary>
		public TheCritterPackConfig(TheCritterPackConfig previousConfig)
		{
			Hedgehog = previousConfig.Hedgehog;
			Yak = previousConfig.Yak;
			Duck = previousConfig.Duck;
			Squirrel = previousConfig.Squirrel;
			Woodlouse = previousConfig.Woodlouse;
			Crow = previousConfig.Crow;
			Crab = previousConfig.Crab;
			Robin = previousConfig.Robin;
			Waxwing = previousConfig.Waxwing;
			Snail = previousConfig.Snail;
			Fieldmouse = previousConfig.Fieldmouse;
			Housesparrow = previousConfig.Housesparrow;
			Chipmunk = previousConfig.Chipmunk;
		}
	}
}
