// Stand-in for the Vintage Story game: the typed actions of players and of the server, one line each. It is not the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Vintagestory.Host
{
    public partial class GameHost
    {
        /// <summary>Carries out one typed line (see the README), then runs the queued main-thread tasks.</summary>
        public void Execute(string line)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(mainThreadContext);
            try
            {
                GamePlayer speaker = null;
                if (w[0].EndsWith(":")) Say(speaker = Player(w[0].TrimEnd(':')), line.Substring(line.IndexOf(':') + 1).Trim());
                else if (w.Length > 1 && players.Any(p => p.PlayerName == w[0])) Act(speaker = Player(w[0]), w);
                else Serve(w);
                if (speaker != null) speaker.LastHeardMs = ElapsedMilliseconds;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            RunTasks();
        }

        private static BlockPos Pos(string[] w, int i) => new BlockPos(int.Parse(w[i]), int.Parse(w[i + 1]), int.Parse(w[i + 2]));

        private GamePlayer Player(string name) => players.FirstOrDefault(p => p.PlayerName == name) ?? throw new ArgumentException("no player named " + name);

        private CollectibleObject Collectible(string code) => (CollectibleObject)GetItem(new AssetLocation(code)) ?? GetBlock(new AssetLocation(code)) ?? throw new ArgumentException("no block or item " + code);

        private GamePlayer AddPlayer(string name, string role)
        {
            GamePlayer player = new GamePlayer(this, name, role);
            players.Add(player);
            return player;
        }

        private void Serve(string[] w)
        {
            switch (w[0])
            {
                case "join":
                    GamePlayer player = players.FirstOrDefault(p => p.PlayerName == w[1]);
                    bool first = player == null;
                    player ??= AddPlayer(w[1], w.Contains("admin") ? "admin" : "suplayer");
                    player.ClientId = nextClientId++;
                    player.LastHeardMs = ElapsedMilliseconds;
                    Print($"{player.PlayerName} joined");
                    if (first) PlayerCreate?.Invoke(player);
                    PlayerJoin?.Invoke(player);
                    break;
                case "leave":
                    Leave(Player(w[1]));
                    break;
                case "set":
                    SetBlock(GetBlock(new AssetLocation(w[4])).Id, Pos(w, 1));
                    break;
                case "put":
                    Container(Pos(w, 1)).Inventory[int.Parse(w[4])].Itemstack = new ItemStack(Collectible(w[5]), w.Length > 6 ? int.Parse(w[6]) : 1);
                    break;
                case "label":
                    BlockEntityLabeledChest chest = (BlockEntityLabeledChest)GetBlockEntity(Pos(w, 1));
                    typeof(BlockEntityLabeledChest).GetField("color", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(chest, int.Parse(w[4]));
                    typeof(BlockEntityLabeledChest).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(chest, string.Join(" ", w.Skip(5)));
                    break;
                case "reinforce":
                    ModSystemBlockReinforcement reinforcement = GetModSystem<ModSystemBlockReinforcement>();
                    reinforcement.StrengthenBlock(Pos(w, 1), null, int.Parse(w[4]));
                    if (w.Contains("locked")) reinforcement.TryLock(Pos(w, 1), null, "game:padlock-iron");
                    break;
                case "snow":
                    BlockPos pos = Pos(w, 1);
                    float snowLevel = float.Parse(w[4]);
                    Block block = GetBlock(pos);
                    Block snowVariant = block.GetSnowCoveredVariant(pos, snowLevel);
                    if (snowVariant == null) Print($"{block.Code} has no snow variant");
                    else block.PerformSnowLevelUpdate(this, pos, snowVariant, snowLevel);
                    break;
                case "show":
                    if (w[1] == "config") Print(config.ToString());
                    else if (w.Length > 3) ShowBlock(Pos(w, 1));
                    else ShowPlayer(Player(w[1]));
                    break;
                case "wait":
                    Wait(double.Parse(w[1]));
                    break;
                case "restart":
                    Stop();
                    Start();
                    break;
                default:
                    throw new ArgumentException("unknown action " + w[0]);
            }
        }

        private void Act(GamePlayer player, string[] w)
        {
            BlockSelection selection = w.Length > 4 && w[1] != "at" ? new BlockSelection { Position = Pos(w, 2) } : null;
            switch (w[1])
            {
                case "at":
                    player.Entity.TeleportToDouble(double.Parse(w[2]), double.Parse(w[3]), double.Parse(w[4]), null);
                    break;
                case "die":
                    player.Entity.Health = 0;
                    PlayerDeath?.Invoke(player, new DamageSource());
                    // The respawn follows at once, at the default spawn position and with full
                    // health, whereas in the game a dead player stays dead until choosing to
                    // respawn.
                    player.Entity.TeleportTo(player.GetSpawnPosition(false), null);
                    player.Entity.Revive();
                    Print($"{player.PlayerName} died and respawned at {player.Entity.ServerPos}");
                    break;
                case "hold":
                    player.ActiveHotbarSlot.Itemstack = new ItemStack(Collectible(w[2]));
                    if (w.Length > 3) player.ActiveHotbarSlot.Itemstack.Attributes.SetInt("durability", int.Parse(w[3]));
                    break;
                case "place":
                    Block block = GetBlock(new AssetLocation(w[5])) ?? throw new ArgumentException("no block " + w[5]);
                    ItemStack stack = new ItemStack(block);
                    string failureCode = "";
                    int replacedBlockId = GetBlock(selection.Position).Id;
                    player.Entity.Controls.CtrlKey = w.Contains("ctrl");
                    bool placed = block.TryPlaceBlock(this, player, stack, selection, ref failureCode);
                    player.Entity.Controls.CtrlKey = false;
                    if (placed) DidPlaceBlock?.Invoke(player, replacedBlockId, selection, stack);
                    else Print($"[to {player.PlayerName}] cannot place {w[5]} at {selection.Position}: {failureCode}");
                    break;
                case "break":
                    int oldBlockId = GetBlock(selection.Position).Id;
                    // The block is swapped for air straight away, so the block's own
                    // OnBlockBroken, drops included, is not called as it would be in the game;
                    // only DidBreakBlock is raised afterwards.
                    SetBlock(0, selection.Position);
                    DidBreakBlock?.Invoke(player, oldBlockId, selection);
                    break;
                case "use":
                    EnumHandHandling handling = EnumHandHandling.NotHandled;
                    player.Entity.Controls.Sneak = w.Contains("sneak");
                    // Only the held collectible's OnHeldInteractStart is called here, whereas the
                    // game also lets the targeted block handle the interaction through its
                    // OnBlockInteractStart.
                    player.ActiveHotbarSlot.Itemstack?.Collectible.OnHeldInteractStart(player.ActiveHotbarSlot, player.Entity, selection, null, true, ref handling);
                    player.Entity.Controls.Sneak = false;
                    DidUseBlock?.Invoke(player, selection);
                    break;
                case "open":
                    Container(selection.Position).Inventory.openedByPlayerGUIds.Add(player.PlayerUID);
                    Print($"{player.PlayerName} opened the {GetBlock(selection.Position).Code} at {selection.Position}");
                    break;
                default:
                    throw new ArgumentException("unknown action " + w[1]);
            }
        }

        public void Leave(GamePlayer player)
        {
            player.ClientId = 0;
            Print($"{player.PlayerName} left");
            PlayerDisconnect?.Invoke(player);
        }

        private BlockEntityGenericTypedContainer Container(BlockPos pos) => GetBlockEntity(pos) as BlockEntityGenericTypedContainer ?? throw new ArgumentException("no container at " + pos);

        /// <summary>Says a chat line: a /command goes to its handler if the player holds its privilege, other text through PlayerChat and then to all.</summary>
        private void Say(GamePlayer player, string text)
        {
            if (text.StartsWith("/"))
            {
                string[] parts = text.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string name = parts.FirstOrDefault() ?? "";
                if (!commands.TryGetValue(name, out var command)) Print($"[to {player.PlayerName}] Unknown command /{name}");
                else if (command.privilege != null && !player.HasPrivilege(command.privilege)) Print($"[to {player.PlayerName}] You do not have the privilege {command.privilege} for /{name}");
                else command.handler(player, 0, new CmdArgs(parts.Skip(1).ToArray()));
                return;
            }
            string data = null;
            BoolRef consumed = new BoolRef();
            PlayerChat?.Invoke(player, 0, ref text, ref data, consumed);
            if (!consumed.value) Print($"[to all] {player.PlayerName}: {text}");
        }

        private void ShowPlayer(GamePlayer player)
        {
            Print($"{player.PlayerName}: at {player.Entity.ServerPos}, health {player.Entity.Health}/{player.Entity.MaxHealth}, saturation {player.Entity.Saturation}/{player.Entity.MaxSaturation}, role {player.Role}, noclip {player.NoClip}, {(player.ClientId > 0 ? "online" : "offline")}, holds {player.ActiveHotbarSlot.Itemstack?.ToString() ?? "nothing"}");
        }

        /// <summary>Prints the block, its boxes, its reinforcement and every field of its block entity; on the client side, also what the entity hands over in OnTesselation.</summary>
        private void ShowBlock(BlockPos pos)
        {
            Block block = GetBlock(pos);
            Print($"{pos}: {block.Code}");
            Print("  collision boxes: " + Describe(block.GetCollisionBoxes(this, pos)));
            Print("  selection boxes: " + Describe(block.GetSelectionBoxes(this, pos)));
            Print("  particle box: " + Describe(block.GetParticleBreakBox(this, pos, BlockFacing.UP)));
            BlockReinforcement reinforcement = GetModSystem<ModSystemBlockReinforcement>()?.GetReinforcment(pos);
            if (reinforcement != null) Print($"  reinforcement: strength {reinforcement.Strength}, locked {reinforcement.Locked} by {reinforcement.LockedByItemCode}");
            BlockEntity entity = GetBlockEntity(pos);
            if (entity == null) return;
            for (Type type = entity.GetType(); type != typeof(BlockEntity); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Print($"  {field.Name.Trim('<').Split('>')[0]}: {Describe(field.GetValue(entity))}");
                }
            }
            if (Side != EnumAppSide.Client) return;
            MeshPool mesher = new MeshPool();
            entity.OnTesselation(mesher, (ClientApi)Api);
            Print("  tesselated: " + Describe(mesher.Meshes));
        }

        private class MeshPool : ITerrainMeshPool
        {
            public readonly List<MeshData> Meshes = new List<MeshData>();
            public void AddMeshData(MeshData data) => Meshes.Add(data);
        }

        private static string Describe(object value)
        {
            if (value == null) return "null";
            Type type = value.GetType();
            if (value is InventoryBase inventory) return string.Join(", ", Enumerable.Range(0, inventory.Count).Select(i => $"{i}: {inventory[i].Itemstack?.ToString() ?? "-"}")) + $"; opened by [{string.Join(", ", inventory.openedByPlayerGUIds)}]";
            if (value is IEnumerable list && !(value is string)) return "[" + string.Join(", ", list.Cast<object>().Select(Describe)) + "]";
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.GetMethod("ToString", Type.EmptyTypes).DeclaringType == typeof(ValueType))
            {
                return "{" + string.Join(", ", type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(f => f.Name + " " + Describe(f.GetValue(value)))) + "}";
            }
            return value.ToString();
        }
    }
}
