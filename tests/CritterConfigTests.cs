/*
 * Checks the critter config file written under ModConfig at start: a missing file is created with
 * all thirteen critters enabled, an edited file keeps its false entries and gains the missing ones
 * as true, and text that is not JSON is replaced by the defaults. Each test reads both the written
 * file and the show config output.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class CritterConfigTests
    {
        private static readonly string[] Critters = { "Hedgehog", "Yak", "Duck", "Squirrel", "Woodlouse", "Crow", "Crab", "Robin", "Waxwing", "Snail", "Fieldmouse", "Housesparrow", "Chipmunk" };

        [Fact]
        public void FirstStartWritesTheFileAndEnablesEveryCritter()
        {
            using Game game = new Game();
            JObject file = JObject.Parse(File.ReadAllText(game.ConfigFile("CrittersPackageConfig.json")));
            string config = game.Run("show config");
            foreach (string critter in Critters)
            {
                Assert.True((bool)file[critter]);
                Assert.Contains(critter + "Enabled: True", config);
            }
        }

        [Fact]
        public void AnEditedFileSwitchesCrittersOffAndIsWrittenBackWhole()
        {
            using Game game = new Game(critterConfig: "{ \"Yak\": false, \"Crab\": false, \"Duck\": true }");
            string config = game.Run("show config");
            Assert.Contains("YakEnabled: False", config);
            Assert.Contains("CrabEnabled: False", config);
            Assert.Contains("ChipmunkEnabled: True", config);
            JObject file = JObject.Parse(File.ReadAllText(game.ConfigFile("CrittersPackageConfig.json")));
            // Thirteen is the length of Critters: the given file had three keys, so ten were added
            // as true when written back.
            Assert.Equal(13, file.Count);
            Assert.False((bool)file["Yak"]);
            Assert.True((bool)file["Chipmunk"]);
        }

        [Fact]
        public void ABrokenFileIsReplacedByTheDefaults()
        {
            using Game game = new Game(critterConfig: "not json {");
            Assert.DoesNotContain("False", game.Run("show config"));
            Assert.True((bool)JObject.Parse(File.ReadAllText(game.ConfigFile("CrittersPackageConfig.json")))["Yak"]);
        }
    }
}
