/*
 * Exercises the chest upgrade items through typed game lines on a base chest at 2050 11 2050 that
 * holds granite in slots 0, 3 and 15 and copper ore in slot 4, with Bob and Ann joined. A
 * successful upgrade must swap the block into the extrachests domain, spread the slots over wider
 * rows, play the reinforce sound and use up the held item. Each refusal must leave block, slot 0
 * and held item as they were and play no sound. The client side only reports a wrong tier and
 * changes nothing.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Xunit;

namespace Tests
{
    public class ChestUpgradeTests
    {
        private static Game ChestWithItems(string chest = "game:chest-east", EnumAppSide side = EnumAppSide.Server)
        {
            Game game = new Game(side);
            game.Run("join Bob", "join Ann", "set 2050 11 2050 " + chest, "put 2050 11 2050 0 game:rock-granite 5",
                "put 2050 11 2050 3 game:rock-granite 3", "put 2050 11 2050 4 game:ore-poor-nativecopper-granite", "put 2050 11 2050 15 game:rock-granite 2");
            return game;
        }

        private static string Code(Game game) => game.Host.GetBlock(new BlockPos(2050, 11, 2050)).Code.ToString();

        [Fact]
        public void UpgradesAChestRowByRowThenAgainWithIron()
        {
            using Game game = ChestWithItems();
            // A non-zero angle, so the later assertion shows the angle is carried over to the
            // upgraded chest.
            game.Entity<BlockEntityGenericTypedContainer>(2050, 11, 2050).MeshAngle = 1.5f;
            string said = game.Run("Bob hold extrachests:chestupgrade-copper", "Bob use sneak", "Bob use 2050 11 2050 sneak");
            BlockEntityGenericTypedContainer chest = game.Entity<BlockEntityGenericTypedContainer>(2050, 11, 2050);
            Assert.Equal("extrachests:chest-east", Code(game));
            Assert.Equal(("copper", 6, 30, 1.5f), (chest.type, chest.quantityColumns, chest.Inventory.Count, chest.MeshAngle));
            Assert.Equal(5, chest.Inventory[0].Itemstack.StackSize);
            Assert.Equal(3, chest.Inventory[3].Itemstack.StackSize);
            // The expected slots fit rows of four becoming rows of six: slot 4, row 1 column 0,
            // moves to 1*6+0 = 6, slot 15, row 3 column 3, to 3*6+3 = 21, and slots 0 and 3 stay
            // in row 0.
            Assert.Equal("game:ore-poor-nativecopper-granite", chest.Inventory[6].Itemstack.Collectible.Code.ToString());
            Assert.Equal(2, chest.Inventory[21].Itemstack.StackSize);
            Assert.Null(chest.Inventory[4].Itemstack);
            Assert.Contains("sound game:sounds/tool/reinforce", said);
            // The held upgrade item has been used up.
            Assert.Contains("holds nothing", game.Run("show Bob"));

            game.Run("Bob hold extrachests:chestupgrade-iron", "Bob use 2050 11 2050 sneak");
            chest = game.Entity<BlockEntityGenericTypedContainer>(2050, 11, 2050);
            Assert.Equal(("iron", 8, 48), (chest.type, chest.quantityColumns, chest.Inventory.Count));
            // Upgrading again to rows of eight: slot 21, row 3 column 3 of six, goes to 3*8+3 = 27
            // and slot 6 to 8; 48 slots are 6 rows of 8.
            Assert.Equal(2, chest.Inventory[27].Itemstack.StackSize);
            Assert.Equal("game:ore-poor-nativecopper-granite", chest.Inventory[8].Itemstack.Collectible.Code.ToString());
        }

        [Fact]
        public void UpgradesALabeledChestKeepingItsLabel()
        {
            using Game game = ChestWithItems("game:labeledchest-east");
            string shown = game.Run("label 2050 11 2050 255 My tools", "Bob hold extrachests:chestupgrade-copper", "Bob use 2050 11 2050 sneak", "show 2050 11 2050");
            Assert.Equal("extrachests:labeledchest-east", Code(game));
            Assert.Contains("color: 255", shown);
            Assert.Contains("text: My tools", shown);
            Assert.Contains("type: copper", shown);
        }

        [Fact]
        public void AReinforcedLockedChestStaysSo()
        {
            using Game game = ChestWithItems();
            string shown = game.Run("reinforce 2050 11 2050 3 locked", "Bob hold extrachests:chestupgrade-copper", "Bob use 2050 11 2050 sneak", "show 2050 11 2050");
            Assert.Equal("extrachests:chest-east", Code(game));
            // GameHost.SetBlock clears the reinforcement at any position it changes, so this
            // passes only if the upgrade keeps or puts back the strength and the lock.
            Assert.Contains("reinforcement: strength 3, locked True by game:padlock-iron", shown);
        }

        [Theory]
        [InlineData("Bob use 2050 11 2050")]
        [InlineData("Bob use 2050 10 2050 sneak")]
        [InlineData("Ann open 2050 11 2050", "Bob use 2050 11 2050 sneak")]
        [InlineData("Bob hold extrachests:chestupgrade-iron", "Bob use 2050 11 2050 sneak")]
        public void RefusesLeavingChestAndItemAsTheyWere(params string[] lines)
        {
            using Game game = ChestWithItems();
            // Bob holds the copper upgrade before each case; the last case replaces it with iron,
            // a tier that does not fit the base chest.
            game.Run("Bob hold extrachests:chestupgrade-copper");
            string said = game.Run(lines);
            Assert.Equal("game:chest-east", Code(game));
            Assert.Equal(5, game.Entity<BlockEntityGenericTypedContainer>(2050, 11, 2050).Inventory[0].Itemstack.StackSize);
            Assert.DoesNotContain("sound", said);
            // The upgrade item is still held, so a refusal does not use it up.
            Assert.DoesNotContain("holds nothing", game.Run("show Bob"));
        }

        [Fact]
        public void RefusesAChestClaimedByAnother()
        {
            using Game game = ChestWithItems();
            // The claim is for uid-Ann, so Bob fails the host's access check at this position.
            game.Host.AddClaim(new BlockPos(2050, 11, 2050), "uid-Ann");
            game.Run("Bob hold extrachests:chestupgrade-copper", "Bob use 2050 11 2050 sneak");
            Assert.Equal("game:chest-east", Code(game));
        }

        [Fact]
        public void TheClientShowsTheWrongTierAndLeavesTheUpgradeToTheServer()
        {
            using Game game = ChestWithItems(side: EnumAppSide.Client);
            Assert.Contains("[ingame error] Incorrect chest tier for this upgrade.", game.Run("Bob hold extrachests:chestupgrade-iron", "Bob use 2050 11 2050 sneak"));
            Assert.DoesNotContain("ingame error", game.Run("Bob hold extrachests:chestupgrade-copper", "Bob use 2050 11 2050 sneak"));
            // Even the fitting tier leaves the block unchanged on the client; the upgrade happens
            // only on the server side.
            Assert.Equal("game:chest-east", Code(game));
        }
    }
}
