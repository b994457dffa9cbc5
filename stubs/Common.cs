// Stand-in for the Vintage Story game's API (Vintagestory.API.Common), written from the four parts' calls. It is not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public enum EnumAppSide { Server, Client }
    public enum EnumHandHandling { NotHandled, Handled }
    public enum EnumBlockAccessFlags { None, BuildOrBreak, Use }
    public enum EnumGameMode { Survival, Creative }
    public enum EnumChatType { CommandSuccess, Notification }
    public enum EnumFoodCategory { NoNutrition }

    public abstract class ModSystem
    {
        public virtual bool ShouldLoad(EnumAppSide side) => true;
        public virtual void StartPre(ICoreAPI api) { }
        public virtual void Start(ICoreAPI api) { }
        public virtual void StartServerSide(Server.ICoreServerAPI api) { }
    }

    public interface ICoreAPI
    {
        EnumAppSide Side { get; }
        IWorldAccessor World { get; }
        IEventAPI Event { get; }
        IModLoader ModLoader { get; }
        void RegisterBlockClass(string className, Type blockType);
        void RegisterBlockEntityClass(string className, Type blockEntityType);
        void RegisterItemClass(string className, Type itemType);
        T LoadModConfig<T>(string filename);
        void StoreModConfig<T>(T jsonSerializeableData, string filename);
    }

    public interface IEventAPI { void EnqueueMainThreadTask(Action action, string code); }
    public interface IModLoader { T GetModSystem<T>() where T : ModSystem; }

    public interface IWorldAccessor
    {
        IBlockAccessor BlockAccessor { get; }
        ITreeAttribute Config { get; }
        IClaimAPI Claims { get; }
        long ElapsedMilliseconds { get; }
        Random Rand { get; }
        EntityPos DefaultSpawnPosition { get; }
        IPlayer[] AllOnlinePlayers { get; }
        IList<Block> Blocks { get; }
        IPlayer PlayerByUid(string playerUid);
        Block GetBlock(AssetLocation code);
        Item GetItem(AssetLocation code);
        void PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer ignorePlayerUid = null, bool randomizePitch = true, float range = 32, float volume = 1f);
    }

    public interface IClaimAPI { bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag); }

    public interface IBlockAccessor
    {
        Block GetBlock(AssetLocation code);
        Block GetBlock(BlockPos pos);
        Block GetBlock(int x, int y, int z);
        void SetBlock(int blockId, BlockPos pos);
        void SetBlock(int blockId, BlockPos pos, ItemStack byItemstack);
        void ExchangeBlock(int blockId, BlockPos pos);
        BlockEntity GetBlockEntity(BlockPos pos);
        T GetBlockEntity<T>(BlockPos pos) where T : BlockEntity;
    }

    public interface IBulkBlockAccessor : IBlockAccessor { }

    public class AssetLocation
    {
        public string Domain;
        public string Path;
        public AssetLocation(string domain, string path) { Domain = domain; Path = path; }
        public AssetLocation(string code) : this(code.Contains(':') ? code.Split(':')[0] : "game", code.Contains(':') ? code.Split(':')[1] : code) { }
        public string FirstPathPart() => Path.Split('/')[0];
        public override string ToString() => Domain + ":" + Path;
    }

    public abstract class CollectibleObject
    {
        protected internal ICoreAPI api;
        public AssetLocation Code;
        public JsonObject Attributes;
        public int Durability;
        public string LastCodePart(int posFromRight = 0) => Code.Path.Split('-').Reverse().ElementAt(posFromRight);
        public string CodeWithoutParts(int components) => string.Join("-", Code.Path.Split('-').SkipLast(components));
        public virtual void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) { }
    }

    public class Item : CollectibleObject { }

    public class Block : CollectibleObject
    {
        public int BlockId;
        public int Id => BlockId;
        public string EntityClass;
        public CompositeShape Shape;
        public Cuboidf[] CollisionBoxes = { new Cuboidf(0, 0, 0, 1, 1, 1) };

        public T GetBlockEntity<T>(BlockPos pos) where T : BlockEntity => api.World.BlockAccessor.GetBlockEntity<T>(pos);

        /// <summary>The horizontal facing from the player towards the block, then up or down as the player stands above or below it.</summary>
        public static BlockFacing[] SuggestedHVOrientation(IPlayer byPlayer, BlockSelection blockSel)
        {
            EntityPos from = byPlayer.Entity.SidedPos;
            double dx = blockSel.Position.X + 0.5 - from.X, dz = blockSel.Position.Z + 0.5 - from.Z;
            BlockFacing horizontal = Math.Abs(dx) > Math.Abs(dz) ? (dx > 0 ? BlockFacing.EAST : BlockFacing.WEST) : (dz > 0 ? BlockFacing.SOUTH : BlockFacing.NORTH);
            return new[] { horizontal, from.Y > blockSel.Position.Y ? BlockFacing.UP : BlockFacing.DOWN };
        }

        public bool CanPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref string failureCode)
        {
            // Only an empty spot (block id 0) can be built into here, and replaceability, land
            // claims and colliding entities are not checked, whereas the game also refuses a spot
            // whose block is not replaceable or that the player may not build in.
            if (world.BlockAccessor.GetBlock(blockSel.Position).Id == 0) return true;
            failureCode = "notreplaceable";
            return false;
        }

        public virtual bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            if (!CanPlaceBlock(world, byPlayer, blockSel, ref failureCode)) return false;
            world.BlockAccessor.SetBlock(BlockId, blockSel.Position, itemstack);
            return true;
        }

        public virtual void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos) { }
        public virtual Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => CollisionBoxes;
        public virtual Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => CollisionBoxes;
        public virtual Cuboidf GetParticleBreakBox(IBlockAccessor blockAccessor, BlockPos pos, BlockFacing facing) => GetCollisionBoxes(blockAccessor, pos).FirstOrDefault();

        /// <summary>The variant whose last code part is "snow" while snow lies on it, "free" once it is gone; null where the block has none.</summary>
        public Block GetSnowCoveredVariant(BlockPos pos, float snowLevel) => api.World.GetBlock(new AssetLocation(Code.Domain, CodeWithoutParts(1) + (snowLevel > 0 ? "-snow" : "-free")));

        public virtual void PerformSnowLevelUpdate(IBulkBlockAccessor blockAccessor, BlockPos pos, Block newBlock, float snowLevel)
        {
            blockAccessor.ExchangeBlock(newBlock.Id, pos);
        }
    }

    public class CompositeShape
    {
        public AssetLocation Base;
        public Vec3f RotateXYZCopy = new Vec3f(0, 0, 0);
    }

    public class Shape { }

    public class ItemStack
    {
        public CollectibleObject Collectible;
        public int StackSize;
        public ITreeAttribute Attributes = new TreeAttribute();
        public ItemStack(CollectibleObject collectible, int stacksize = 1) { Collectible = collectible; StackSize = stacksize; }
        public Item Item => Collectible as Item;
        public Block Block => Collectible as Block;
        public string GetName() => Config.Lang.Get(Collectible.Code.Domain + ":" + (Item != null ? "item-" : "block-") + Collectible.Code.Path);
        public override string ToString() => StackSize + "x " + Collectible.Code + (Attributes.GetAsString("durability") is string d ? " (durability " + d + ")" : "");
    }

    public class ItemSlot
    {
        public ItemStack Itemstack;
        /// <summary>
        /// The inventory argument is dropped here, whereas the game's slot keeps it as its
        /// Inventory.
        /// </summary>
        public ItemSlot(InventoryBase inventory) { }
        public ItemStack TakeOut(int quantity)
        {
            if (Itemstack == null) return null;
            ItemStack taken = new ItemStack(Itemstack.Collectible, Math.Min(quantity, Itemstack.StackSize));
            Itemstack.StackSize -= taken.StackSize;
            if (Itemstack.StackSize <= 0) Itemstack = null;
            return taken;
        }
        public ItemStack TakeOutWhole() => TakeOut(Itemstack?.StackSize ?? 0);
        /// <summary>
        /// Does nothing in this stub, whereas in the game it tells the owning inventory that the
        /// slot changed so that the change is saved and synced.
        /// </summary>
        public void MarkDirty() { }
    }

    public interface IInventory { int Count { get; } }

    public class InventoryBase : IInventory
    {
        private readonly ItemSlot[] slots;
        public HashSet<string> openedByPlayerGUIds = new HashSet<string>();
        public InventoryBase(int quantitySlots) { slots = Enumerable.Range(0, quantitySlots).Select(_ => new ItemSlot(this)).ToArray(); }
        public int Count => slots.Length;
        public ItemSlot this[int slotId] { get => slots[slotId]; set => slots[slotId] = value; }
    }

    public abstract class BlockEntity
    {
        public ICoreAPI Api;
        public BlockPos Pos;
        public Block Block;
        public virtual void Initialize(ICoreAPI api) { Api = api; }
        public virtual void OnBlockPlaced(ItemStack byItemStack = null) { }
        public virtual void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve) { }
        /// <summary>
        /// Only the block code is written here, whereas the game's base class also stores the
        /// position as posx, posy and posz.
        /// </summary>
        public virtual void ToTreeAttributes(ITreeAttribute tree) { tree.SetString("blockCode", Block.Code.ToString()); }
        public virtual bool OnTesselation(Client.ITerrainMeshPool mesher, Client.ITesselatorAPI tessThreadTesselator) => false;
        public virtual void OnBlockRemoved() { }
        public virtual void OnExchanged(Block block) { Block = block; }
        /// <summary>
        /// Does nothing in this stub, whereas in the game it marks the chunk as changed so the
        /// block entity is saved and sent to clients.
        /// </summary>
        public void MarkDirty(bool redrawOnClient = false) { }
    }

    public class BlockSelection { public BlockPos Position; }
    public class EntitySelection { }

    public interface IWorldPlayerData
    {
        EnumGameMode CurrentGameMode { get; }
        EntityPlayer EntityPlayer { get; }
        bool NoClip { get; set; }
    }

    public interface IPlayer
    {
        string PlayerName { get; }
        string PlayerUID { get; }
        EntityPlayer Entity { get; }
        IWorldPlayerData WorldData { get; }
    }

    public interface IPlayerInventoryManager
    {
        ItemSlot ActiveHotbarSlot { get; }
        void NotifySlot(IPlayer player, ItemSlot slot);
    }

    public class DamageSource { }

    public class CmdArgs
    {
        private readonly string[] args;
        public CmdArgs(string[] args) { this.args = args; }
        public int Length => args.Length;
        public string this[int index] => args[index];
    }

    public static class Privilege
    {
        public const string chat = "chat";
        public const string kick = "kick";
        public const string controlserver = "controlserver";
    }
}

namespace Vintagestory.API.Common.Entities
{
    public class EntityPos
    {
        public double X, Y, Z;
        public EntityPos(double x, double y, double z) { X = x; Y = y; Z = z; }
        public BlockPos AsBlockPos => new BlockPos((int)Math.Floor(X), (int)Math.Floor(Y), (int)Math.Floor(Z));
        public override string ToString() => $"{X} {Y} {Z}";
    }

    public class EntityControls { public bool Sneak; public bool CtrlKey; }

    public class Entity
    {
        public IWorldAccessor World;
        public EntityPos ServerPos = new EntityPos(0, 0, 0);
        /// <summary>
        /// In this stub this is always the server position, on either side, whereas the game gives
        /// the client-side Pos on the client.
        /// </summary>
        public EntityPos SidedPos => ServerPos;
        private readonly Dictionary<string, long> activityEnds = new Dictionary<string, long>();

        public void TeleportTo(int x, int y, int z) => TeleportToDouble(x, y, z, null);
        public void TeleportTo(EntityPos position, Action onTeleported) => TeleportToDouble(position.X, position.Y, position.Z, onTeleported);
        public void TeleportToDouble(double x, double y, double z, Action onTeleported)
        {
            ServerPos = new EntityPos(x, y, z);
            onTeleported?.Invoke();
        }
        public int RemainingActivityTime(string key) => (int)Math.Max(0, activityEnds.GetValueOrDefault(key) - World.ElapsedMilliseconds);
        public void SetActivityRunning(string key, int milliseconds) { activityEnds[key] = World.ElapsedMilliseconds + milliseconds; }
    }

    public class EntityAgent : Entity
    {
        public EntityControls Controls = new EntityControls();
        public object MountedOn;
    }

    public class EntityPlayer : EntityAgent
    {
        public string PlayerUID;
        public float Health = 15, MaxHealth = 15;
        public float Saturation = 1200, MaxSaturation = 1500;
        public void ReceiveSaturation(float saturation, EnumFoodCategory foodCat = EnumFoodCategory.NoNutrition, float saturationLossDelay = 10, float nutritionGainMultiplier = 1f)
        {
            // Only raises Saturation, capped at MaxSaturation, and ignores foodCat,
            // saturationLossDelay and nutritionGainMultiplier, whereas the game also holds off
            // hunger for the delay and adds nutrition for the category.
            Saturation = Math.Min(MaxSaturation, Saturation + saturation);
        }
        public void Revive() { Health = MaxHealth; }
    }
}
