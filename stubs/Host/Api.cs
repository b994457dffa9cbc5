// Stand-in for the Vintage Story game's API objects and players on each side. It is not the game: it does only what the four parts call on it.
using System;
using System.IO;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.Host
{
    public abstract class CoreApi : ICoreAPI
    {
        protected readonly GameHost host;
        protected CoreApi(GameHost host) { this.host = host; }
        public EnumAppSide Side => host.Side;
        public IWorldAccessor World => host;
        public IEventAPI Event => host;
        public IModLoader ModLoader => host;
        public void RegisterBlockClass(string className, Type blockType) => host.blockClasses[className] = blockType;
        public void RegisterBlockEntityClass(string className, Type blockEntityType) => host.entityClasses[className] = blockEntityType;
        public void RegisterItemClass(string className, Type itemType) => host.itemClasses[className] = itemType;

        /// <summary>Reads DATA/ModConfig/FILENAME as JSON: the default for a missing file, an exception for a broken one.</summary>
        public T LoadModConfig<T>(string filename)
        {
            string path = Path.Combine(host.DataFolder, "ModConfig", filename);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
        }

        public void StoreModConfig<T>(T jsonSerializeableData, string filename)
        {
            string path = Path.Combine(host.DataFolder, "ModConfig", filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(jsonSerializeableData, Formatting.Indented));
        }
    }

    public class ServerApi : CoreApi, ICoreServerAPI
    {
        public ServerApi(GameHost host) : base(host) { }
        IServerWorldAccessor ICoreServerAPI.World => host;
        IServerEventAPI ICoreServerAPI.Event => host;
        public IServerAPI Server => host;
        public IWorldManagerAPI WorldManager => host;
        public void RegisterCommand(string command, string descriptionMsg, string syntaxMsg, ServerChatCommandDelegate handler, string requiredPrivilege = null) => host.commands[command] = (requiredPrivilege, handler);
        public void SendMessage(IPlayer player, int groupId, string message, EnumChatType chatType, string data = null) => host.Print($"[to {player.PlayerName}] {message}");
        public void BroadcastMessageToAllGroups(string message, EnumChatType type, string data = null) => host.Print($"[to all] {message}");
        public void InjectConsole(string message) => host.Print($"[console] {message}");
    }

    public class ClientApi : CoreApi, ICoreClientAPI, ITesselatorManager, ITesselatorAPI
    {
        public ClientApi(GameHost host) : base(host) { }
        public ITesselatorManager TesselatorManager => this;
        public ITesselatorAPI Tesselator => this;
        public void TriggerIngameError(object sender, string errorCode, string text) => host.Print($"[ingame error] {text}");

        /// <summary>Reads assets/DOMAIN/shapes/PATH.json; null where there is none.</summary>
        public Shape GetCachedShape(AssetLocation location)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "assets", location.Domain, "shapes", location.Path + ".json");
            // The file is read anew at each call, whereas the game serves shapes from a cache.
            return File.Exists(path) ? JsonConvert.DeserializeObject<Shape>(File.ReadAllText(path)) : null;
        }

        /// <summary>A plain tesselator: the mesh keeps the elements that were asked for.</summary>
        public void TesselateShape(Block block, Shape shape, out MeshData modeldata, Vec3f meshRotationDeg = null, int? quantityElements = null, string[] selectiveElements = null)
        {
            // The shape, block, rotation and element count are ignored and no geometry is built,
            // whereas the game's tesselator produces vertex data for the shape's elements.
            modeldata = new MeshData { Elements = selectiveElements };
        }
    }

    public class GamePlayer : IServerPlayer, IWorldPlayerData, IPlayerInventoryManager
    {
        private readonly GameHost host;
        public GamePlayer(GameHost host, string name, string role)
        {
            this.host = host;
            PlayerName = name;
            Role = role;
            Entity = new EntityPlayer { World = host, PlayerUID = PlayerUID, ServerPos = host.DefaultSpawnPosition };
        }
        public string PlayerName { get; }
        public string PlayerUID => "uid-" + PlayerName;
        public string Role;
        public long LastHeardMs;
        public EntityPlayer Entity { get; }
        public IWorldPlayerData WorldData => this;
        public EntityPlayer EntityPlayer => Entity;
        public EnumGameMode CurrentGameMode { get; set; }
        public bool NoClip { get; set; }
        public IPlayerInventoryManager InventoryManager => this;
        public ItemSlot ActiveHotbarSlot { get; } = new ItemSlot(null);
        public int ClientId { get; set; }
        /// <summary>Seconds since the player's last line was heard; a line is noted once carried out, so /ping gives the time since the previous one.</summary>
        public float Ping => (host.ElapsedMilliseconds - LastHeardMs) / 1000f;
        /// <summary>
        /// The role admin grants every privilege and any other role only chat, whereas the game
        /// looks privileges up in the role definitions of the server config.
        /// </summary>
        public bool HasPrivilege(string privilegeCode) => Role == "admin" || privilegeCode == Privilege.chat;
        public EntityPos GetSpawnPosition(bool consumeSpawn) => host.DefaultSpawnPosition;
        public void Disconnect() => host.Leave(this);
        public void SetRole(string roleCode) { Role = roleCode; }
        public void BroadcastPlayerData(bool sendInventory = false) => host.Print($"[to all] player data of {PlayerName}: noclip {NoClip}");
        public void NotifySlot(IPlayer player, ItemSlot slot) => host.Print($"[to {player.PlayerName}] slot: {slot.Itemstack?.ToString() ?? "empty"}");
    }
}
