// Stand-in for the Vintage Story game itself, the host that loads the mods: a flat world, its players, the mod loader and the
// typed actions of the example. It is not the game: it does only what the four parts call on it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Vintagestory.Host
{
    public partial class GameHost : IServerWorldAccessor, IBulkBlockAccessor, IClaimAPI, IModLoader, IServerAPI, IServerEventAPI, IWorldManagerAPI
    {
        /// <summary>Ground fills every column up to this height; air is above it.</summary>
        public const int GroundHeight = 10;
        /// <summary>
        /// Mod systems are ordered here by full type name only, while the game orders them by each
        /// ModSystem's ExecuteOrder, so a mod that must run before or after another may run in a
        /// different order in this stub.
        /// </summary>
        public readonly string DataFolder;
        public readonly EnumAppSide Side;
        public TextWriter Out = Console.Out;
        public CoreApi Api;
        public readonly List<ModSystem> Mods = new List<ModSystem>();

        // The world, kept across restarts.
        private readonly Dictionary<BlockPos, int> blockIds = new Dictionary<BlockPos, int>();
        private readonly Dictionary<BlockPos, BlockEntity> entities = new Dictionary<BlockPos, BlockEntity>();
        private readonly Dictionary<BlockPos, TreeAttribute> storedEntities = new Dictionary<BlockPos, TreeAttribute>();
        private readonly Dictionary<BlockPos, string> claims = new Dictionary<BlockPos, string>();
        private readonly HashSet<(int, int)> loadedColumns = new HashSet<(int, int)>();
        private readonly List<GamePlayer> players = new List<GamePlayer>();
        private readonly TreeAttribute config = new TreeAttribute();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Random rand = new Random();
        private readonly MainThreadContext mainThreadContext;
        private int nextClientId = 1;

        // What the mods registered, anew at each start.
        private List<Block> blocks;
        private List<Item> items;
        private int groundId;
        internal Dictionary<string, Type> blockClasses, entityClasses, itemClasses;
        internal readonly Dictionary<string, (string privilege, ServerChatCommandDelegate handler)> commands = new Dictionary<string, (string, ServerChatCommandDelegate)>();
        private readonly List<(EnumServerRunPhase phase, Action action)> runPhases = new List<(EnumServerRunPhase, Action)>();
        private readonly List<TickListener> tickListeners = new List<TickListener>();
        private readonly ConcurrentQueue<Action> mainThreadTasks = new ConcurrentQueue<Action>();

        private class TickListener { public Action<float> OnTick; public int Interval; public long Next; }

        /// <summary>Runs what an await hands back on the main thread, between the actions.</summary>
        private class MainThreadContext : SynchronizationContext
        {
            private readonly GameHost host;
            public MainThreadContext(GameHost host) { this.host = host; }
            public override void Post(SendOrPostCallback d, object state) => host.EnqueueMainThreadTask(() => d(state), "await");
        }

        public GameHost(string dataFolder, EnumAppSide side)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Side = side;
            mainThreadContext = new MainThreadContext(this);
            if (File.Exists(CurrentWorldName))
            {
                foreach (JToken saved in JArray.Parse(File.ReadAllText(CurrentWorldName)))
                {
                    GamePlayer player = AddPlayer((string)saved["name"], (string)saved["role"]);
                    player.Entity.TeleportToDouble((double)saved["x"], (double)saved["y"], (double)saved["z"], null);
                }
            }
        }

        public void Print(string text) => Out.WriteLine(text);

        /// <summary>Loads the mod systems as the game does, then the assets, then the server side, and fires GameReady.</summary>
        public void Start()
        {
            blocks = new List<Block>();
            items = new List<Item>();
            blockClasses = new Dictionary<string, Type> { ["Block"] = typeof(Block) };
            entityClasses = new Dictionary<string, Type> { ["GenericTypedContainer"] = typeof(BlockEntityGenericTypedContainer), ["LabeledChest"] = typeof(BlockEntityLabeledChest) };
            itemClasses = new Dictionary<string, Type> { ["Item"] = typeof(Item) };
            Api = Side == EnumAppSide.Server ? new ServerApi(this) : new ClientApi(this);
            Mods.Clear();
            IEnumerable<Type> modTypes = ModAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(ModSystem)) && !t.IsAbstract);
            foreach (Type type in modTypes.OrderBy(t => t.FullName, StringComparer.Ordinal))
            {
                ModSystem mod = (ModSystem)Activator.CreateInstance(type);
                if (mod.ShouldLoad(Side)) Mods.Add(mod);
            }
            Mods.ForEach(mod => mod.StartPre(Api));
            Mods.ForEach(mod => mod.Start(Api));
            // Between Start and StartServerSide this stub only reads the asset files; it never
            // calls the mod systems' AssetsLoaded or AssetsFinalize, which the game calls while
            // loading assets.
            LoadAssets();
            if (Api is ICoreServerAPI sapi) Mods.ForEach(mod => mod.StartServerSide(sapi));
            foreach (KeyValuePair<BlockPos, TreeAttribute> stored in storedEntities)
            {
                CreateEntity(blocks[blockIds[stored.Key]], stored.Key, stored.Value);
            }
            storedEntities.Clear();
            Print("Started mod systems: " + string.Join(", ", Mods.Select(mod => mod.GetType().FullName)));
            RunPhase(EnumServerRunPhase.GameReady);
            RunTasks();
        }

        /// <summary>Fires Shutdown, writes each block entity to its tree attributes and saves the players.</summary>
        public void Stop()
        {
            RunPhase(EnumServerRunPhase.Shutdown);
            foreach (KeyValuePair<BlockPos, BlockEntity> entity in entities)
            {
                TreeAttribute tree = new TreeAttribute();
                entity.Value.ToTreeAttributes(tree);
                storedEntities[entity.Key] = tree;
            }
            entities.Clear();
            commands.Clear();
            runPhases.Clear();
            tickListeners.Clear();
            PlayerDeath = null; PlayerDisconnect = null; PlayerCreate = null; PlayerJoin = null; PlayerChat = null;
            DidBreakBlock = null; DidPlaceBlock = null; DidUseBlock = null;
            Directory.CreateDirectory(Path.GetDirectoryName(CurrentWorldName));
            File.WriteAllText(CurrentWorldName, JsonConvert.SerializeObject(players.Select(p => new { name = p.PlayerName, role = p.Role, x = p.Entity.ServerPos.X, y = p.Entity.ServerPos.Y, z = p.Entity.ServerPos.Z })));
        }

        private void RunPhase(EnumServerRunPhase phase)
        {
            foreach ((EnumServerRunPhase runPhase, Action action) in runPhases.ToList()) if (runPhase == phase) action();
        }

        /// <summary>The assemblies built against the game's API: the four parts and the game's own content.</summary>
        private static IEnumerable<Assembly> ModAssemblies()
        {
            yield return typeof(GameHost).Assembly;
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").OrderBy(f => f, StringComparer.Ordinal))
            {
                Assembly assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
                if (assembly.GetReferencedAssemblies().Any(r => r.Name == typeof(GameHost).Assembly.GetName().Name)) yield return assembly;
            }
        }

        /// <summary>Reads assets/DOMAIN/blocktypes, itemtypes and lang/en.json, the game's domain first, into blocks and items of the registered classes.</summary>
        private void LoadAssets()
        {
            string root = Path.Combine(AppContext.BaseDirectory, "assets");
            foreach (string domainFolder in Directory.GetDirectories(root).OrderBy(d => Path.GetFileName(d) != "game").ThenBy(d => d, StringComparer.Ordinal))
            {
                string domain = Path.GetFileName(domainFolder);
                foreach ((string code, JObject type) in Types(domainFolder, "blocktypes"))
                {
                    Block block = (Block)Activator.CreateInstance(blockClasses[(string)type["class"] ?? "Block"]);
                    block.BlockId = blocks.Count;
                    block.EntityClass = (string)type["entityClass"];
                    if (type["shape"] != null) block.Shape = new CompositeShape { Base = new AssetLocation(domain, (string)type["shape"]["base"]) };
                    blocks.Add(Fill(block, domain, code, type));
                }
                foreach ((string code, JObject type) in Types(domainFolder, "itemtypes"))
                {
                    Item item = (Item)Activator.CreateInstance(itemClasses[(string)type["class"] ?? "Item"]);
                    items.Add(Fill(item, domain, code, type));
                }
                string lang = Path.Combine(domainFolder, "lang", "en.json");
                if (domain == "game") groundId = GetBlock(new AssetLocation("game:rock-granite")).Id;
                if (File.Exists(lang)) foreach (JProperty entry in JObject.Parse(File.ReadAllText(lang)).Properties()) Lang.Entries[domain + ":" + entry.Name] = (string)entry.Value;
            }
        }

        private static IEnumerable<(string, JObject)> Types(string domainFolder, string kind)
        {
            string folder = Path.Combine(domainFolder, kind);
            if (!Directory.Exists(folder)) yield break;
            foreach (string file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                JObject type = JObject.Parse(File.ReadAllText(file));
                IEnumerable<string> codes = new[] { (string)type["code"] };
                // Only the states lists of variantgroups are expanded, each group multiplying the
                // codes in file order (code chest with states east, west gives chest-east,
                // chest-west); the game also honours other variant options such as skipVariants,
                // which this stub ignores.
                foreach (JToken group in type["variantgroups"] ?? new JArray()) codes = codes.SelectMany(c => group["states"].Select(state => c + "-" + state)).ToList();
                foreach (string code in codes) yield return (code, type);
            }
        }

        private T Fill<T>(T collectible, string domain, string code, JObject type) where T : CollectibleObject
        {
            collectible.api = Api;
            collectible.Code = new AssetLocation(domain, code);
            collectible.Attributes = new JsonObject(type["attributes"]);
            collectible.Durability = (int?)type["durability"] ?? 0;
            return collectible;
        }

        /// <summary>A restored entity gets its tree attributes before Initialize, as a loaded chunk hands them over.</summary>
        private BlockEntity CreateEntity(Block block, BlockPos pos, TreeAttribute tree = null)
        {
            BlockEntity entity = (BlockEntity)Activator.CreateInstance(entityClasses[block.EntityClass]);
            entity.Pos = pos;
            entity.Block = block;
            entities[pos] = entity;
            if (tree != null) entity.FromTreeAttributes(tree, this);
            entity.Initialize(Api);
            return entity;
        }

        /// <summary>Runs the queued main-thread tasks until none is left, and the tick listeners that are due.</summary>
        public void RunTasks()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(mainThreadContext);
            try
            {
                foreach (TickListener listener in tickListeners.ToList())
                {
                    // A listener that is behind runs once per missed interval with the nominal
                    // interval as dt: 250 ms past Next on a 100 ms interval gives three calls of
                    // 0.1 each, unlike the game, which calls once with the time that really
                    // passed.
                    for (; listener.Next <= ElapsedMilliseconds; listener.Next += listener.Interval) listener.OnTick(listener.Interval / 1000f);
                }
                while (mainThreadTasks.TryDequeue(out Action task)) task();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Lets real time pass, running what falls due.</summary>
        public void Wait(double seconds)
        {
            long end = ElapsedMilliseconds + (long)(seconds * 1000);
            do
            {
                RunTasks();
                Thread.Sleep(10);
            } while (ElapsedMilliseconds < end);
            RunTasks();
        }

        public void AddClaim(BlockPos pos, string ownerUid) => claims[pos] = ownerUid;

        // IWorldAccessor
        public IBlockAccessor BlockAccessor => this;
        public ITreeAttribute Config => config;
        public IClaimAPI Claims => this;
        public long ElapsedMilliseconds => clock.ElapsedMilliseconds;
        public Random Rand => rand;
        /// <summary>
        /// The map is a fixed 4096 by 4096 here, so the default spawn is always 2048.5, 11, 2048.5;
        /// the game takes map size and spawn from the world.
        /// </summary>
        public EntityPos DefaultSpawnPosition => new EntityPos(MapSizeX / 2 + 0.5, GroundHeight + 1, MapSizeZ / 2 + 0.5);
        public IPlayer[] AllOnlinePlayers => players.Where(p => p.ClientId > 0).ToArray<IPlayer>();
        public IList<Block> Blocks => blocks;
        public IPlayer PlayerByUid(string playerUid) => players.FirstOrDefault(p => p.PlayerUID == playerUid);
        public Block GetBlock(AssetLocation code) => blocks.FirstOrDefault(b => b.Code.ToString() == code.ToString());
        public Item GetItem(AssetLocation code) => items.FirstOrDefault(i => i.Code.ToString() == code.ToString());
        /// <summary>
        /// Only prints the sound and the entity's position; the game plays the sound to players
        /// within range.
        /// </summary>
        public void PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer ignorePlayerUid = null, bool randomizePitch = true, float range = 32, float volume = 1f)
        {
            Print($"sound {location} at {atEntity.ServerPos}");
        }

        /// <summary>
        /// Ignores the access flag and matches a claim only at this exact position by its owner's
        /// uid; the game checks claimed areas and the player's permissions.
        /// </summary>
        public bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag) => !claims.TryGetValue(pos, out string owner) || owner == player.PlayerUID;

        // IBlockAccessor
        public Block GetBlock(BlockPos pos) => blocks[blockIds.TryGetValue(pos, out int id) ? id : pos.Y <= GroundHeight ? groundId : 0];
        public Block GetBlock(int x, int y, int z) => GetBlock(new BlockPos(x, y, z));
        public void SetBlock(int blockId, BlockPos pos) => SetBlock(blockId, pos, null);

        /// <summary>Removes the block entity and reinforcement that stood there, then creates and initializes the new block's one.</summary>
        public void SetBlock(int blockId, BlockPos pos, ItemStack byItemstack)
        {
            if (entities.Remove(pos, out BlockEntity old)) old.OnBlockRemoved();
            GetModSystem<ModSystemBlockReinforcement>()?.ClearReinforcement(pos);
            blockIds[pos] = blockId;
            if (blocks[blockId].EntityClass != null) CreateEntity(blocks[blockId], pos).OnBlockPlaced(byItemstack);
        }

        /// <summary>Swaps the block in place, keeping its block entity.</summary>
        public void ExchangeBlock(int blockId, BlockPos pos)
        {
            blockIds[pos] = blockId;
            if (entities.TryGetValue(pos, out BlockEntity entity)) entity.OnExchanged(blocks[blockId]);
        }

        public BlockEntity GetBlockEntity(BlockPos pos) => entities.GetValueOrDefault(pos);
        public T GetBlockEntity<T>(BlockPos pos) where T : BlockEntity => GetBlockEntity(pos) as T;

        // IModLoader
        public T GetModSystem<T>() where T : ModSystem => Mods.OfType<T>().FirstOrDefault();

        // IServerAPI
        public IServerPlayer[] Players => players.ToArray<IServerPlayer>();

        // IServerEventAPI
        public event PlayerDeathDelegate PlayerDeath;
        public event PlayerDelegate PlayerDisconnect;
        public event PlayerDelegate PlayerCreate;
        public event PlayerDelegate PlayerJoin;
        public event PlayerChatDelegate PlayerChat;
        public event BlockBrokenDelegate DidBreakBlock;
        public event BlockPlacedDelegate DidPlaceBlock;
        public event BlockUsedDelegate DidUseBlock;
        public void EnqueueMainThreadTask(Action action, string code) => mainThreadTasks.Enqueue(action);
        public void ServerRunPhase(EnumServerRunPhase runPhase, Action action) => runPhases.Add((runPhase, action));
        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0)
        {
            tickListeners.Add(new TickListener { OnTick = onGameTick, Interval = millisecondInterval, Next = ElapsedMilliseconds + millisecondInterval + initialDelayOffsetMs });
            return tickListeners.Count;
        }

        // IWorldManagerAPI
        public int MapSizeX => 4096;
        public int MapSizeZ => 4096;
        public string CurrentWorldName => Path.Combine(DataFolder, "Saves", "default.vcdbs");

        /// <summary>The height above the column's top block, once its chunk column is loaded.</summary>
        public int? GetSurfacePosY(int posX, int posZ) => loadedColumns.Contains((posX / 32, posZ / 32)) ? TopY(posX, posZ) + 1 : null;
        public void LoadChunkColumnPriority(int chunkX, int chunkZ) => loadedColumns.Add((chunkX, chunkZ));
        /// <summary>
        /// Each call builds a new chunk holding only the column's top y, and never gives null, even
        /// for a column never loaded; the game gives null for a chunk that is not loaded.
        /// </summary>
        public IServerChunk GetChunk(BlockPos pos) => new Chunk(TopY(pos.X, pos.Z));

        private int TopY(int x, int z)
        {
            int y = Math.Max(GroundHeight, blockIds.Keys.Select(p => p.Y).DefaultIfEmpty(0).Max());
            while (y >= 0 && GetBlock(x, y, z).Id == 0) y--;
            return y;
        }

        private record Chunk(int YMax) : IServerChunk, IMapChunk
        {
            public IMapChunk MapChunk => this;
        }
    }
}
