/*
 * Drives a scripted Game through placing, breaking, restarting and snowing roof blocks, then
 * checks what each roof entity reports: its identity (orientations, slopes, placements, type), its
 * element names, its collision boxes and its tesselation. Each world is built through Placed,
 * which joins the player before running the given commands. Every placement therefore takes its
 * facing from where that player stands relative to the target block. Shape checks either read the
 * entity's Identity directly or search the text a show command returns. A few tests build
 * OneRoofElement values by hand to check their box geometry alone.
 */
using System.Linq;
using oneroof.src;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Xunit;
using Element = oneroof.src.OneRoofElement;

namespace Tests
{
    /// <summary>Bob stands at 2048.5 11 2048.5: a roof placed at z 2045 lies north of him and faces north (index 0).</summary>
    public class RoofTests
    {
        /// <summary>
        /// The join runs before the caller's lines because every place, break and at command in
        /// these tests is issued by the joined player. The caller owns the returned game and
        /// disposes it.
        /// </summary>
        private static Game Placed(params string[] lines)
        {
            Game game = new Game();
            game.Run("join Bob");
            game.Run(lines);
            return game;
        }

        /// <summary>
        /// Calls Entity on every use instead of caching it, so an identity read after a break,
        /// placement or restart comes from whatever entity now sits at that position.
        /// </summary>
        private static OneRoofEntity.IdentityConfig Identity(Game game, int x, int y, int z) => game.Entity<OneRoofEntity>(x, y, z).Identity;

        /// <summary>
        /// The first roof lies north of the player and takes orientation 0, with 1 and 3 as its
        /// perpendicular orientations. The second lies east of the player and takes 1. A lone roof
        /// shows a main and a main-fill element at slope 3 in the middle placement, and placing
        /// onto an occupied position is refused.
        /// </summary>
        [Fact]
        public void PlacingFacesAwayFromThePlayerAndBuildsItsElements()
        {
            using Game game = Placed("Bob place 2048 11 2045 oneroof:roof-free", "Bob place 2051 11 2048 oneroof:roof-free");
            Assert.Equal(new[] { 0 }, Identity(game, 2048, 11, 2045).Orientations);
            Assert.Equal(new[] { 1, 3 }, Identity(game, 2048, 11, 2045).PerpendicularOrientations);
            Assert.Equal(new[] { 1 }, Identity(game, 2051, 11, 2048).Orientations);
            string shown = game.Run("show 2048 11 2045");
            Assert.Contains("elements: [north/slope-3/roof/main/middle/*, north/slope-3/roof/main-fill/middle/*]", shown);
            // Each box reads as min corner - max corner: a half-height slab over the z 0.5 to 1
            // half, plus a full-height box over the z 0 to 0.5 half.
            Assert.Contains("collision boxes: [(0 0 0.5 - 1 0.5 1), (0 0 0 - 1 1 0.5)]", shown);
            Assert.Contains("cannot place", game.Run("Bob place 2048 11 2045 oneroof:roof-free"));
        }

        /// <summary>
        /// Holding ctrl while placing gives the Alternate type. It claims all four orientations at
        /// once and shows a single eave element in the upper placement.
        /// </summary>
        [Fact]
        public void CtrlPlacesTheAlternateEaveCap()
        {
            using Game game = Placed("Bob place 2048 11 2045 oneroof:roof-free ctrl");
            Assert.Equal(OneRoofBlock.Type.Alternate, Identity(game, 2048, 11, 2045).type);
            Assert.Equal(new[] { 0, 1, 2, 3 }, Identity(game, 2048, 11, 2045).Orientations);
            Assert.Contains("elements: [north/slope-3/eave/main/upper/*]", game.Run("show 2048 11 2045"));
        }

        /// <summary>
        /// Two roofs one behind the other along the facing share a shallower slope of 2, the front
        /// one lower and the rear one upper. Breaking the rear one recomputes the survivor back to
        /// a lone roof's slope 3 in the middle placement.
        /// </summary>
        [Fact]
        public void ARowSlopesShallowAndBreakingOneReshapesTheOther()
        {
            using Game game = Placed("Bob place 2048 11 2045 oneroof:roof-free", "Bob place 2048 11 2044 oneroof:roof-free");
            Assert.Equal((2, Element.Placement.lower), (Identity(game, 2048, 11, 2045).Slope[0], Identity(game, 2048, 11, 2045).Placement[0]));
            Assert.Equal((2, Element.Placement.upper), (Identity(game, 2048, 11, 2044).Slope[0], Identity(game, 2048, 11, 2044).Placement[0]));
            game.Run("Bob break 2048 11 2044");
            Assert.Equal((3, Element.Placement.middle), (Identity(game, 2048, 11, 2045).Slope[0], Identity(game, 2048, 11, 2045).Placement[0]));
        }

        /// <summary>
        /// Stacked roofs are read through index 1 of Slope and Placement, where the row test used
        /// index 0. Two stacked roofs get slope 4, lower and upper. A third on top raises the
        /// middle roof to 5 and carries 5 down to the bottom roof, which stays lower.
        /// </summary>
        [Fact]
        public void AStackSlopesSteepAndItsMiddleSteepest()
        {
            using Game game = Placed("Bob place 2048 11 2045 oneroof:roof-free", "Bob place 2048 12 2045 oneroof:roof-free");
            Assert.Equal((4, Element.Placement.lower), (Identity(game, 2048, 11, 2045).Slope[1], Identity(game, 2048, 11, 2045).Placement[1]));
            Assert.Equal((4, Element.Placement.upper), (Identity(game, 2048, 12, 2045).Slope[1], Identity(game, 2048, 12, 2045).Placement[1]));
            game.Run("Bob place 2048 13 2045 oneroof:roof-free");
            Assert.Equal(5, Identity(game, 2048, 12, 2045).Slope[1]);
            Assert.Equal((5, Element.Placement.lower), (Identity(game, 2048, 11, 2045).Slope[1], Identity(game, 2048, 11, 2045).Placement[1]));
        }

        /// <summary>
        /// The player steps west of the column, so the second roof, placed just north of the first,
        /// faces east (1). The first roof then holds orientations 0 and 1 and shows a clockwise
        /// north corner paired with a counter-clockwise east corner.
        /// </summary>
        [Fact]
        public void APerpendicularRoofAheadMakesACorner()
        {
            using Game game = Placed("Bob place 2048 11 2045 oneroof:roof-free", "Bob at 2045 11 2044.5", "Bob place 2048 11 2044 oneroof:roof-free");
            Assert.Equal(new[] { 1 }, Identity(game, 2048, 11, 2044).Orientations);
            Assert.Equal(new[] { 0, 1 }, Identity(game, 2048, 11, 2045).Orientations);
            Assert.Contains("elements: [north/slope-3/roof/corner/cw/middle/*, east/slope-3/roof/corner/ccw/middle/*]", game.Run("show 2048 11 2045"));
        }

        /// <summary>
        /// After a north-facing row of two, the player moves west of the block south of the row, so
        /// the third roof faces east. Both row roofs gain 1 as a secondary orientation with a main
        /// secondary element, while the newcomer itself gets no secondary elements.
        /// </summary>
        [Fact]
        public void APerpendicularRoofBehindAddsSecondaryPiecesCarriedAlongTheRow()
        {
            using Game game = Placed("Bob place 2048 11 2045 oneroof:roof-free", "Bob place 2048 11 2044 oneroof:roof-free", "Bob at 2045 11 2046.5", "Bob place 2048 11 2046 oneroof:roof-free");
            Assert.Equal(new[] { 1 }, Identity(game, 2048, 11, 2045).SecondaryOrientations);
            Assert.Equal("east/slope-3/roof/main/middle/*", game.Entity<OneRoofEntity>(2048, 11, 2045).SecondaryElement().ToString());
            Assert.Equal(new[] { 1 }, Identity(game, 2048, 11, 2044).SecondaryOrientations);
            Assert.Empty(game.Entity<OneRoofEntity>(2048, 11, 2046).SecondaryElements());
        }

        /// <summary>
        /// An alternate placed behind a roof shows hip-fill and connect-fill ridge pieces at slope
        /// 2. A further roof is then placed beyond it from a standpoint further north. With roofs
        /// on both sides, the alternate switches to a main ridge with no hip piece left.
        /// </summary>
        [Fact]
        public void AnAlternateBetweenRoofsBuildsRidgesHipsAndConnects()
        {
            using Game game = Placed("Bob place 2048 11 2045 oneroof:roof-free", "Bob place 2048 11 2044 oneroof:roof-free ctrl");
            string hip = game.Run("show 2048 11 2044");
            Assert.Contains("north/slope-2/ridge/hip-fill/upper/*", hip);
            Assert.Contains("west/slope-2/ridge/connect-fill/upper/*", hip);
            game.Run("Bob at 2048.5 11 2040", "Bob place 2048 11 2043 oneroof:roof-free");
            string ridge = game.Run("show 2048 11 2044");
            Assert.Contains("ridge/main", ridge);
            Assert.DoesNotContain("hip", ridge);
        }

        [Fact]
        public void TheClientTesselatesTheElementNames()
        {
            // The side has to go to the constructor, so Placed cannot be used here, and the join
            // runs in the same Run call as the placement.
            Game game = new Game(EnumAppSide.Client);
            using (game)
            {
                // On the client, the names listed as tesselated are the same element names the
                // server lists for a lone roof.
                Assert.Contains("tesselated: [north/slope-3/roof/main/middle/*, north/slope-3/roof/main-fill/middle/*]", game.Run("join Bob", "Bob place 2048 11 2045 oneroof:roof-free", "show 2048 11 2045"));
            }
        }

        /// <summary>
        /// A row, a stack and a separate roof are captured before a restart. The restart must hand
        /// back a new entity object, yet the show output for both checked blocks must match
        /// exactly.
        /// </summary>
        [Fact]
        public void ARestartRestoresTheSameShape()
        {
            using Game game = Placed("Bob place 2048 11 2045 oneroof:roof-free", "Bob place 2048 11 2044 oneroof:roof-free", "Bob place 2048 12 2045 oneroof:roof-free", "Bob place 2051 11 2048 oneroof:roof-free");
            // Run accepts several commands and returns their output as one string, so a single
            // comparison covers both blocks.
            string before = game.Run("show 2048 11 2045", "show 2051 11 2048");
            OneRoofEntity old = game.Entity<OneRoofEntity>(2048, 11, 2045);
            game.Run("restart");
            Assert.NotSame(old, game.Entity<OneRoofEntity>(2048, 11, 2045));
            Assert.Equal(before, game.Run("show 2048 11 2045", "show 2051 11 2048"));
        }

        /// <summary>
        /// Snowing the top of three stacked roofs turns all three into the snow variant, and each
        /// keeps its north orientation through the block swap.
        /// </summary>
        [Fact]
        public void SnowOnTheTopRoofCoversTheRoofsUnderIt()
        {
            using Game game = Placed("Bob place 2048 11 2045 oneroof:roof-free", "Bob place 2048 12 2045 oneroof:roof-free", "Bob place 2048 13 2045 oneroof:roof-free", "snow 2048 13 2045 1");
            foreach (int y in new[] { 11, 12, 13 })
            {
                Assert.Equal("oneroof:roof-snow", game.Host.GetBlock(new BlockPos(2048, y, 2045)).Code.ToString());
                Assert.Equal(new[] { 0 }, Identity(game, 2048, y, 2045).Orientations);
            }
        }

        /// <summary>
        /// East slope 3 middle puts the low half on x 0 to 0.5 and the tall half on x 0.5 to 1;
        /// north moves the same split onto z with the tall half at z 0 to 0.5. Slope 2 lower, with
        /// true passed, gives a quarter-height base and a step to half height on the east half.
        /// Ridges and slope-3 eaves give one box and a slope-5 eave two. A clockwise corner's
        /// second box spans z 0.5 to 1.
        /// </summary>
        [Fact]
        public void CollisionBoxesFollowSlopeTypeAndOrientation()
        {
            Assert.Equal(new[] { new Cuboidf(0, 0, 0, 0.5f, 0.5f, 1), new Cuboidf(0.5f, 0, 0, 1, 1, 1) }, new Element("east", 3, Element.Type.roof, Element.Variant.main, Element.Placement.middle).CollisionBoxes());
            Assert.Equal(new[] { new Cuboidf(0, 0, 0.5f, 1, 0.5f, 1), new Cuboidf(0, 0, 0, 1, 1, 0.5f) }, new Element("north", 3, Element.Type.roof, Element.Variant.main, Element.Placement.middle).CollisionBoxes());
            Assert.Equal(new[] { new Cuboidf(0, 0, 0, 1, 0.25f, 1), new Cuboidf(0.5f, 0.25f, 0, 1, 0.5f, 1) }, new Element("east", 2, Element.Type.roof, Element.Variant.main, Element.Placement.lower).CollisionBoxes(true));
            Assert.Single(new Element("east", 3, Element.Type.ridge, Element.Variant.main, Element.Placement.lower).CollisionBoxes());
            Assert.Equal(2, new Element("east", 5, Element.Type.eave, Element.Variant.main, Element.Placement.upper).CollisionBoxes().Count);
            Assert.Single(new Element("east", 3, Element.Type.eave, Element.Variant.main, Element.Placement.upper).CollisionBoxes());
            Cuboidf corner = new Element("east", 2, Element.Type.roof, Element.Variant.corner, Element.Placement.lower, Element.CornerOrientation.cw).CollisionBoxes()[1];
            Assert.Equal((0.5f, 1f), (corner.Z1, corner.Z2));
        }

        /// <summary>
        /// A lone roof lists two elements in its show output and hands out exactly two collision
        /// boxes. The block returns those same boxes as selection boxes and uses the first of them
        /// as the particle break box.
        /// </summary>
        [Fact]
        public void RepeatedBoxesAreDroppedAndTheBlockHandsThemOut()
        {
            using Game game = Placed("Bob place 2048 11 2045 oneroof:roof-free");
            Block roof = game.Host.GetBlock(new BlockPos(2048, 11, 2045));
            Cuboidf[] boxes = roof.GetCollisionBoxes(game.Host, new BlockPos(2048, 11, 2045));
            Assert.Equal(2, boxes.Length);
            Assert.Equal(boxes, roof.GetSelectionBoxes(game.Host, new BlockPos(2048, 11, 2045)));
            Assert.Equal(boxes[0], roof.GetParticleBreakBox(game.Host, new BlockPos(2048, 11, 2045), BlockFacing.UP));
        }
    }
}
