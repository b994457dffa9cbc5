// Stand-in for the Vintage Story game's own content (Vintagestory.GameContent), written from the four parts' calls. It is not the game.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A chest: its type comes from the placing stack's "type" attribute, else the block's defaultType; its slots and columns from the block's quantitySlots and quantityColumns for that type.</summary>
    public class BlockEntityGenericTypedContainer : BlockEntity
    {
        public string type;
        public int quantityColumns;
        public float MeshAngle;
        public InventoryBase Inventory { get; private set; }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (type == null) SetType(Block.Attributes["defaultType"].AsString("normal"));
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            string stackType = byItemStack?.Attributes.GetString("type");
            if (stackType != null) SetType(stackType);
        }

        private void SetType(string newType)
        {
            type = newType;
            quantityColumns = Block.Attributes["quantityColumns"][type].AsInt(4);
            Inventory = new InventoryBase(Block.Attributes["quantitySlots"][type].AsInt(16));
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetString("type", type);
            tree.SetFloat("meshAngle", MeshAngle);
            for (int i = 0; i < Inventory.Count; i++)
            {
                ItemStack stack = Inventory[i].Itemstack;
                if (stack == null) continue;
                tree.SetString("slot" + i, stack.Collectible.Code.ToString());
                tree.SetInt("quantity" + i, stack.StackSize);
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            SetType(tree.GetString("type"));
            MeshAngle = tree.GetFloat("meshAngle");
            for (int i = 0; i < Inventory.Count; i++)
            {
                string code = tree.GetString("slot" + i);
                if (code == null) continue;
                CollectibleObject collectible = (CollectibleObject)worldAccessForResolve.GetItem(new AssetLocation(code)) ?? worldAccessForResolve.GetBlock(new AssetLocation(code));
                Inventory[i].Itemstack = new ItemStack(collectible, tree.GetInt("quantity" + i));
            }
        }
    }

    public class BlockEntityLabeledChest : BlockEntityGenericTypedContainer
    {
        private int color;
        private string text = "";

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt("color", color);
            tree.SetString("text", text);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            color = tree.GetInt("color");
            text = tree.GetString("text", "");
        }
    }

    public class BlockReinforcement
    {
        public int Strength;
        public bool Locked;
        public string LockedByItemCode;
    }

    /// <summary>Keeps each reinforced block's strength and lock by its position.</summary>
    public class ModSystemBlockReinforcement : ModSystem
    {
        private readonly Dictionary<BlockPos, BlockReinforcement> reinforcements = new Dictionary<BlockPos, BlockReinforcement>();

        public BlockReinforcement GetReinforcment(BlockPos pos) => reinforcements.GetValueOrDefault(pos);

        /// <summary>The game calls this when the block at the position is replaced.</summary>
        public void ClearReinforcement(BlockPos pos) => reinforcements.Remove(pos);

        /// <summary>
        /// The byPlayer argument is ignored in this stub, whereas the game's StrengthenBlock also
        /// records the reinforcing player on the reinforcement.
        /// </summary>
        public bool StrengthenBlock(BlockPos pos, IPlayer byPlayer, int strength)
        {
            if (!reinforcements.ContainsKey(pos)) reinforcements[pos] = new BlockReinforcement();
            reinforcements[pos].Strength = strength;
            return true;
        }

        public bool TryLock(BlockPos pos, IPlayer byPlayer, string itemCode)
        {
            BlockReinforcement reinforcement = GetReinforcment(pos);
            if (reinforcement == null || reinforcement.Locked) return false;
            reinforcement.Locked = true;
            reinforcement.LockedByItemCode = itemCode;
            return true;
        }
    }

    /// <summary>
    /// WorldMapManager and BlockEntityBed have empty bodies in this stub, unlike the game, where
    /// the first runs the world map and the second lets players sleep in beds.
    /// </summary>
    public class WorldMapManager { }
    public class BlockEntityBed : BlockEntity { }
}
