/*
 * Roof block whose shape and boxes come from the OneRoofEntity at its position. Placing it sets
 * the block, then gives the new entity a type chosen by the Ctrl key and the player's suggested
 * horizontal facing. Collision, selection, particle-break and snow-level calls then read from or
 * forward to that entity, and fall back to the base Block when the position has no entity.
 */
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace oneroof.src
{
    public class OneRoofBlock : Block
    {
        public enum Type
        {
            Standard,
            Alternate,
        }

        public MeshData GenerateMesh(string[] selectionElements)
        {
            // Tessellation runs through the client API, so a mesh comes back only where api is an
            // ICoreClientAPI. selectionElements limits which shape elements are tessellated.
            ICoreClientAPI capi = api as ICoreClientAPI;

            MeshData mesh;
            Shape s = capi.TesselatorManager.GetCachedShape(Shape.Base);
            capi.Tesselator.TesselateShape(this, s, out mesh, Shape.RotateXYZCopy, null, selectionElements);
            return mesh;
        }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            Block block = world.BlockAccessor.GetBlock(Code);
            if (block.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode))
            {
                BlockFacing[] tops = Block.SuggestedHVOrientation(byPlayer, blockSel);

                // The entity is looked up only after SetBlock has placed the block. Holding Ctrl
                // picks the Alternate type, and tops[0] supplies the horizontal facing index.
                world.BlockAccessor.SetBlock(block.BlockId, blockSel.Position);

                OneRoofEntity entity = GetBlockEntity<OneRoofEntity>(blockSel.Position);

                if (byPlayer.Entity.Controls.CtrlKey)
                    entity.SetAttributes(Type.Alternate, tops[0].Index, true);
                else
                    entity.SetAttributes(Type.Standard, tops[0].Index, true);

                return true;
            }

            return false;
        }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
        }

        public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            OneRoofEntity entity = blockAccessor.GetBlockEntity<OneRoofEntity>(pos);
            if (entity != null)
                return entity.GetCollisionBoxes();

            return base.GetCollisionBoxes(blockAccessor, pos);
        }

        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            OneRoofEntity entity = blockAccessor.GetBlockEntity<OneRoofEntity>(pos);
            if (entity != null)
                return entity.GetCollisionBoxes();

            return base.GetSelectionBoxes(blockAccessor, pos);
        }

        public override void PerformSnowLevelUpdate(IBulkBlockAccessor blockAccessor, BlockPos pos, Block newBlock, float snowLevel)
        {
            base.PerformSnowLevelUpdate(blockAccessor, pos, newBlock, snowLevel);

            // Base handles the block swap first; the entity is then handed the same snow level for
            // this position.
            if (blockAccessor.GetBlockEntity<OneRoofEntity>(pos) != null)
                blockAccessor.GetBlockEntity<OneRoofEntity>(pos).ForwardSnowLevelUpdate(blockAccessor, pos, snowLevel);
        }

        public override Cuboidf GetParticleBreakBox(IBlockAccessor blockAccessor, BlockPos pos, BlockFacing facing)
        {
            OneRoofEntity entity = blockAccessor.GetBlockEntity<OneRoofEntity>(pos);
            // The entity's first box is used for break particles, and an empty box list falls back
            // to base.
            if (entity != null && entity.GetCollisionBoxes().Count() > 0)
                return entity.GetCollisionBoxes()[0];

            return base.GetParticleBreakBox(blockAccessor, pos, facing);
        }


    }
}
