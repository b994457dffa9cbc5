/*
 * Drives a roof block entity whose shape is recomputed from the roof entities around it.
 * SetAttributes fills the stored orientations when the block is placed, and FromTreeAttributes
 * fills them when it is loaded. Initialize then reads the allowed slopes from the block's
 * attributes. From then on, every change is coalesced through EnqueueRebuild and
 * EnqueueSecondaryRebuild into main-thread tasks. A primary build classifies the neighbours,
 * writes slope and placement into the shared Identity and fills the element list; a secondary
 * build copies pieces from the block behind. Both lists become collision boxes and, on the client,
 * a mesh, and changes ripple outward through OnAdjacentEntityChanged and OnExtensionEntityChanged.
 */
namespace oneroof.src
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Vintagestory.API;
    using Vintagestory.API.Client;
    using Vintagestory.API.Common;
    using Vintagestory.API.Datastructures;
    using Vintagestory.API.MathTools;
    using Vintagestory.API.Util;


    /// <summary>
    /// Block Entity allowing the positional state of the block to mutate and alter its mesh data and collision boxes based on the orthogonal position of adjacent, perpendicular or matching blocks.
    /// </summary>
    public class OneRoofEntity : BlockEntity
    {
        private const int INDEX_UP = 0;
        private const int INDEX_DOWN = 1;

        /// <summary>
        /// Slot indices for Identity.Slope and Identity.Placement: 0 holds the slope along a
        /// horizontal run of blocks, 1 the slope from vertical stacking, and 2 the slope borrowed
        /// for secondary pieces.
        /// </summary>
        private const int INDEX_HOR = 0;
        private const int INDEX_VER = 1;
        private const int INDEX_SEC = 2;

        /// <summary>
        /// Bit flags that ConstructElementsStandard accumulates into localstate. Each bit records
        /// one kind of neighbour match, so several can be set at once, and they are tested with
        /// masks such as (state &amp; UP) == UP.
        /// </summary>
        private readonly struct RoofMatch
        {
            public static readonly int UP = 1;
            public static readonly int DOWN = 2;
            public static readonly int FWD = 4;
            public static readonly int BACK = 8;
            public static readonly int CORNER = 16;
            public static readonly int SECONDARY = 32;
        }

        public enum EnumOneRoofPacket
        {
            Attributes = 1000
        }

        /// <summary>
        /// Block attribute settings
        /// </summary>
        private struct SupportSettings
        {
            /// <summary>
            /// Slope values this block type may use, read from the "slopes" attribute in
            /// Initialize. ConstructElementsStandard only looks at the largest and smallest
            /// entries, so [2,3,4] allows 2 and 4 but never 1 or 5.
            /// </summary>
            public List<int> Slopes;
            /// <summary>
            /// Read from the "eaves" and "ridge" block attributes in Initialize, defaulting to
            /// false.
            /// </summary>
            public bool Eaves;
            public bool Ridge;
        }
        private SupportSettings Support;

        /// <summary>
        /// General identity of the entity detailing key placement and form. Not a property in block attributes.
        /// </summary>
        public struct IdentityConfig
        {
            /// <summary>
            /// Standard or Alternate; selects which path Build and BuildSecondary take.
            /// </summary>
            public OneRoofBlock.Type type;
            /// <summary>
            /// Working copy rebuilt from _orientations on each standard build. Its first entry is
            /// the facing every rule compares against, and a corner block gains a second entry
            /// naming the perpendicular neighbour's facing.
            /// </summary>
            public List<int> Orientations;
            /// <summary>
            /// Horizontal facings at right angles to this block. A standard block holds two and an
            /// alternate holds all four, which ConstructElementsStandard uses to recognise an
            /// alternate ahead (Count == 4).
            /// </summary>
            public List<int> PerpendicularOrientations;
            /// <summary>
            /// Facings of secondary pieces, filled only by ConstructSecondaryElements; blocks above
            /// and alternate neighbours match against it.
            /// </summary>
            public List<int> SecondaryOrientations;
            /// <summary>
            /// Directions in which an alternate build placed eave pieces; neighbouring alternates
            /// read it to pair up eave corners.
            /// </summary>
            public List<int> EaveOrientations;
            /// <summary>
            /// Three slots indexed by INDEX_HOR, INDEX_VER and INDEX_SEC, in the same layout as
            /// Slope.
            /// </summary>
            public OneRoofElement.Placement[] Placement;
            /// <summary>
            /// A value of 3 in a slot means that axis adds no slope. Horizontal runs produce values
            /// below 3 and vertical stacks produce values above 3.
            /// </summary>
            public int[] Slope;
            /// <summary>
            /// Set when the block ahead is a corner or an alternate block, or inherited through a
            /// corner; it lets a corner copy the horizontal slope of the block ahead.
            /// </summary>
            public bool CornerSegment;
            /// <summary>
            /// True when ConstructSecondaryElements found something to complete; the block ahead
            /// checks it before copying pieces from this one.
            /// </summary>
            public bool secondary;

            /// <summary>
            /// Gives each instance its own lists and arrays. Because IdentityConfig is a struct, a
            /// copy made by assignment still shares these reference-type members with the original.
            /// </summary>
            public IdentityConfig()
            {
                type = OneRoofBlock.Type.Standard;
                Orientations = new List<int>();
                PerpendicularOrientations = new List<int>();
                SecondaryOrientations = new List<int>();
                EaveOrientations = new List<int>();
                Placement = new OneRoofElement.Placement[] { OneRoofElement.Placement.middle, OneRoofElement.Placement.middle, OneRoofElement.Placement.middle };
                Slope = new int[] { 3, 3, 3 };
                CornerSegment = false;
                secondary = false;
            }
        };
        /// <summary>
        /// General identity of the entity detailing key placement and form. Not a property in block attributes.
        /// </summary>
        public IdentityConfig Identity = new();

        /// <summary>
        /// Marks that a rebuild of the primary pieces is already queued.
        /// </summary>
        private volatile bool buildQueued;

        /// <summary>
        /// Marks that a rebuild of the secondary pieces is already queued.
        /// </summary>
        private volatile bool buildSecondaryQueued;
        /// <summary>
        /// Represents the primary orientation in comparison with a reference point and which surface is desired as the front.
        /// </summary>
        public List<int> _orientations = new();
        /// <summary>
        /// Persisted counterpart of Identity.PerpendicularOrientations, saved and restored together
        /// with _orientations.
        /// </summary>
        private List<int> _PerpendicularOrientations = new ();
        /// <summary>
        /// Mesh data representing this entity for rendering.
        /// </summary>
        private MeshData mesh;
        /// <summary>
        /// Stores collision data to allow interaction with raytracing against the new form.
        /// </summary>
        private Cuboidf[] boxes;

        // Primary pieces making up the form
        private List<OneRoofElement> elements = new List<OneRoofElement>();

        // Pieces completing the design of secondary elements, only ever generates additional pieces when supported.
        private List<OneRoofElement> secondaryElements = new List<OneRoofElement>();


        /// <summary>
        /// Slopes starts as an empty list so the field is not null before Initialize replaces it
        /// with the block's attribute values.
        /// </summary>
        public OneRoofEntity()
        {
            Identity.type = OneRoofBlock.Type.Standard;
            Support.Slopes = new List<int>();
        }

        /// <summary>
        /// Fills the stored and working orientation lists for a freshly placed block, replacing an
        /// orientation above 3 with 1. A standard block stores one facing plus its clockwise and
        /// counter-clockwise neighbours as perpendiculars: in the library's north, east, south,
        /// west order (indices 0 to 3), facing 0 gives perpendiculars 1 and 3. An alternate block
        /// stores the chosen facing first and then the other three in ascending order, so 2 gives
        /// 2,0,1,3, with all four as perpendiculars. The lists are appended to without being
        /// cleared.
        /// </summary>
        public void SetAttributes(OneRoofBlock.Type type, int orientation = 0, bool source = false)
        {
            Identity.type = type;
            if(orientation > 3)
            {
                orientation = 1;
            }
            if (type == OneRoofBlock.Type.Alternate)
            {
                _orientations.Add(orientation);
                Identity.Orientations.Add(orientation);
                for (int i = 0; i < 4; i++)
                {
                    if (i != orientation)
                    { 
                        _orientations.Add(i);
                        Identity.Orientations.Add(i);
                    }
                }
                _PerpendicularOrientations.AddRange(new List<int>{ 0, 1, 2, 3 });
                Identity.PerpendicularOrientations.AddRange(_PerpendicularOrientations);
            }
            else
            {
                _orientations.Add(orientation);
                Identity.Orientations.Add(orientation);
                _PerpendicularOrientations.Add(BlockFacing.ALLFACES[orientation].GetCW().Index);
                _PerpendicularOrientations.Add(BlockFacing.ALLFACES[orientation].GetCCW().Index);
                Identity.PerpendicularOrientations.Add(BlockFacing.ALLFACES[orientation].GetCW().Index);
                Identity.PerpendicularOrientations.Add(BlockFacing.ALLFACES[orientation].GetCCW().Index);

            }
            // MarkDirty without redraw syncs the entity, then both builds are queued. The queue
            // calls do nothing until Api is set, so a call made before Initialize leaves the
            // building to Initialize.
            MarkDirty();
            EnqueueRebuild();
            EnqueueSecondaryRebuild();
        }
        /// <summary>
        /// Returns the boxes from the last GenerateBoxes call, or an empty array before any build
        /// has produced them.
        /// </summary>
        public Cuboidf[] GetCollisionBoxes()
        {
            if (boxes != null)
                return boxes;
            return new Cuboidf[0];
        }

        /// <summary>
        /// Generates the collision boxes from the mesh data.
        /// </summary>
        private void GenerateBoxes()
        {
            // Primary boxes come first, then secondary ones. Distinct drops repeats as judged by
            // Cuboidf equality, so pieces that produce equal boxes contribute them once.
            List<Cuboidf> template = new List<Cuboidf>();
            foreach (OneRoofElement Element in elements)
            {
                template.AddRange(Element.CollisionBoxes(true));
            }
            foreach(OneRoofElement Element in secondaryElements)
            {
                template.AddRange(Element.CollisionBoxes(true));
            }
            boxes = template.Distinct().ToArray();
        }

        /// <summary>
        /// Generate visual appearance of the mesh from a mesh data seeded by the block asset.
        /// On initiation this will use generic or fallback mesh data then update as appropriate.
        /// </summary>
        /// <returns></returns>
        private MeshData GenerateMeshData()
        {
            // Each element's string form names a piece, and the block combines all the names,
            // primary first, into one mesh. If Block is not a OneRoofBlock, the as-cast yields
            // null and the call throws.
            List<string> meshes = new List<string>();
            foreach (OneRoofElement Element in elements)
            {
                meshes.Add(Element.ToString());
            }
            foreach (OneRoofElement Element in secondaryElements)
            {
                meshes.Add(Element.ToString());
            }
            return (Block as OneRoofBlock).GenerateMesh(meshes.ToArray());
        }

        /// <summary>
        /// Estimates the highest priority secondary pieces in queue of placemnt based on first in first out.
        /// </summary>
        /// <returns></returns>
        public OneRoofElement? SecondaryElement()
        {
            // Returns the first secondary element, or null when the list is empty;
            // ConstructSecondaryElements uses it when the block behind holds exactly one.
            if(secondaryElements.Count > 0)
            {
                return secondaryElements.First();
            }
            return null;
        }
        /// <summary>
        /// Returns the live list itself, not a copy; callers that add its contents to another list
        /// copy the struct values.
        /// </summary>
        public List<OneRoofElement> SecondaryElements()
        {
            return secondaryElements;
        }
        public List<OneRoofElement> MainRidgeElements()
        {
            // Keeps only ridge elements of the main variant. ConstructElementsAlternate creates
            // these when two ridges meet from opposite sides, and standard blocks behind an
            // alternate copy them as their secondary pieces.
            List<OneRoofElement> MainRidgeEls = new List<OneRoofElement>();
            foreach (OneRoofElement Element in elements)
            {
                if(Element.type == OneRoofElement.Type.ridge && Element.variant == OneRoofElement.Variant.main)
                {
                    MainRidgeEls.Add(Element);
                }
            }
            return MainRidgeEls;
        }
        /// <summary>
        /// Handles requests to build new pieces, broken out from external requests to avoid double generation. Prioritises singular requests.
        /// </summary>
        private void EnqueueRebuild()
        {
            // The flag coalesces bursts of requests into one queued Build: while a build is
            // pending, further calls return at once. Nothing is queued before Initialize sets Api,
            // or while no orientation is stored, because every build reads Orientations.First(),
            // which throws on an empty list.
            if (Api != null && buildQueued == false && _orientations.Count > 0)
            {
                buildQueued = true;
                Api.Event.EnqueueMainThreadTask(Build, "oneroof");
            }
        }

        /// <summary>
        /// Performs requested updates to the block based on a single request.
        /// </summary>
        private void Build()
        {
            // Cleared before building so a request arriving during the build queues a fresh pass
            // instead of being dropped.
            buildQueued = false;
            if (Identity.type == OneRoofBlock.Type.Standard)
            {
                BuildStandard();
            }
            else if (Identity.type == OneRoofBlock.Type.Alternate)
            {
                BuildAlternate();
            }
        }

        /// <summary>
        /// Handles requests to build new secondary pieces, broken out from external requests to avoid double generation. Prioritises singular requests.
        /// </summary>
        private void EnqueueSecondaryRebuild()
        {
            // Same coalescing as EnqueueRebuild, with a separate flag so a pending primary build
            // does not hold back a secondary one, or the reverse.
            if (Api != null && buildSecondaryQueued == false && _orientations.Count > 0)
            {
                buildSecondaryQueued = true;
                Api.Event.EnqueueMainThreadTask(BuildSecondary, "oneroof");
            }
        }

        /// <summary>
        /// Performs requested updates to the block's secondary pieces based on a single request.
        /// </summary>
        private void BuildSecondary()
        {
            // Only standard blocks have secondary pieces; for an alternate block the flag is
            // cleared and nothing else happens.
            buildSecondaryQueued = false;
            if (Identity.type == OneRoofBlock.Type.Standard)
            {
                BuildSecondaryStandard();
            }
        }

        /// <summary>
        /// Comprehensive method of the process to build, update and propagate updates of the block based on the block's attributes as a "standard" form. Standard slopes and forms largely maintain the shape of the incoming form.
        /// </summary>
        private void BuildStandard()
        {
            // Snapshots the horizontal and vertical slope and placement (only the first two slots
            // are copied), the orientation count and the corner flag, so the build can tell
            // whether anything neighbours depend on has changed.
            int[] slopebefore = new int[2];
            OneRoofElement.Placement[] placementbefore = new OneRoofElement.Placement[2];
            int orientationbefore = Identity.Orientations.Count;
            Array.Copy(Identity.Slope, slopebefore, 2);
            Array.Copy(Identity.Placement, placementbefore, 2);
            bool cornersegmentbefore = Identity.CornerSegment;
            ConstructElementsStandard();
            // Neighbours are notified, and boxes regenerated, only when something changed. A
            // neighbour whose own state then stays the same does not notify back, which lets the
            // chain of rebuilds stop. The orientation count is compared because a corner gains or
            // loses its second orientation.
            if(orientationbefore != Identity.Orientations.Count || slopebefore[INDEX_VER] != Identity.Slope[INDEX_VER] || placementbefore[INDEX_VER] != Identity.Placement[INDEX_VER] || slopebefore[INDEX_HOR] != Identity.Slope[INDEX_HOR] || placementbefore[INDEX_HOR] != Identity.Placement[INDEX_HOR] || cornersegmentbefore != Identity.CornerSegment)
            {
                // Notify adjacent entities of possible shape change that may impact appearance.
                for (int i = 0; i < 6; i++)
                {
                    // Each of the six direct neighbours that is a roof entity is asked to queue
                    // both of its builds.
                    BlockPos v = Pos.AddCopy(BlockFacing.ALLFACES[i]);
                    Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(v)?.OnAdjacentEntityChanged(Pos);
                }
                // Support for notifying adjacent vertical neighbours of update of state
                for(int i = 0; i < 4; i++)
                {
                    // The eight diagonal positions one level up and one level down are reached
                    // through OnExtensionEntityChanged, which only alternate blocks act on.
                    BlockPos u = Pos.AddCopy(BlockFacing.UP).AddCopy(BlockFacing.ALLFACES[i]);
                    BlockPos d = Pos.AddCopy(BlockFacing.DOWN).AddCopy(BlockFacing.ALLFACES[i]);
                    Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(u)?.OnExtensionEntityChanged(Pos);
                    Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(d)?.OnExtensionEntityChanged(Pos);
                }
                GenerateBoxes();
            }
            // The mesh is built only on the client; MarkDirty(true) syncs the entity and asks for
            // a redraw.
            if (Api?.Side == EnumAppSide.Client)
            {
                mesh = GenerateMeshData();
            }
            MarkDirty(true);
        }

        private void BuildSecondaryStandard()
        {

            // Secondary pieces are recomputed first and then passed on. If the standard block
            // ahead faces the same way and this block's horizontal placement is not upper, that
            // block is asked to rebuild its secondary pieces. Pieces copied from behind therefore
            // travel forward block by block until the facing changes.
            ConstructSecondaryElements();
            OneRoofEntity? doorstep = StandardAdjacentEntity(Identity.Orientations.First());
            if(doorstep?.Identity.Orientations.First() == Identity.Orientations.First() && Identity.Placement[INDEX_HOR] != OneRoofElement.Placement.upper)
            {
                StandardAdjacentEntity(Identity.Orientations.First())?.CompleteSecondary();
            }
            // Boxes are regenerated on every secondary build because secondary pieces contribute
            // their own boxes.
            GenerateBoxes();
            if (Api?.Side == EnumAppSide.Client)
            {
                mesh = GenerateMeshData();
            }
            MarkDirty(true);
        }

        /// <summary>
        /// Comprehensive method of the process to build, update and propagate updates of the block based on the block's attributes as an "alternate" form. Alternate forms are much more dynamic.
        /// </summary>
        private void BuildAlternate()
        {
            // Uses the same change check as BuildStandard, without the corner flag. Unlike the
            // standard path, boxes are regenerated on every build and only the six direct
            // neighbours are notified.
            int[] slopebefore = new int[2];
            OneRoofElement.Placement[] placementbefore = new OneRoofElement.Placement[2];
            int orientationbefore = Identity.Orientations.Count;
            Array.Copy(Identity.Slope, slopebefore, 2);
            Array.Copy(Identity.Placement, placementbefore, 2);
            ConstructElementsAlternate();
            if (orientationbefore != Identity.Orientations.Count || slopebefore[INDEX_VER] != Identity.Slope[INDEX_VER] || placementbefore[INDEX_VER] != Identity.Placement[INDEX_VER] || slopebefore[INDEX_HOR] != Identity.Slope[INDEX_HOR] || placementbefore[INDEX_HOR] != Identity.Placement[INDEX_HOR])
            {
                // Notify adjacent entities of possible shape change that may impact appearance.
                for (int i = 0; i < 6; i++)
                {
                    BlockPos v = Pos.AddCopy(BlockFacing.ALLFACES[i]);
                    Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(v)?.OnAdjacentEntityChanged(Pos);
                }
            }
            GenerateBoxes();
            if (Api?.Side == EnumAppSide.Client)
            {
                mesh = GenerateMeshData();
            }
            MarkDirty(true);
        }

        /// <summary>
        /// Identifies any roof block entity in the direction of the provided index.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        private OneRoofEntity? AdjacentEntity(int i)
        {
            // Accepts a roof entity of either type, as long as it has an orientation stored;
            // entities that are not yet set up count as absent.
            BlockPos v = Pos.AddCopy(BlockFacing.ALLFACES[i]);
            OneRoofEntity entity = Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(v);
            if (entity != null && entity._orientations.Count > 0)
            {
                return entity;
            }
            return null;
        }

        /// <summary>
        /// Identifies a block type at a relative position in the direction of the provided index.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        private OneRoofEntity? StandardAdjacentEntity(int i)
        {
            // Like AdjacentEntity, but only for standard entities.
            BlockPos v = Pos.AddCopy(BlockFacing.ALLFACES[i]);
            OneRoofEntity entity = Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(v);
            if (entity != null && entity._orientations.Count > 0 && entity.Identity.type == OneRoofBlock.Type.Standard)
            {
                return entity;
            }
            return null;
        }

        /// <summary>
        /// Identifies a block type at a relative position to this block type in the direction of the provided index, offset identies a direction to move before performing the next check.
        /// </summary>
        /// <param name="i"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private OneRoofEntity? StandardAdjacentEntity(int i, BlockFacing offset)
        {
            // Steps one block along offset first, then one block toward face i; an offset of UP or
            // DOWN with a horizontal i reaches a diagonal neighbour above or below.
            BlockPos v = Pos.AddCopy(offset).AddCopy(BlockFacing.ALLFACES[i]);
            OneRoofEntity entity = Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(v);
            if (entity != null && entity._orientations.Count > 0 && entity.Identity.type == OneRoofBlock.Type.Standard)
            {
                return entity;
            }
            return null;
        }

        /// <summary>
        /// Identifies an alternate form block in the provided direction.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        private OneRoofEntity? AlternateAdjacentEntity(int i)
        {
            // Like AdjacentEntity, but only for alternate entities.
            BlockPos v = Pos.AddCopy(BlockFacing.ALLFACES[i]);
            OneRoofEntity entity = Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(v);
            if (entity != null && entity._orientations.Count > 0 && entity.Identity.type == OneRoofBlock.Type.Alternate)
            {
                return entity;
            }
            return null;
        }

        /// <summary>
        /// Identifies an alternate form block in the provided direction relative to the current direction of the entity and the direction provided.
        /// </summary>
        /// <param name="i"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private OneRoofEntity? AlternateAdjacentEntity(int i, BlockFacing offset)
        {
            // Diagonal lookup for alternate entities, stepping the same way as the standard
            // overload.
            BlockPos v = Pos.AddCopy(offset).AddCopy(BlockFacing.ALLFACES[i]);
            OneRoofEntity entity = Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(v);
            if (entity != null && entity._orientations.Count > 0 && entity.Identity.type == OneRoofBlock.Type.Alternate)
            {
                return entity;
            }
            return null;
        }

        /// <summary>
        /// Handles comparison if orientations of two blocks as they relate the primary directions of the cardinal compass.
        /// </summary>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <returns></returns>
        private bool HorizontalOrientationsAreOpposite(int i, int j)
        {
            // With horizontal indices 0 to 3 in compass order, adding 2 and keeping the low two
            // bits gives the opposite facing: 1 gives 3, and 3 gives 5 & 3 = 1.
            return j == ((i + 2) & 3);
        }

        /// <summary>
        /// Establishes the secondary construction of the block by comparing what forms this form id adjacent to the orientation of this form and its role in the form hierarchy, effectively establishing what primary form this should complete.
        /// </summary>
        private void ConstructSecondaryElements()
        {

            // Starts empty on each build so stale pieces disappear when the block behind changes.
            // The secondary slope and placement slots are not reset; they keep their last values
            // until a branch below writes them.
            secondaryElements.Clear();
            Identity.SecondaryOrientations.Clear();
            Identity.secondary = false;

            BlockFacing forward = BlockFacing.ALLFACES[Identity.Orientations.First()];
            // Case one: the standard block behind has a single orientation at right angles to this
            // block, so its run ends against this block's back. Its non-neutral slope is taken,
            // vertical before horizontal: with vertical 3 and horizontal 2, the secondary slope
            // becomes 2. A roof piece facing that neighbour's direction is added. A missing
            // neighbour makes the null comparison false.
            if (StandardAdjacentEntity(forward.Opposite.Index)?.Identity.Orientations.Count < 2 && Identity.PerpendicularOrientations.Contains(StandardAdjacentEntity(forward.Opposite.Index).Identity.Orientations.First()))
            {
                IdentityConfig Config = StandardAdjacentEntity(forward.Opposite.Index).Identity;
                Identity.Slope[INDEX_SEC] = Config.Slope[INDEX_VER] == 3 ? Config.Slope[INDEX_HOR] : Config.Slope[INDEX_VER];
                Identity.Placement[INDEX_SEC] = Config.Placement[INDEX_VER] == OneRoofElement.Placement.middle ? Config.Placement[INDEX_HOR] : Config.Placement[INDEX_VER];
                secondaryElements.Add(new OneRoofElement(BlockFacing.ALLFACES[Config.Orientations.First()].Code, Identity.Slope[INDEX_SEC], OneRoofElement.Type.roof, OneRoofElement.Variant.main, Identity.Placement[INDEX_SEC]));
                Identity.secondary = true;
                Identity.SecondaryOrientations.Add(Config.Orientations.First());
            }
            else if (StandardAdjacentEntity(forward.Opposite.Index)?.Identity.Orientations.First() == Identity.Orientations.First() && StandardAdjacentEntity(forward.Opposite.Index).Identity.secondary == true)
            {
                // Case two: the block behind faces the same way and carries secondary pieces, so
                // they continue here. A single piece is copied together with its slope, placement
                // and orientation; several pieces are copied as a group without recording a
                // secondary orientation.
                if (StandardAdjacentEntity(forward.Opposite.Index).SecondaryElements().Count == 1)
                {
                    OneRoofElement? template = StandardAdjacentEntity(forward.Opposite.Index).SecondaryElement();
                    if (template != null)
                    {
                        Identity.Slope[INDEX_SEC] = StandardAdjacentEntity(forward.Opposite.Index).Identity.Slope[INDEX_SEC];
                        Identity.Placement[INDEX_SEC] = StandardAdjacentEntity(forward.Opposite.Index).Identity.Placement[INDEX_SEC];
                        secondaryElements.Add(template.Value.ShallowCopy());
                        Identity.secondary = true;
                        Identity.SecondaryOrientations.Add(StandardAdjacentEntity(forward.Opposite.Index).Identity.SecondaryOrientations.First());
                    }
                }
                else
                {
                    secondaryElements.AddRange(StandardAdjacentEntity(forward.Opposite.Index).SecondaryElements());
                    Identity.secondary = true;
                }
            }
            else if (AlternateAdjacentEntity(forward.Opposite.Index)?.MainRidgeElements().Count > 0)
            {
                // Case three: the block behind is an alternate holding main ridge pieces, meaning
                // two ridges meet there from opposite sides, and those pieces are repeated here.
                secondaryElements.AddRange(AdjacentEntity(forward.Opposite.Index).MainRidgeElements());
                Identity.secondary = true;
            }
        }

        /// <summary>
        /// Establishes the primary construction of the block by comparing what forms this form is adjacent to the orientation of this form and its role in the form hierarchy, effectively establishing what primary shape this should take.
        /// </summary>
        private void ConstructElementsStandard()
        {

            // Temporary block form placements
            int localstate = 0;
            // localordinal and localcorner are set only in the corner branch, so they are valid
            // exactly when the CORNER bit is set. upslope, backslope, upinternal and downinternal
            // hold the neighbours that set the FWD or CORNER, BACK, UP and DOWN bits.
            int localordinal = -1;
            OneRoofElement.CornerOrientation localcorner = OneRoofElement.CornerOrientation.none;
            OneRoofEntity upslope = null;
            OneRoofEntity backslope = null;
            OneRoofEntity upinternal = null;
            OneRoofEntity downinternal = null;

            // The working list restarts from the stored orientations, so a corner's added second
            // orientation lasts only until the next build and is never saved.
            Identity.Orientations.Clear();
            Identity.Orientations.AddRange(_orientations);
            Identity.CornerSegment = false;

            // Cardinal directions and tests
            BlockFacing forward = BlockFacing.ALLFACES[Identity.Orientations.First()];
            // UP means the standard block above shares this block's facing. DOWN means the block
            // below shares it, or has a secondary piece facing this way; in that case SECONDARY
            // also marks that the block's secondary placement slot must be read.
            if (StandardAdjacentEntity(BlockFacing.UP.Index)?.Identity.Orientations.Contains(Identity.Orientations.First()) == true)
            {
                localstate |= RoofMatch.UP;
                upinternal = StandardAdjacentEntity(BlockFacing.UP.Index);
            }
            if (StandardAdjacentEntity(BlockFacing.DOWN.Index)?.Identity.Orientations.Contains(Identity.Orientations.First()) == true)
            {
                localstate |= RoofMatch.DOWN;
                downinternal = StandardAdjacentEntity(BlockFacing.DOWN.Index);
            }
            else if (StandardAdjacentEntity(BlockFacing.DOWN.Index)?.Identity.SecondaryOrientations.Contains(Identity.Orientations.First()) == true)
            {
                localstate |= RoofMatch.DOWN;
                downinternal = StandardAdjacentEntity(BlockFacing.DOWN.Index);
                localstate |= RoofMatch.SECONDARY;
            }
            // FWD means the block ahead, of either type, includes this facing. CornerSegment then
            // records whether that block is itself a corner (two orientations) or an alternate
            // (four perpendiculars).
            if (AdjacentEntity(forward.Index)?.Identity.Orientations.Contains(forward.Index) == true)
            {
                localstate |= RoofMatch.FWD;
                upslope = AdjacentEntity(forward.Index);
                Identity.CornerSegment = upslope.Identity.Orientations.Count == 2 || upslope.Identity.PerpendicularOrientations.Count == 4;
            }
            else if (AdjacentEntity(forward.Index)?.Identity.PerpendicularOrientations.Contains(forward.Index) == true)
            {
                // CORNER means the block ahead runs at right angles to this one, with scan as its
                // facing. Unless the block on the opposite side of scan shares this block's
                // facing, this block turns the corner. The corner is ccw when scan is the
                // counter-clockwise neighbour of forward, otherwise cw, and scan becomes the
                // second orientation.
                BlockFacing scan = BlockFacing.ALLFACES[AdjacentEntity(forward.Index).Identity.Orientations.First()];
                if (AdjacentEntity(scan.Opposite.Index) == null || AdjacentEntity(scan.Opposite.Index).Identity.Orientations.First() != Identity.Orientations.First())
                {
                    localstate |= RoofMatch.CORNER;
                    localordinal = scan.Index;
                    localcorner = scan == forward.GetCCW() ? OneRoofElement.CornerOrientation.ccw : OneRoofElement.CornerOrientation.cw;
                    Identity.Orientations.Add(localordinal);
                    upslope = AdjacentEntity(forward.Index);
                    Identity.CornerSegment = upslope.Identity.CornerSegment;
                }
            }
            // BACK checks, for each orientation including a corner's second, whether the standard
            // block behind that direction shares it; the first match is kept.
            for (int i = 0; i < Identity.Orientations.Count; i++)
            {
                BlockFacing scan = BlockFacing.ALLFACES[Identity.Orientations[i]];
                if (StandardAdjacentEntity(scan.Opposite.Index)?.Identity.Orientations.Contains(scan.Index) == true)
                {
                    localstate |= RoofMatch.BACK;
                    backslope = StandardAdjacentEntity(scan.Opposite.Index);
                    break;
                }
            }

            // Vertical slope defaults to 3 and middle. With 5 supported, a block between two
            // matches gets 5, and an end block gets 5 if its partner sits in the middle, otherwise
            // 4. Traced over rebuilds, a stack of two settles at 4 lower under 4 upper, and a
            // stack of three at 5 lower, 5 middle, 5 upper.
            Identity.Placement[INDEX_VER] = OneRoofElement.Placement.middle;
            Identity.Slope[INDEX_VER] = 3;
            // Max and Min throw on an empty Slopes list, so the slopes attribute must hold at
            // least one value.
            if (Support.Slopes.Max() > 4)
            {
                // & binds tighter than |, so this keeps just the UP and DOWN bits and requires
                // both.
                if ((localstate & RoofMatch.UP | localstate & RoofMatch.DOWN) == (RoofMatch.UP | RoofMatch.DOWN))
                {
                    Identity.Slope[INDEX_VER] = 5;
                }
                else if ((localstate & RoofMatch.UP) == RoofMatch.UP)
                {
                    Identity.Slope[INDEX_VER] = upinternal.Identity.Placement[INDEX_VER] == OneRoofElement.Placement.middle ? 5 : 4;
                    Identity.Placement[INDEX_VER] = OneRoofElement.Placement.lower;
                }
                else if ((localstate & RoofMatch.DOWN) == RoofMatch.DOWN)
                {
                    // When the match below is through a secondary piece, that block's secondary
                    // placement is the one that lines up with this block.
                    if ((localstate & RoofMatch.SECONDARY) == RoofMatch.SECONDARY)
                    {
                        Identity.Slope[INDEX_VER] = downinternal.Identity.Placement[INDEX_SEC] == OneRoofElement.Placement.middle ? 5 : 4;
                        Identity.Placement[INDEX_VER] = OneRoofElement.Placement.upper;
                    }
                    else
                    {
                        Identity.Slope[INDEX_VER] = downinternal.Identity.Placement[INDEX_VER] == OneRoofElement.Placement.middle ? 5 : 4;
                        Identity.Placement[INDEX_VER] = OneRoofElement.Placement.upper;
                    }
                }
            }
            else if (Support.Slopes.Max() > 3)
            {
                // With 4 as the largest supported value, any vertical match gives 4: lower when
                // something matches above, which wins when both match, and upper when only the
                // block below matches.
                if ((localstate & RoofMatch.UP) == RoofMatch.UP)
                {
                    Identity.Slope[INDEX_VER] = 4;
                    Identity.Placement[INDEX_VER] = OneRoofElement.Placement.lower;
                }
                else if ((localstate & RoofMatch.DOWN) == RoofMatch.DOWN)
                {
                    Identity.Slope[INDEX_VER] = 4;
                    Identity.Placement[INDEX_VER] = OneRoofElement.Placement.upper;
                }
            }

            // Horizontal slope follows the vertical rules with values below 3. A block between two
            // matches gets 1; an end block gets 1 or 2 depending on whether its partner is in the
            // middle, with lower toward the block ahead and upper toward the block behind. A run
            // of two settles at 2 and 2, and a run of three at 1 throughout.
            Identity.Placement[INDEX_HOR] = OneRoofElement.Placement.middle;
            Identity.Slope[INDEX_HOR] = 3;
            // local x
            if (Support.Slopes.Min() < 2)
            {
                if ((localstate & RoofMatch.FWD | localstate & RoofMatch.BACK) == (RoofMatch.FWD | RoofMatch.BACK))
                {
                    Identity.Slope[INDEX_HOR] = 1;
                }
                else if ((localstate & RoofMatch.FWD) == RoofMatch.FWD)
                {
                    Identity.Slope[INDEX_HOR] = upslope.Identity.Placement[INDEX_HOR] == OneRoofElement.Placement.middle ? 1 : 2;
                    Identity.Placement[INDEX_HOR] = OneRoofElement.Placement.lower;
                }
                else if ((localstate & RoofMatch.CORNER) == RoofMatch.CORNER && Identity.CornerSegment)
                {
                    // A corner copies the block ahead only inside a corner segment; otherwise it
                    // falls through to the BACK test or keeps the neutral 3.
                    Identity.Slope[INDEX_HOR] = upslope.Identity.Slope[INDEX_HOR];
                    Identity.Placement[INDEX_HOR] = upslope.Identity.Placement[INDEX_HOR];
                }
                else if ((localstate & RoofMatch.BACK) == RoofMatch.BACK)
                {
                    Identity.Slope[INDEX_HOR] = backslope.Identity.Placement[INDEX_HOR] == OneRoofElement.Placement.middle ? 1 : 2;
                    Identity.Placement[INDEX_HOR] = OneRoofElement.Placement.upper;
                }
            }
            else if (Support.Slopes.Min() < 3)
            {
                if ((localstate & RoofMatch.FWD) == RoofMatch.FWD)
                {
                    Identity.Slope[INDEX_HOR] = 2;
                    Identity.Placement[INDEX_HOR] = OneRoofElement.Placement.lower;
                }
                else if ((localstate & RoofMatch.CORNER) == RoofMatch.CORNER && Identity.CornerSegment)
                {
                    Identity.Slope[INDEX_HOR] = upslope.Identity.Slope[INDEX_HOR];
                    Identity.Placement[INDEX_HOR] = upslope.Identity.Placement[INDEX_HOR];
                }
                else if ((localstate & RoofMatch.BACK) == RoofMatch.BACK)
                {
                    Identity.Slope[INDEX_HOR] = 2;
                    Identity.Placement[INDEX_HOR] = OneRoofElement.Placement.upper;
                }
            }
            // The corner shape is used whenever CORNER is set, whatever slopes were chosen.
            OneRoofElement.Variant localshape = ((localstate & RoofMatch.CORNER) == RoofMatch.CORNER ? OneRoofElement.Variant.corner : OneRoofElement.Variant.main);

            // Vertical and horizontal pieces are added independently, so a block can carry both
            // sets, giving four elements. Each main pair shares one facing and differs only by the
            // trailing true argument. Each corner pair faces forward and toward the perpendicular
            // neighbour, with opposite corner orientations.
            elements.Clear() ;
            // The horizontal slope is always easier to address and the vertical slope is much more complicated and difficult to manage and more prone to error.
            if (Identity.Slope[INDEX_VER] > 3)
            {
                if (localshape == OneRoofElement.Variant.main)
                {
                    elements.Add(new OneRoofElement(forward.Code, Identity.Slope[INDEX_VER], OneRoofElement.Type.roof, localshape, Identity.Placement[INDEX_VER]));
                    elements.Add(new OneRoofElement(forward.Code, Identity.Slope[INDEX_VER], OneRoofElement.Type.roof, localshape, Identity.Placement[INDEX_VER], true));
                }
                else if (localshape == OneRoofElement.Variant.corner)
                {
                    elements.Add(new OneRoofElement(forward.Code, Identity.Slope[INDEX_VER], OneRoofElement.Type.roof, localshape, Identity.Placement[INDEX_VER], localcorner));
                    OneRoofElement.CornerOrientation InverseCorner = localcorner == OneRoofElement.CornerOrientation.ccw ? OneRoofElement.CornerOrientation.cw : OneRoofElement.CornerOrientation.ccw;
                    elements.Add(new OneRoofElement(BlockFacing.ALLFACES[localordinal].Code, Identity.Slope[INDEX_VER], OneRoofElement.Type.roof, localshape, Identity.Placement[INDEX_VER], InverseCorner));
                }
            }
            if (Identity.Slope[INDEX_HOR] < 3)
            {
                if (localshape == OneRoofElement.Variant.main)
                {
                    elements.Add(new OneRoofElement(forward.Code, Identity.Slope[INDEX_HOR], OneRoofElement.Type.roof, localshape, Identity.Placement[INDEX_HOR]));
                    elements.Add(new OneRoofElement(forward.Code, Identity.Slope[INDEX_HOR], OneRoofElement.Type.roof, localshape, Identity.Placement[INDEX_HOR], true));
                }
                else if (localshape == OneRoofElement.Variant.corner)
                {
                    elements.Add(new OneRoofElement(forward.Code, Identity.Slope[INDEX_HOR], OneRoofElement.Type.roof, localshape, Identity.Placement[INDEX_HOR], localcorner));
                    OneRoofElement.CornerOrientation InverseCorner = localcorner == OneRoofElement.CornerOrientation.ccw ? OneRoofElement.CornerOrientation.cw : OneRoofElement.CornerOrientation.ccw;
                    elements.Add(new OneRoofElement(BlockFacing.ALLFACES[localordinal].Code, Identity.Slope[INDEX_HOR], OneRoofElement.Type.roof, localshape, Identity.Placement[INDEX_HOR], InverseCorner));
                }
            }
            //failsafe.
            if(elements.Count == 0) 
            {
                // Reached when both slopes are neutral, for example a lone block, or one whose
                // supported slopes match none of its neighbours; it then gets slope 3, middle
                // pieces in the same main or corner layout.
                if (localshape == OneRoofElement.Variant.main)
                {
                    elements.Add(new OneRoofElement(forward.Code, 3, OneRoofElement.Type.roof, localshape, OneRoofElement.Placement.middle));
                    elements.Add(new OneRoofElement(forward.Code, 3, OneRoofElement.Type.roof, localshape, OneRoofElement.Placement.middle, true));
                }
                else if (localshape == OneRoofElement.Variant.corner)
                {
                    elements.Add(new OneRoofElement(forward.Code, 3, OneRoofElement.Type.roof, localshape, OneRoofElement.Placement.middle, localcorner));
                    OneRoofElement.CornerOrientation InverseCorner = localcorner == OneRoofElement.CornerOrientation.ccw ? OneRoofElement.CornerOrientation.cw : OneRoofElement.CornerOrientation.ccw;
                    elements.Add(new OneRoofElement(BlockFacing.ALLFACES[localordinal].Code, 3, OneRoofElement.Type.roof, localshape, OneRoofElement.Placement.middle, InverseCorner));
                }
            }
        }

        /// <summary>
        /// Analyses the block type for support as an alternate form and generates new shape data. The current alternate form only allows the mirror of one raised gable and in spirit of the mod the design is quite rudimentary in style.
        /// </summary>
        private void ConstructElementsAlternate()
        {
            // A pyramid design is assumed to be a standard block with 4 intersecting directions. IE: n-e-s-w.
            List<(OneRoofEntity, bool, int)> RidgeIndex = new List<(OneRoofEntity, bool, int)> { };
            // RidgeIndex entries hold (neighbour, matched through a secondary orientation,
            // direction, or DOWN.Index for a lower diagonal). EaveIndex entries hold an upper
            // diagonal neighbour and its direction. CornerIndex entries pair two neighbours with
            // their directions.
            List<(OneRoofEntity, int)> EaveIndex = new List<(OneRoofEntity, int)> { };
            List<(OneRoofEntity, OneRoofEntity, int, int)> CornerIndex = new List<(OneRoofEntity, OneRoofEntity, int, int)> { };

            // For each horizontal direction i, a standard neighbour counts as a ridge source when
            // its facing points back at this block, either as its primary facing or through a
            // secondary piece.
            for (int i = 0; i < 4; i++)
            {

                //primary horizontal adjacencies
                if (StandardAdjacentEntity(i)?.Identity.Orientations.First() == BlockFacing.ALLFACES[i].Opposite.Index)
                {
                    RidgeIndex.Add((StandardAdjacentEntity(i), false, i));
                }
                else if (StandardAdjacentEntity(i)?.Identity.SecondaryOrientations.Contains(BlockFacing.ALLFACES[i].Opposite.Index) == true)
                {
                    RidgeIndex.Add((StandardAdjacentEntity(i), true, i));
                }
                // Applies the same test one level down. A primary match there counts only if its
                // horizontal slope is 3 or more or it is the upper end of a run, and it is tagged
                // with DOWN.Index instead of i so that placement can tell it apart.
                if (StandardAdjacentEntity(i, BlockFacing.DOWN)?.Identity.Orientations.First() == BlockFacing.ALLFACES[i].Opposite.Index)
                {
                    if (StandardAdjacentEntity(i, BlockFacing.DOWN)?.Identity.Slope[INDEX_HOR] >= 3 || StandardAdjacentEntity(i, BlockFacing.DOWN)?.Identity.Placement[INDEX_HOR] == OneRoofElement.Placement.upper)
                    {
                        RidgeIndex.Add((StandardAdjacentEntity(i, BlockFacing.DOWN), false, BlockFacing.DOWN.Index));
                    }
                }
                else if (StandardAdjacentEntity(i, BlockFacing.DOWN)?.Identity.SecondaryOrientations.Contains(BlockFacing.ALLFACES[i].Opposite.Index) == true)
                {
                    RidgeIndex.Add((StandardAdjacentEntity(i, BlockFacing.DOWN), true, BlockFacing.DOWN.Index));
                }

                // An eave source is the standard block one level up in direction i whose
                // orientations include i, so it faces away from this block.
                if (StandardAdjacentEntity(i, BlockFacing.UP)?.Identity.Orientations.Contains(BlockFacing.ALLFACES[i].Index) == true)
                {
                    EaveIndex.Add((StandardAdjacentEntity(i, BlockFacing.UP), i));
                }
            }
            // Pairs each of directions 0 and 2 with each of 1 and 3, covering every pair at right
            // angles. A corner exists when the neighbour in one direction has an eave facing the
            // other direction, and the other neighbour has one facing back. EaveOrientations are
            // filled only by alternate builds, so both neighbours must be alternates that have
            // already built.
            for (int i = 0; i < 3; i += 2)
            {
                for (int j = 1; j < 4; j += 2)
                {
                    if (AdjacentEntity(i)?.Identity.EaveOrientations.Contains(j) == true && AdjacentEntity(j)?.Identity.EaveOrientations.Contains(i) == true)
                    {
                        CornerIndex.Add((AdjacentEntity(i), AdjacentEntity(j), i, j));
                    }
                }
            }
            // Eave orientations restart empty. Slope and placement are not reset here; whichever
            // entries below are processed last overwrite them.
            elements.Clear();
            Identity.EaveOrientations.Clear();
            if (RidgeIndex.Count > 0)
            {
                HashSet<int> CornerOrientations = new HashSet<int>();
                foreach (var Index in RidgeIndex)
                {
                    
                    // Takes the neighbour's non-neutral slope, vertical before horizontal, and
                    // remembers which slot it came from.
                    int slope = Index.Item1.Identity.Slope[INDEX_VER] == 3 ? Index.Item1.Identity.Slope[INDEX_HOR] : Index.Item1.Identity.Slope[INDEX_VER];
                    int supplementary = Index.Item1.Identity.Slope[INDEX_VER] == 3 ? INDEX_HOR : INDEX_VER;

                    // Below 3, meaning a horizontal run, placement follows the source's position:
                    // lower for a diagonal from below, upper for a direct neighbour. Otherwise the
                    // neighbour's placement is inverted, with lower becoming upper and anything
                    // else becoming lower. Every entry overwrites both identity slots, so the last
                    // entry decides.
                    OneRoofElement.Placement place = slope < 3 ? (Index.Item3 == BlockFacing.DOWN.Index ? OneRoofElement.Placement.lower : OneRoofElement.Placement.upper) : (Index.Item1.Identity.Placement[supplementary] == OneRoofElement.Placement.lower ? OneRoofElement.Placement.upper : OneRoofElement.Placement.lower);
                    Identity.Slope[INDEX_HOR] = Identity.Slope[INDEX_VER] = slope;
                    Identity.Placement[INDEX_HOR] = Identity.Placement[INDEX_VER] = place;
                    // Exactly two ridge sources facing opposite ways form a straight ridge, such
                    // as a source to the east facing west (3) and one to the west facing east (1).
                    // Each source adds a main ridge pair and skips the hip handling, so no connect
                    // pieces follow.
                    if (RidgeIndex.Count == 2)
                    {
                        if (HorizontalOrientationsAreOpposite(RidgeIndex[0].Item2? RidgeIndex[0].Item1.Identity.SecondaryOrientations.First(): RidgeIndex[0].Item1.Identity.Orientations.First(), RidgeIndex[1].Item2? RidgeIndex[1].Item1.Identity.SecondaryOrientations.First(): RidgeIndex[1].Item1.Identity.Orientations.First()))
                        {
                            int Orientation = Index.Item2 ? Index.Item1.Identity.SecondaryOrientations.First() : Index.Item1.Identity.Orientations.First();
                            elements.Add(new OneRoofElement(BlockFacing.ALLFACES[Orientation].Code, slope, OneRoofElement.Type.ridge, OneRoofElement.Variant.main, place, true));
                            elements.Add(new OneRoofElement(BlockFacing.ALLFACES[Orientation].Code, slope, OneRoofElement.Type.ridge, OneRoofElement.Variant.main, place));
                            continue;
                        }
                    }
                    // Any other source adds a hip pair along that source's primary or secondary
                    // facing and records the facing.
                    if (Index.Item2 == false)
                    {
                        CornerOrientations.Add(Index.Item1.Identity.Orientations.First());
                        elements.Add(new OneRoofElement(BlockFacing.ALLFACES[Index.Item1.Identity.Orientations.First()].Code, slope, OneRoofElement.Type.ridge, OneRoofElement.Variant.hip, place, true));
                        elements.Add(new OneRoofElement(BlockFacing.ALLFACES[Index.Item1.Identity.Orientations.First()].Code, slope, OneRoofElement.Type.ridge, OneRoofElement.Variant.hip, place));
                    }
                    else
                    {
                        CornerOrientations.Add(Index.Item1.Identity.SecondaryOrientations.First());
                        elements.Add(new OneRoofElement(BlockFacing.ALLFACES[Index.Item1.Identity.SecondaryOrientations.First()].Code, slope, OneRoofElement.Type.ridge, OneRoofElement.Variant.hip, place, true));
                        elements.Add(new OneRoofElement(BlockFacing.ALLFACES[Index.Item1.Identity.SecondaryOrientations.First()].Code, slope, OneRoofElement.Type.ridge, OneRoofElement.Variant.hip, place));
                    }
                }
                // Each horizontal facing that was not recorded gets a connect pair facing its
                // opposite. With one source facing west (3), facings 0, 1 and 2 are unrecorded, so
                // connect pairs face south, west and north.
                if (CornerOrientations.Count > 0)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (CornerOrientations.Contains(i) == false)
                        {
                            elements.Add(new OneRoofElement(BlockFacing.ALLFACES[i].Opposite.Code, Identity.Slope[INDEX_HOR], OneRoofElement.Type.ridge, OneRoofElement.Variant.connect, Identity.Placement[INDEX_VER], true));
                            elements.Add(new OneRoofElement(BlockFacing.ALLFACES[i].Opposite.Code, Identity.Slope[INDEX_HOR], OneRoofElement.Type.ridge, OneRoofElement.Variant.connect, Identity.Placement[INDEX_VER]));
                        }
                    }
                }
            }
            // An eave source is used only when it is the lower end of its run or has neutral
            // slope. An upper eave piece then faces along i, the direction is recorded for corner
            // pairing, and the source's slope and placement become this block's.
            if (EaveIndex.Count > 0)
            {
                foreach (var Index in EaveIndex)
                {
                    int slope = Index.Item1.Identity.Slope[INDEX_VER] == 3 ? Index.Item1.Identity.Slope[INDEX_HOR] : Index.Item1.Identity.Slope[INDEX_VER];
                    int supplementary = Index.Item1.Identity.Slope[INDEX_VER] == 3 ? INDEX_HOR : INDEX_VER;
                    OneRoofElement.Placement place = Index.Item1.Identity.Placement[supplementary];
                    if (place == OneRoofElement.Placement.lower || slope == 3)
                    {
                        elements.Add(new OneRoofElement(BlockFacing.ALLFACES[Index.Item2].Code, slope, OneRoofElement.Type.eave, OneRoofElement.Variant.main, OneRoofElement.Placement.upper));
                        Identity.EaveOrientations.Add(Index.Item2);
                        Identity.Placement[INDEX_HOR] = Identity.Placement[INDEX_VER] = place;
                        Identity.Slope[INDEX_HOR] = Identity.Slope[INDEX_VER] = slope;
                    }
                }
            }
            if (CornerIndex.Count > 0)
            {
                foreach (var Index in CornerIndex)
                {
                    // The corner is ccw when the second direction is the counter-clockwise
                    // neighbour of the first, otherwise cw. The second piece takes the opposite
                    // value, and each piece uses its own neighbour's horizontal slope.
                    OneRoofElement.CornerOrientation corner = (BlockFacing.ALLFACES[Index.Item4] == BlockFacing.ALLFACES[Index.Item3].GetCCW()) ? OneRoofElement.CornerOrientation.ccw : OneRoofElement.CornerOrientation.cw;
                    elements.Add(new OneRoofElement(BlockFacing.ALLFACES[Index.Item3].Code, Index.Item1.Identity.Slope[INDEX_HOR], OneRoofElement.Type.eave, OneRoofElement.Variant.corner, OneRoofElement.Placement.upper, corner));
                    elements.Add(new OneRoofElement(BlockFacing.ALLFACES[Index.Item4].Code, Index.Item2.Identity.Slope[INDEX_HOR], OneRoofElement.Type.eave, OneRoofElement.Variant.corner, OneRoofElement.Placement.upper, (corner == OneRoofElement.CornerOrientation.ccw) ? OneRoofElement.CornerOrientation.cw : OneRoofElement.CornerOrientation.ccw));
                }
            }
            if (RidgeIndex.Count == 0 && EaveIndex.Count == 0 && CornerIndex.Count == 0)
            {
                // With no source of any kind, the block falls back to a single upper eave at slope
                // 3 facing its primary orientation.
                Identity.Slope[INDEX_HOR] = Identity.Slope[INDEX_VER] = 3;
                Identity.Placement[INDEX_HOR] = Identity.Placement[INDEX_VER] = OneRoofElement.Placement.upper;
                elements.Add(new OneRoofElement(BlockFacing.ALLFACES[Identity.Orientations.First()].Code, 3, OneRoofElement.Type.eave, OneRoofElement.Variant.main, OneRoofElement.Placement.upper));
            }

        }

        /// <summary>
        /// Restores the stored attributes and queues a rebuild.
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="worldAccessForResolve"></param>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            // Clears both list pairs before loading, then parses the comma-separated strings
            // written by ToTreeAttributes, converting each entry with a default of 0; Type falls
            // back to enum value 0. Slopes, corners and secondary pieces are not stored but
            // recomputed by the queued builds, which do nothing until Api is set.
            base.FromTreeAttributes(tree, worldAccessForResolve);
            _orientations.Clear();
            Identity.Orientations.Clear();
            _PerpendicularOrientations.Clear();
            Identity.PerpendicularOrientations.Clear();
            Identity.type = (OneRoofBlock.Type)tree.GetAsInt("Type", 0);
            _orientations.AddRange(tree.GetAsString("Orientations", null).Split(",").Select(x => x.ToInt(0)));
            Identity.Orientations.AddRange(_orientations);
            _PerpendicularOrientations.AddRange(tree.GetAsString("PerpendicularOrientations", null).Split(",").Select(x => x.ToInt(0)));
            Identity.PerpendicularOrientations.AddRange(_PerpendicularOrientations);
            EnqueueRebuild();
            EnqueueSecondaryRebuild();

        }

        /// <summary>
        /// Attribute storage.
        /// </summary>
        /// <param name="tree"></param>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt("Type", (int)Identity.type);
            // Only the stored lists are written, so a corner's extra working orientation is not
            // saved; [2, 0, 1, 3] becomes "2,0,1,3".
            tree.SetString("Orientations", String.Join(",", _orientations.Select(x => x.ToString()).ToArray()));
            tree.SetString("PerpendicularOrientations", String.Join(",", _PerpendicularOrientations.Select(x => x.ToString()).ToArray()));
        }

        /// <summary>
        /// Uses mesh data stored in this instance as reference points to tesselate the mesh to the client.
        /// </summary>
        /// <param name="mesher"></param>
        /// <param name="tessThreadTesselator"></param>
        /// <returns></returns>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Adds the mesh from the last client build; returning true tells the game not to add
            // the block's default mesh as well.
            mesher.AddMeshData(mesh);
            return true;
        }

        /// <summary>
        /// The initial load event of blocks
        /// </summary>
        /// <param name="api"></param>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // Reads the allowed slopes and the flags from the block's attributes; the builds
            // queued next need Api, which base.Initialize has just set.
            Support.Slopes = Block.Attributes["slopes"].AsArray<int>().ToList<int>();
            Support.Eaves = Block.Attributes["eaves"].AsBool(false);
            Support.Ridge = Block.Attributes["ridge"].AsBool(false);
            EnqueueRebuild();
            EnqueueSecondaryRebuild();

            // Announces this block to its six direct neighbours and to the eight diagonal
            // positions one level up and down, so existing roof blocks reshape around it.
            for (int i = 0; i < 6; i++)
            {
                BlockPos v = Pos.AddCopy(BlockFacing.ALLFACES[i]);
                Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(v)?.OnAdjacentEntityChanged(Pos);
            }
            for (int i = 0; i < 4; i++)
            {
                BlockPos u = Pos.AddCopy(BlockFacing.UP).AddCopy(BlockFacing.ALLFACES[i]);
                BlockPos d = Pos.AddCopy(BlockFacing.DOWN).AddCopy(BlockFacing.ALLFACES[i]);
                Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(u)?.OnExtensionEntityChanged(Pos);
                Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(d)?.OnExtensionEntityChanged(Pos);
            }
        }

        /// <summary>
        /// Triggered when the block is removed
        /// </summary>
        public override void OnBlockRemoved()
        {
            // Tells the same fourteen positions as Initialize, so neighbouring roof blocks reshape
            // without this block.
            base.OnBlockRemoved();
            // Notify adjacent entities of a shape change in case one needs to fill in a form
            for (int i = 0; i < 6; i++)
            {
                BlockPos v = Pos.AddCopy(BlockFacing.ALLFACES[i]);
                Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(v)?.OnAdjacentEntityChanged(Pos);
            }
            for (int i = 0; i < 4; i++)
            {
                BlockPos u = Pos.AddCopy(BlockFacing.UP).AddCopy(BlockFacing.ALLFACES[i]);
                BlockPos d = Pos.AddCopy(BlockFacing.DOWN).AddCopy(BlockFacing.ALLFACES[i]);
                Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(u)?.OnExtensionEntityChanged(Pos);
                Api?.World.BlockAccessor.GetBlockEntity<OneRoofEntity>(d)?.OnExtensionEntityChanged(Pos);
            }
        }

        /// <summary>
        /// Convenience function to notify a change is worth reconsidering the current form
        /// </summary>
        /// <param name="pos"></param>
        public void OnAdjacentEntityChanged(BlockPos pos)
        {
            // The changed position is not used; any change simply requests both builds.
            EnqueueRebuild();
            EnqueueSecondaryRebuild();
        }

        public void OnExtensionEntityChanged(BlockPos pos)
        {
            // Only alternate builds read diagonal neighbours above and below, so standard blocks
            // ignore this call, and only the primary build is requested.
            if (Identity.type == OneRoofBlock.Type.Alternate)
            {
                EnqueueRebuild();
            }
        }

        /// <summary>
        /// Completes secondary piece generation.
        /// </summary>
        public void CompleteSecondary()
        {
            // Called by the block behind after its secondary build, so copied pieces keep moving
            // forward.
            EnqueueSecondaryRebuild();
        }

        /// <summary>
        /// Regenerates the mesh when the block is exchanged
        /// </summary>
        /// <param name="block"></param>
        public override void OnExchanged(Block block)
        {
            // Only the mesh is rebuilt, from the current element lists; the elements and boxes
            // stay as they are.
            base.OnExchanged(block);
            if (Api?.Side == EnumAppSide.Client)
            {
                mesh = GenerateMeshData();
            }
        }


        /// <summary>
        /// Snow support!
        /// </summary>
        /// <param name="blockAccessor"></param>
        /// <param name="pos"></param>
        /// <param name="snowlevel"></param>
        public void ForwardSnowLevelUpdate(IBulkBlockAccessor blockAccessor, BlockPos pos, float snowlevel)
        {
            // Passes a snow update on to the roof block directly below this entity's own position:
            // that block picks its snow-covered variant for the given level and, if one exists,
            // applies it through the bulk accessor.
            if (AdjacentEntity(BlockFacing.DOWN.Index) != null)
            {
                BlockPos DownPos = Pos.AddCopy(BlockFacing.DOWN);
                Block newblock = AdjacentEntity(BlockFacing.DOWN.Index).Block.GetSnowCoveredVariant(DownPos, snowlevel);
                if (newblock != null)
                    AdjacentEntity(BlockFacing.DOWN.Index).Block.PerformSnowLevelUpdate(blockAccessor, DownPos, newblock, snowlevel);
            }
        }
    }
}
