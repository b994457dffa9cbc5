// Stand-in for the Vintage Story game's client and server API, written from the four parts' calls. It is not the game.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public interface ICoreClientAPI : ICoreAPI
    {
        ITesselatorManager TesselatorManager { get; }
        ITesselatorAPI Tesselator { get; }
        void TriggerIngameError(object sender, string errorCode, string text);
    }

    public interface ITesselatorManager { Shape GetCachedShape(AssetLocation location); }

    public interface ITesselatorAPI
    {
        void TesselateShape(Block block, Shape shape, out MeshData modeldata, Vec3f meshRotationDeg = null, int? quantityElements = null, string[] selectiveElements = null);
    }

    /// <summary>A mesh of the stand-in: the shape elements it was tesselated from.</summary>
    public class MeshData
    {
        /// <summary>
        /// The mesh here holds only the names of the shape elements it was tesselated from, while
        /// the game's MeshData holds vertex positions, texture coordinates and indices.
        /// </summary>
        public string[] Elements;
        public override string ToString() => string.Join(", ", Elements ?? new string[0]);
    }

    public interface ITerrainMeshPool { void AddMeshData(MeshData data); }
}

namespace Vintagestory.API.Server
{
    public delegate void ServerChatCommandDelegate(IServerPlayer player, int groupId, CmdArgs args);
    public delegate void PlayerDelegate(IServerPlayer byPlayer);
    public delegate void PlayerDeathDelegate(IServerPlayer byPlayer, DamageSource damageSource);
    public delegate void PlayerChatDelegate(IServerPlayer byPlayer, int channelId, ref string message, ref string data, BoolRef consumed);
    public delegate void BlockBrokenDelegate(IServerPlayer byPlayer, int oldblockId, BlockSelection blockSel);
    public delegate void BlockPlacedDelegate(IServerPlayer byPlayer, int oldblockId, BlockSelection blockSel, ItemStack withItemStack);
    public delegate void BlockUsedDelegate(IServerPlayer byPlayer, BlockSelection blockSel);

    public enum EnumServerRunPhase { GameReady, Shutdown }

    public interface ICoreServerAPI : ICoreAPI
    {
        new IServerWorldAccessor World { get; }
        new IServerEventAPI Event { get; }
        IServerAPI Server { get; }
        IWorldManagerAPI WorldManager { get; }
        void RegisterCommand(string command, string descriptionMsg, string syntaxMsg, ServerChatCommandDelegate handler, string requiredPrivilege = null);
        void SendMessage(IPlayer player, int groupId, string message, EnumChatType chatType, string data = null);
        void BroadcastMessageToAllGroups(string message, EnumChatType type, string data = null);
        void InjectConsole(string message);
    }

    public interface IServerWorldAccessor : IWorldAccessor { }
    public interface IServerAPI { IServerPlayer[] Players { get; } }
    public interface IServerConfig { int TickTime { get; } }

    public interface IServerEventAPI : IEventAPI
    {
        void ServerRunPhase(EnumServerRunPhase runPhase, Action action);
        long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0);
        event PlayerDeathDelegate PlayerDeath;
        event PlayerDelegate PlayerDisconnect;
        event PlayerDelegate PlayerCreate;
        event PlayerDelegate PlayerJoin;
        event PlayerChatDelegate PlayerChat;
        event BlockBrokenDelegate DidBreakBlock;
        event BlockPlacedDelegate DidPlaceBlock;
        event BlockUsedDelegate DidUseBlock;
    }

    public interface IMapChunk { int YMax { get; } }
    public interface IServerChunk { IMapChunk MapChunk { get; } }

    public interface IWorldManagerAPI
    {
        int MapSizeX { get; }
        int MapSizeZ { get; }
        string CurrentWorldName { get; }
        int? GetSurfacePosY(int posX, int posZ);
        void LoadChunkColumnPriority(int chunkX, int chunkZ);
        IServerChunk GetChunk(BlockPos pos);
    }

    public interface IServerPlayer : IPlayer
    {
        IPlayerInventoryManager InventoryManager { get; }
        int ClientId { get; }
        float Ping { get; }
        bool HasPrivilege(string privilegeCode);
        EntityPos GetSpawnPosition(bool consumeSpawn);
        void Disconnect();
        void SetRole(string roleCode);
        void BroadcastPlayerData(bool sendInventory = false);
    }
}
