/*
 * Runs as a server-only Vintage Story mod. It registers chat commands for teleports (spawn, named
 * homes, server warps, random teleport and back), for moderation (warn, mute, deop and rules), for
 * stats and for a prospecting shortcut. It also hooks death, create, leave, join, chat and
 * optional block events. Settings, per-player records and warps live in three in-memory objects
 * that are read from and written to per-world JSON files through the mod config API. Those files
 * are loaded at startup and again when the game is ready, and saved at shutdown and after any home
 * or warp edit. Teleport cooldowns are kept as named activities on the player's entity, not in the
 * stored records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace VintagestoryServerUtils
{
    public class Main : ModSystem
    {
        // Variables
        public LanviNiaUtilsInfo serverUtilsConfig = new LanviNiaUtilsInfo();
        /// <summary>
        /// The Temp copies receive the raw result of each load in ConfigLoad. A null there means
        /// the file was absent, and only then are the in-memory defaults written out instead of
        /// replacing the live object.
        /// </summary>
        public LanviNiaUtilsInfo serverUtilsConfigTemp = new LanviNiaUtilsInfo();

        /// <summary>
        /// Per-player records, serialized to PlayerData.json. Entries are found by linear search on
        /// UID, and new players are appended by CheckIfPlayerExists, so an index returned by a
        /// lookup is the position in this list.
        /// </summary>
        public PlayerData playerData = new PlayerData();
        public PlayerData playerDataTemp = new PlayerData();

        /// <summary>
        /// Server-wide warps, stored as PlayerHomeInfo entries whose homeName holds the warp name,
        /// and written to ServerWarps.json.
        /// </summary>
        public WarpData serverWarps = new WarpData();
        public WarpData serverWarpsTemp = new WarpData();

        /// <summary>
        /// Set first thing in StartServerSide. Every handler and WorldName go through it, so
        /// nothing in this class works before that call.
        /// </summary>
        public ICoreServerAPI api;

        /// <summary>
        /// Block log entries accumulate here for the life of the server process. Each logged event
        /// rewrites the current day's file with the whole list, so every write contains every entry
        /// kept since startup.
        /// </summary>
        public BlockLogData blockLog = new BlockLogData();

        private WorldMapManager world;
        private IServerEventAPI serverEvent;
        private IServerConfig serverConfig;
        private IServerWorldAccessor worldAccess;
        private IPlayerInventoryManager playerInventoryManager;
        private IInventory iInventory;

        /// <summary>
        /// Counts calls to RepeatingMessage since the last broadcast. It is compared against
        /// repeatingMsgIntervalSec and reset to 0 after each broadcast.
        /// </summary>
        public int repeatMessageTimer = 0;

        // Classes
        [Serializable]
        public class LanviNiaUtilsInfo
        {
            /// <summary>
            /// Settings object serialized to MainConfig.json. The field defaults only reach disk
            /// when no file exists yet, because ConfigLoad then writes this default instance out.
            /// The enable flags are read once in StartServerSide to decide which commands and
            /// events get registered.
            /// </summary>
            public bool enableRepeatingMsg = false;
            /// <summary>
            /// Measured in calls to RepeatingMessage, which the tick listener invokes about every
            /// 1000 ms. A value of 600 therefore gives roughly one broadcast every ten minutes.
            /// </summary>
            public int repeatingMsgIntervalSec = 600;
            public string repeatingMsg = "This server eats boogers for power!";

            /// <summary>
            /// Seconds that RTP waits after requesting the target chunk column before it reads the
            /// surface height. The delay used is 1000 times this value in milliseconds.
            /// </summary>
            public int rtpSearchTimer = 5;

            /// <summary>
            /// Home limit for anyone without the controlserver privilege. SetHome lets privileged
            /// players go past it.
            /// </summary>
            public int maxHomes = 2;

            /// <summary>
            /// Cooldowns are turned into milliseconds (value times 1000) when they are set as
            /// entity activities. For example, rtpCooldownSec 300 sets a 300000 ms activity.
            /// </summary>
            public int spawnCooldownSec = 5;
            public int homeCooldownSec = 5;
            public int warpCooldownSec = 5;
            public int rtpCooldownSec = 300;
            public int backCooldownSec = 5;
            /// <summary>
            /// When false, players with controlserver get a zero-length cooldown on every teleport.
            /// When true, they wait the configured time like everyone else.
            /// </summary>
            public bool adminCooldown = false;

            public bool enableSpawn = true;
            public bool enableHomes = true;
            public bool enableWarps = true;
            public bool enableRTP = true;
            public bool enableBack = true;

            public bool enableChatMutes = true;

            public bool enableEasyProspect = true;

            /// <summary>
            /// Rule texts in display order. /rules shows them numbered from 1 and removes them by
            /// that 1-based number.
            /// </summary>
            public List<string> rulesList = new List<string>();

            /// <summary>
            /// Off by default. When true, StartServerSide subscribes the break, place and use block
            /// handlers.
            /// </summary>
            public bool enableBlockLogs = false;
        }
        [Serializable]
        public class RulesData
        {
            public List<string> rulesList = new List<string>();
        }
        /// <summary>
        /// Wrapper so the log list serializes as a JSON object with a single blockLog array.
        /// </summary>
        [Serializable]
        public class BlockLogData
        {
            public List<string> blockLog = new List<string>();
        }
        /// <summary>
        /// Wrapper around the players list so PlayerData.json holds one object rather than a bare
        /// array.
        /// </summary>
        public class PlayerData
        {
            public List<PlayerInfo> players = new List<PlayerInfo>();
        }
        /// <summary>
        /// Same wrapper pattern for the warps list in ServerWarps.json.
        /// </summary>
        public class WarpData
        {
            public List<PlayerHomeInfo> warps = new List<PlayerHomeInfo>();
        }
        [Serializable]
        public class PlayerInfo
        {
            /// <summary>
            /// Leaves homes and backPosition null and deaths at 0. CheckIfPlayerExists assigns an
            /// empty homes list right after adding a new record, and any code that touches homes
            /// relies on that.
            /// </summary>
            public PlayerInfo(string playerName, string playerUID, bool votedForDay, int warnPoints)
            {
                this.playerName = playerName;
                this.playerUID = playerUID;
                this.votedForDay = votedForDay;
                this.warnPoints = warnPoints;
            }

            public string playerName;
            public string playerUID;

            public bool votedForDay;

            public int deaths;

            /// <summary>
            /// Both dates are stored as DateTime.Now.ToString(), so the text follows the server's
            /// local time and culture rather than a fixed format. Each stays null until
            /// OnPlayerCreate or OnPlayerLeave sets it.
            /// </summary>
            public string joinDate;
            public string lastSeen;

            /// <summary>
            /// Changed only by /warn and /unwarn, one point per call, with no clamping in either
            /// direction.
            /// </summary>
            public int warnPoints;

            public bool isMuted;

            /// <summary>
            /// Named homes, matched by exact, case-sensitive name through getHomeIdByName.
            /// </summary>
            public List<PlayerHomeInfo> homes;

            /// <summary>
            /// Target for /back. It is set before spawn, home, warp and RTP teleports and on death.
            /// It is cleared to null after a successful /back, so each stored point can be used
            /// once.
            /// </summary>
            public Vector3 backPosition;
           
        }
        /// <summary>
        /// Plain coordinate holder nested in this class. Its three public doubles let a position be
        /// written into PlayerData.json as ordinary JSON numbers.
        /// </summary>
        [Serializable]
        public class Vector3
        {
            public Vector3(double X, double Y, double Z)
            {
                this.X = X;
                this.Y = Y;
                this.Z = Z;
            }
            public double X;
            public double Y;
            public double Z;
        }
        /// <summary>
        /// Shared by player homes and server warps. homeName holds the home or warp name, and the
        /// three doubles hold the position taken from SidedPos when it was set.
        /// </summary>
        [Serializable]
        public class PlayerHomeInfo
        {
            public PlayerHomeInfo(string homeName, double homeX, double homeY, double homeZ)
            {
                this.homeName = homeName;
                this.homeX = homeX;
                this.homeY = homeY;
                this.homeZ = homeZ;
            }
            // Home data.
            public string homeName;

            public double homeX;
            public double homeY;
            public double homeZ;
            
        }

        // Chat commands

        private void ServerUptime(IServerPlayer player, int groupId, CmdArgs args)
        {
            // TotalHours is cast to int so the hour count keeps growing past a day, while Minutes
            // and Seconds are the remainders. For example, 90061000 ms prints as 25h:01m:01s.
            TimeSpan t = TimeSpan.FromMilliseconds(api.World.ElapsedMilliseconds);
            string uptime = string.Format("{0:D2}h:{1:D2}m:{2:D2}s", (int)t.TotalHours, t.Minutes, t.Seconds);
            api.SendMessage(player, groupId, "<icon name=wpRuins></icon><strong>Server Uptime: </strong>" + uptime, EnumChatType.CommandSuccess, null);
        }

        /// <summary>
        /// Only the server side loads the mod, because all state and commands live on the server.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide side)
        {
            return side == EnumAppSide.Server;
        }
        public override void StartServerSide(ICoreServerAPI api)
        {
            {
                // The field must be set before ConfigLoad, which calls WorldName and the config
                // API through it.
                this.api = api;

                // Resets the rules list before loading. If MainConfig.json exists, ConfigLoad
                // replaces the whole settings object anyway.
                serverUtilsConfig.rulesList = new List<string>();

                // Loading has to come before registration because the enable flags decide which of
                // the commands below exist. Changing those flags later does not add or remove
                // commands while the server keeps running.
                ConfigLoad();
                Console.WriteLine("Registering MineNo commands!");

                this.api.RegisterCommand("me", "Allows a player to talk in the 3rd person.", "[Message].", this.Me, Privilege.chat);
                this.api.RegisterCommand("uptime", "Shows how long the server has been running.", "", this.ServerUptime, Privilege.chat);
                this.api.RegisterCommand("rtime", "Shows the current time in real life.", "", this.GetRealTime, Privilege.chat);
                this.api.RegisterCommand("quit", "Disconnects from the server with 3rd person style.", "[Message].", this.Quit, Privilege.chat);
                this.api.RegisterCommand("players", "Gets a list of players on the server.", "", this.PlayersList, Privilege.chat);
                this.api.RegisterCommand("ping", "Shows the ping of a player in seconds.", "", this.GetPing, Privilege.chat);
                if (serverUtilsConfig.enableSpawn)
                {
                    this.api.RegisterCommand("spawn", "Teleports the player to spawn.", "", this.SpawnTele, Privilege.chat);
                }
                if (serverUtilsConfig.enableHomes)
                {
                    this.api.RegisterCommand("home", "Teleports the player home.", "[HomeName] or blank for respawn position(set via temporal gear).", this.HomeTele, Privilege.chat);
                    this.api.RegisterCommand("sethome", "Sets a home location.", "[HomeName].", this.SetHome, Privilege.chat);
                    this.api.RegisterCommand("delhome", "Removes a home location.", "", this.DeleteHome, Privilege.chat);
                    this.api.RegisterCommand("homelist", "Gets a list of homes.", "", this.HomeList, Privilege.chat);
                    this.api.RegisterCommand("homehelp", "Provides help for the home system.", "", this.HomeHelp, Privilege.chat);
                }
                // Both commands need controlserver and only call ConfigSave or ConfigLoad, sending
                // no reply. Running /loadconfig replaces the in-memory homes, warps and player
                // records with the file contents, discarding unsaved changes.
                this.api.RegisterCommand("saveconfig", "Saves MineNo config(Not suggested unless you know what you are doing).", "", this.ToJsonSave, Privilege.controlserver);
                this.api.RegisterCommand("loadconfig", "Loads MineNo config(Not suggested unless you know what you are doing).", "", this.ToJsonLoad, Privilege.controlserver);
                if (serverUtilsConfig.enableWarps)
                {
                    this.api.RegisterCommand("setwarp", "Sets a server warp location.", "[WarpName].", this.SetWarp, Privilege.controlserver);
                    this.api.RegisterCommand("delwarp", "Deletes a server warp location.", "[WarpName].", this.DeleteWarp, Privilege.controlserver);
                    this.api.RegisterCommand("warplist", "Shows a list of warps.", "[WarpName].", this.WarpList, Privilege.chat);
                    this.api.RegisterCommand("warp", "Teleports to a server warp location.", "[WarpName].", this.WarpTele, Privilege.chat);
                }
                if (serverUtilsConfig.enableBack)
                {
                    this.api.RegisterCommand("back", "Teleports you back to where you were before a teleport transition.", "[WarpName].", this.Back, Privilege.chat);
                }

                this.api.RegisterCommand("noclip", "Toggles noclip mode. Note: Noclip will end if you exit flight mode.", "", this.NoClip, Privilege.controlserver);
                this.api.RegisterCommand("heal", "Heals HP to 100% and food to 50%(for some reason).", "", this.Heal, Privilege.controlserver);
                // /cooldown reads the same activity keys that the teleport handlers set.
                this.api.RegisterCommand("cooldown", "Shows how long each teleport has before it cools off.", "", Cooldowns, Privilege.chat);
                this.api.RegisterCommand("deaths", "Shows how many times you died.", "", this.ShowPlayerDeaths, Privilege.chat);
                this.api.RegisterCommand("alldeaths", "Shows how many times everyone has died.", "", this.ShowAllPlayerDeaths, Privilege.chat);
                this.api.RegisterCommand("backup", "Quicker command for /genbackup without arguments.", "", this.BackupGenBackup, Privilege.controlserver);
                this.api.RegisterCommand("save", "Quicker command for /autosavenow.", "", this.SaveAutoSaveNow, Privilege.controlserver);

                this.api.RegisterCommand("deop", "Removes admin permissions.", "", this.Deop, Privilege.controlserver);
                this.api.RegisterCommand("warn", "Puts a strike on a players profile.", "", this.WarnPlayer, Privilege.kick);
                this.api.RegisterCommand("unwarn", "Removes a strike on a players profile.", "", this.UnWarnPlayer, Privilege.kick);
                this.api.RegisterCommand("pinfo", "Shows information on a player.", "", this.ShowPlayerInfo, Privilege.kick);
                this.api.RegisterCommand("myinfo", "Shows information on yourself.", "", this.ShowMyInfo, Privilege.chat);

                this.api.RegisterCommand("rules", "Shows server rules.", "", this.Rules, Privilege.chat);

                if (serverUtilsConfig.enableChatMutes)
                {
                    this.api.RegisterCommand("mute", "Mutes a player so they cant speak in chat.", "", this.MutePlayer, Privilege.kick);
                    this.api.RegisterCommand("unmute", "Unmutes a player so they can speak in chat again", "", this.UnMutePlayer, Privilege.kick);
                }

                if (serverUtilsConfig.enableRTP)
                {
                    this.api.RegisterCommand("rtp", "Teleports the player in a random position in the world.", "[Optional Distance]", this.RTP, Privilege.chat);
                }
                if (serverUtilsConfig.enableEasyProspect)
                {
                    // Same handler under a short alias.
                    this.api.RegisterCommand("findore", "Easy way to find ores with the prospecting pick.", "[Distance Down]", this.FindOre, Privilege.chat);
                    this.api.RegisterCommand("fo", "Easy way to find ores with the prospecting pick.", "[Distance Down]", this.FindOre, Privilege.chat);
                }

                // Saves on shutdown and loads again once the game is ready, so ConfigLoad runs
                // twice per start. The second run replaces what the first produced with whatever
                // is on disk by then.
                api.Event.ServerRunPhase(EnumServerRunPhase.Shutdown, this.ConfigSave);
                api.Event.ServerRunPhase(EnumServerRunPhase.GameReady, this.ConfigLoad);

                if (serverUtilsConfig.enableRepeatingMsg)
                {
                    // Registers a tick of about 1000 ms. RepeatingMessage counts these ticks, so
                    // the interval setting works out in seconds. The listener exists only if the
                    // flag was on at startup.
                    api.Event.RegisterGameTickListener(RepeatingMessage,  1000, 0);
                }

                Console.WriteLine("MineNo commands fully registered!");
                Console.WriteLine("Enjoy the mod :D");

            }

            // Death, leave and create hooks keep player records current whatever the settings are,
            // while the chat and block hooks depend on their flags.
            api.Event.PlayerDeath += OnPlayerDeath;
            api.Event.PlayerDisconnect += OnPlayerLeave;
            api.Event.PlayerCreate += OnPlayerCreate;
            api.Event.PlayerJoin += OnPlayerJoin;
            if (serverUtilsConfig.enableChatMutes)
            {
                // For normal chat, mutes are enforced only through this hook. With enableChatMutes
                // off, stored isMuted flags have no effect on chat, although /me still checks
                // them.
                api.Event.PlayerChat += ChatLog;
            }
            if (serverUtilsConfig.enableBlockLogs)
            {
                api.Event.DidBreakBlock += OnPlayerBreakBlock;
                api.Event.DidPlaceBlock += OnPlayerPlaceBlock;
                api.Event.DidUseBlock += OnPlayerUseBlock;
            }
            
        }


        /// <summary>
        /// Broadcasts a notice when a player with one particular hard-coded name joins. Any other
        /// join does nothing here.
        /// </summary>
        public void OnPlayerJoin(IServerPlayer player)
        {
            // joke code
            if (player.PlayerName == "Eldemex")
            {
                api.BroadcastMessageToAllGroups("<icon name=wpStar2></icon><strong> Mod author Eldemex has joined the server!</strong>", EnumChatType.Notification, null);
            }

        }
        /// <summary>
        /// Runs on every chat message. CheckIfPlayerExists guarantees a record, so the UID lookup
        /// is a valid index. A muted player's message is marked consumed and the player gets a
        /// private notice instead, while anyone else's message goes through with consumed set to
        /// false.
        /// </summary>
        public void ChatLog(IServerPlayer player, int channelId, ref string message, ref string data, Vintagestory.API.Datastructures.BoolRef consumed)
        {
            CheckIfPlayerExists(player, 0);
            if (playerData.players[getPlayerIdByUID(player.PlayerUID)].isMuted)
            {
                consumed.value = true;
                api.SendMessage(player, 0, "You try to speak but no words come out.", EnumChatType.CommandSuccess);
            }
            else
            {
                consumed.value = false;
            }
        }

        /// <summary>
        /// Adds one warn point to a player found by exact name. getPlayerIDByName also creates a
        /// record if none exists, so any name present in api.Server.Players succeeds. With no
        /// argument there is no reply.
        /// </summary>
        public void WarnPlayer(IServerPlayer player, int groupId, CmdArgs args)
        {
            if (args.Length > 0)
            {
                if (getPlayerIDByName(args[0]) > -1)
                {
                    playerData.players[getPlayerIDByName(args[0])].warnPoints = playerData.players[getPlayerIDByName(args[0])].warnPoints + 1;
                    api.SendMessage(player, 0, args[0] + " has a warning point added. " + args[0] + " now has " + playerData.players[getPlayerIDByName(args[0])].warnPoints.ToString() + " Points", EnumChatType.CommandSuccess);
                }
                else if (getPlayerIDByName(args[0]) == -1)
                {
                    api.SendMessage(player, 0, args[0] + " doesn't exist.", EnumChatType.CommandSuccess);
                }
            }
            

        }

        /// <summary>
        /// Mirror of WarnPlayer that subtracts one point, so repeated use can take the total below
        /// zero.
        /// </summary>
        public void UnWarnPlayer(IServerPlayer player, int groupId, CmdArgs args)
        {
            if (args.Length > 0)
            {
                if (getPlayerIDByName(args[0]) > -1)
                {
                    playerData.players[getPlayerIDByName(args[0])].warnPoints = playerData.players[getPlayerIDByName(args[0])].warnPoints - 1;
                    api.SendMessage(player, 0, args[0] + " has a warning point removed. " + args[0] + " now has " + playerData.players[getPlayerIDByName(args[0])].warnPoints.ToString() + " Points", EnumChatType.CommandSuccess);
                }
                else if (getPlayerIDByName(args[0]) == -1)
                {
                    api.SendMessage(player, 0, args[0] + " doesn't exist.", EnumChatType.CommandSuccess);
                }
            }

        }

        /// <summary>
        /// Prints the caller's own record after CheckIfPlayerExists, so the index is valid and a
        /// new record has an empty homes list. joinDate and lastSeen print empty until the create
        /// and leave hooks have filled them.
        /// </summary>
        public void ShowMyInfo(IServerPlayer player, int groupId, CmdArgs args)
        {
            CheckIfPlayerExists(player, groupId);
            api.SendMessage(player, 0, "Name: " + playerData.players[getPlayerIdByUID(player.PlayerUID)].playerName, EnumChatType.CommandSuccess);
            api.SendMessage(player, 0, "UID: " + playerData.players[getPlayerIdByUID(player.PlayerUID)].playerUID, EnumChatType.CommandSuccess);
            api.SendMessage(player, 0, "Warnings: " + playerData.players[getPlayerIdByUID(player.PlayerUID)].warnPoints.ToString("#,##0"), EnumChatType.CommandSuccess);
            api.SendMessage(player, 0, "Muted: " + playerData.players[getPlayerIdByUID(player.PlayerUID)].isMuted.ToString(), EnumChatType.CommandSuccess);
            api.SendMessage(player, 0, "Deaths: " + playerData.players[getPlayerIdByUID(player.PlayerUID)].deaths.ToString("#,##0"), EnumChatType.CommandSuccess);
            api.SendMessage(player, 0, "Join Date: " + playerData.players[getPlayerIdByUID(player.PlayerUID)].joinDate, EnumChatType.CommandSuccess);
            api.SendMessage(player, 0, "Last Seen: " + playerData.players[getPlayerIdByUID(player.PlayerUID)].lastSeen, EnumChatType.CommandSuccess);

            api.SendMessage(player, 0, "", EnumChatType.CommandSuccess);
            api.SendMessage(player, 0, "Homes: ", EnumChatType.CommandSuccess);
            for (int i = 0; i < playerData.players[getPlayerIdByUID(player.PlayerUID)].homes.Count; i++)
            {
                api.SendMessage(player, 0, playerData.players[getPlayerIdByUID(player.PlayerUID)].homes[i].homeName, EnumChatType.CommandSuccess);
            }
        }

        /// <summary>
        /// Same output as ShowMyInfo for another player found by exact name among
        /// api.Server.Players. A name not in that array gets the doesn't-exist reply, even if a
        /// stored record carries that name.
        /// </summary>
        public void ShowPlayerInfo(IServerPlayer player, int groupId, CmdArgs args)
        {
            if (args.Length > 0)
            {
                if (getPlayerIDByName(args[0]) > -1)
                {
                    api.SendMessage(player, 0, "Name: " + playerData.players[getPlayerIDByName(args[0])].playerName, EnumChatType.CommandSuccess);
                    api.SendMessage(player, 0, "UID: " + playerData.players[getPlayerIDByName(args[0])].playerUID, EnumChatType.CommandSuccess);
                    api.SendMessage(player, 0, "Warnings: " + playerData.players[getPlayerIDByName(args[0])].warnPoints.ToString("#,##0"), EnumChatType.CommandSuccess);
                    api.SendMessage(player, 0, "Muted: " + playerData.players[getPlayerIDByName(args[0])].isMuted.ToString(), EnumChatType.CommandSuccess);
                    api.SendMessage(player, 0, "Deaths: " + playerData.players[getPlayerIDByName(args[0])].deaths.ToString("#,##0"), EnumChatType.CommandSuccess);
                    api.SendMessage(player, 0, "Join Date: " + playerData.players[getPlayerIDByName(args[0])].joinDate, EnumChatType.CommandSuccess);
                    api.SendMessage(player, 0, "Last Seen: " + playerData.players[getPlayerIDByName(args[0])].lastSeen, EnumChatType.CommandSuccess);

                    api.SendMessage(player, 0, "", EnumChatType.CommandSuccess);
                    api.SendMessage(player, 0, "Homes: ", EnumChatType.CommandSuccess);
                    for (int i = 0; i < playerData.players[getPlayerIDByName(args[0])].homes.Count; i++)
                    {
                        api.SendMessage(player, 0, playerData.players[getPlayerIDByName(args[0])].homes[i].homeName, EnumChatType.CommandSuccess);
                    }
                }
                else if (getPlayerIDByName(args[0]) == -1)
                {
                    api.SendMessage(player, 0, args[0] + " doesn't exist.", EnumChatType.CommandSuccess);
                }
            }
        }

        /// <summary>
        /// With a name, finds that player in api.Server.Players and sets their role to suplayer.
        /// Without a name, it demotes the caller. The existence check searches the same array, so
        /// Array.Find finds the player.
        /// </summary>
        public void Deop(IServerPlayer player, int groupId, CmdArgs args)
        {
            if (args.Length > 0)
            {
                if (getPlayerIDByName(args[0]) > -1)
                {
                    Array.Find(api.Server.Players, p => p.PlayerName == args[0]).SetRole("suplayer");
                    api.SendMessage(player, 0, args[0] + " has been stripped of their admin status and is now a regular player.", EnumChatType.CommandSuccess);
                }
                else if (getPlayerIDByName(args[0]) == -1)
                {
                    api.SendMessage(player, 0, args[0] + " doesn't exist.", EnumChatType.CommandSuccess);
                }
            }
            else
            {
                api.SendMessage(player, 0, "You have been demoted to a regular player by yourself.", EnumChatType.CommandSuccess);
                player.SetRole("suplayer");
            }
        }

        /// <summary>
        /// Sets the stored isMuted flag, which ChatLog and Me enforce. It reaches PlayerData.json
        /// on the next ConfigSave.
        /// </summary>
        public void MutePlayer(IServerPlayer player, int groupId, CmdArgs args)
        {
            if (args.Length > 0)
            {
                if (getPlayerIDByName(args[0]) > -1)
                {
                    playerData.players[getPlayerIDByName(args[0])].isMuted = true;
                    api.SendMessage(player, 0, args[0] + " is now muted", EnumChatType.CommandSuccess);
                }
                else if (getPlayerIDByName(args[0]) == -1)
                {
                    api.SendMessage(player, 0, args[0] + " doesn't exist.", EnumChatType.CommandSuccess);
                }
            }
        }

        /// <summary>
        /// Clears the same flag. Like muting, it is only persisted when ConfigSave next runs.
        /// </summary>
        public void UnMutePlayer(IServerPlayer player, int groupId, CmdArgs args)
        {
            if (args.Length > 0)
            {
                if (getPlayerIDByName(args[0]) > -1)
                {
                    playerData.players[getPlayerIDByName(args[0])].isMuted = false;
                    api.SendMessage(player, 0, args[0] + " has been unmuted", EnumChatType.CommandSuccess);
                }
                else if (getPlayerIDByName(args[0]) == -1)
                {
                    api.SendMessage(player, 0, args[0] + " doesn't exist.", EnumChatType.CommandSuccess);
                }
            }

        }

        /// <summary>
        /// Admins (controlserver) who pass arguments edit the list. Everyone else, and admins with
        /// no arguments, see the list.
        /// </summary>
        public void Rules(IServerPlayer player, int groupId, CmdArgs args)
        {
            String tempString = "";
            if (args.Length > 0 && player.HasPrivilege("controlserver"))
            {
                if (args[0] == "add")
                {
                    // Joins every word after add, each followed by a space, so "/rules add no
                    // griefing" stores "no griefing " with a trailing space. An empty result means
                    // only add was typed.
                    for (int i = 0; i < args.Length - 1; i++)
                    {
                        tempString = tempString + args[i + 1] + " ";
                    }
                    if (tempString == "")
                    {
                        api.SendMessage(player, 0, "Please type a rule.", EnumChatType.CommandSuccess);
                    }
                    else
                    {
                        serverUtilsConfig.rulesList.Add(tempString);
                        api.SendMessage(player, 0, "Added rule: " + tempString, EnumChatType.CommandSuccess);
                    }
                }
                // remove takes a 1-based number that must be all digits and within 1 to Count.
                // With three rules, "remove 2" deletes rulesList[1]. The reply is sent before
                // RemoveAt so it can still quote the rule, and any admin subcommand other than add
                // or remove gets no reply.
                if (args[0] == "remove")
                {
                    if (args.Length == 2 && args[1].All(char.IsDigit) && Convert.ToInt32(args[1]) <= serverUtilsConfig.rulesList.Count && Convert.ToInt32(args[1]) > 0)
                    {
                        api.SendMessage(player, 0, "Removed rule: " + serverUtilsConfig.rulesList[Convert.ToInt32(args[1]) - 1], EnumChatType.CommandSuccess);
                        serverUtilsConfig.rulesList.RemoveAt(Convert.ToInt32(args[1]) - 1);
                    }
                    else
                    {
                        api.SendMessage(player, 0, "Please type the rule number you wish to remove.", EnumChatType.CommandSuccess);
                    }
                }
            }
            else
            {
                // The null check covers a settings file whose rules list was loaded as null.
                if (serverUtilsConfig.rulesList != null && serverUtilsConfig.rulesList.Count >= 1)
                {
                    api.SendMessage(player, 0, "<icon name=belt></icon><strong>Server Rules:</strong>", EnumChatType.CommandSuccess);
                    for (int i = 0; i < serverUtilsConfig.rulesList.Count; i++)
                    {
                        api.SendMessage(player, 0, "<strong>" + (i + 1).ToString() + ": </strong>" + serverUtilsConfig.rulesList[i], EnumChatType.CommandSuccess);
                    }
                }
                else
                {
                    api.SendMessage(player, 0, "No rules to display.", EnumChatType.CommandSuccess);
                }
            }
        }

        /// <summary>
        /// Runs the built-in /autosavenow as console input, then replies to the caller.
        /// </summary>
        public void SaveAutoSaveNow(IServerPlayer player, int groupId, CmdArgs args)
        {
            api.InjectConsole("/autosavenow");
            api.SendMessage(player, 0, "Save complete!", EnumChatType.CommandSuccess);
        }

        /// <summary>
        /// Runs the built-in /genbackup with no arguments as console input, then replies to the
        /// caller.
        /// </summary>
        public void BackupGenBackup(IServerPlayer player, int groupId, CmdArgs args)
        {
            api.InjectConsole("/genbackup");
            api.SendMessage(player, 0, "Backup complete!", EnumChatType.CommandSuccess);
        }

        public void AdminInv(IServerPlayer player, int groupId, CmdArgs args)
        {
        }

        /// <summary>
        /// Subscribed together with the block-log hooks, but it only makes sure a record exists.
        /// Block use is not written to the log.
        /// </summary>
        public void OnPlayerUseBlock(IServerPlayer player, BlockSelection blockSel)
        {
            CheckIfPlayerExists(player, 0);
        }

        /// <summary>
        /// Replies with the server's local clock in the current culture's default format, not the
        /// caller's local time.
        /// </summary>
        public void GetRealTime(IServerPlayer player, int groupId, CmdArgs args)
        {
            api.SendMessage(player, 0, DateTime.Now.ToString(), EnumChatType.CommandSuccess);
        }

        /// <summary>
        /// Appends one line per placed block, such as "[PLACED] &lt;time&gt;  X:10 Y:64 Z:-5 Name
        /// [123]&lt;localized name&gt;". It then rewrites the day's log file under the world's
        /// folder in the mod's config area, named with a yyyy-MM-dd stamp, so each day gets its own
        /// file.
        /// </summary>
        public void OnPlayerPlaceBlock(IServerPlayer player, int oldblockId, BlockSelection blockSel, ItemStack withItemStack)
        {
            CheckIfPlayerExists(player, 0);

            string blockCode = Lang.Get("game:block-" + withItemStack.Block.Code.Path);
            // Block ids of 0 or below are not logged.
            if (withItemStack.Block.Id <= 0) return;
            blockLog.blockLog.Add("[PLACED] " + DateTime.Now.ToString() +  "  X:" + blockSel.Position.X.ToString() + " Y:" + blockSel.Position.Y.ToString() + " Z:" + blockSel.Position.Z.ToString() +
                " " + player.PlayerName + " [" + withItemStack.Block.Id + "]" + blockCode);
            api.StoreModConfig(blockLog, "MineNo\\" + WorldName() + "\\logs\\" + DateTime.Now.ToString("yyyy'-'MM'-'dd") + "_Blocklog.json");
        }


        /// <summary>
        /// Same format and file as OnPlayerPlaceBlock, tagged [BROKE]. It uses the id of the block
        /// that was there before it was broken, looked up in the world's block table for the
        /// localized name.
        /// </summary>
        public void OnPlayerBreakBlock(IServerPlayer player, int oldblockId, BlockSelection blockSel)
        {
            CheckIfPlayerExists(player, 0);

            string blockCode = Lang.Get("game:block-" + api.World.Blocks[oldblockId].Code.Path);
            if (oldblockId <= 0) return;

            blockLog.blockLog.Add("[BROKE] " + DateTime.Now.ToString() + "  X:" + blockSel.Position.X.ToString() + " Y:" + blockSel.Position.Y.ToString() + " Z:" + blockSel.Position.Z.ToString() +
                " " + player.PlayerName + " [" + oldblockId + "]" + blockCode);
            api.StoreModConfig(blockLog, "MineNo\\" + WorldName() + "\\logs\\" + DateTime.Now.ToString("yyyy'-'MM'-'dd") + "_Blocklog.json");
        }

        /// <summary>
        /// Stamps joinDate when the PlayerCreate event fires, after making sure the record exists.
        /// </summary>
        public void OnPlayerCreate(IServerPlayer player) // creates a player file if they don't have one.
        {
            CheckIfPlayerExists(player, 0);
            playerData.players[getPlayerIdByUID(player.PlayerUID)].joinDate = DateTime.Now.ToString();
        }

        /// <summary>
        /// Stamps lastSeen on disconnect. The value reaches disk only when ConfigSave next runs.
        /// </summary>
        public void OnPlayerLeave(IServerPlayer player) // creates a player file if they don't have one.
        {
            CheckIfPlayerExists(player, 0);
            playerData.players[getPlayerIdByUID(player.PlayerUID)].lastSeen = DateTime.Now.ToString();
        }

        /// <summary>
        /// Saves the death spot as the /back target, adds one to the death count and tells the
        /// player the new total. A third death prints "Name has died 3 times."
        /// </summary>
        public void OnPlayerDeath(IServerPlayer player, DamageSource damageSource) // creates a player file if they don't have one.
        {
            CheckIfPlayerExists(player, 0);

            playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition = new Vector3(player.WorldData.EntityPlayer.SidedPos.X, player.WorldData.EntityPlayer.SidedPos.Y, player.WorldData.EntityPlayer.SidedPos.Z);

            playerData.players[getPlayerIdByUID(player.PlayerUID)].deaths += 1;
            api.SendMessage(player, 0, player.PlayerName + " has died " + playerData.players[getPlayerIdByUID(player.PlayerUID)].deaths.ToString() + " times.", EnumChatType.Notification);
        }
        /// <summary>
        /// Reads the counter that OnPlayerDeath keeps.
        /// </summary>
        public void ShowPlayerDeaths(IServerPlayer player, int groupId, CmdArgs args) // shows player deaths.
        {
            CheckIfPlayerExists(player, groupId);
            api.SendMessage(player, groupId, "<icon name=wpRocks></icon><strong>Your Deaths:</strong> " + playerData.players[getPlayerIdByUID(player.PlayerUID)].deaths.ToString("#,##0"), EnumChatType.CommandSuccess);
        }

        /// <summary>
        /// Lists every stored record, online or not, and sums their deaths. Records with 2, 0 and 5
        /// deaths print a total of 7. CheckIfPlayerExists runs before the loop, so a caller with no
        /// record yet appears with 0.
        /// </summary>
        public void ShowAllPlayerDeaths(IServerPlayer player, int groupId, CmdArgs args) // shows all player deaths.
        {
            api.SendMessage(player, groupId, "<icon name=wpRocks></icon><strong>All Server Deaths:</strong>", EnumChatType.CommandSuccess);
            CheckIfPlayerExists(player, groupId);
            int deathsTotal = 0;
            for (int i = 0; i < playerData.players.Count; i++)
            {
                api.SendMessage(player, groupId, playerData.players[i].playerName + ": " + playerData.players[i].deaths.ToString("#,##0"), EnumChatType.CommandSuccess);
                deathsTotal = deathsTotal + playerData.players[i].deaths;
            }
            api.SendMessage(player, groupId, "<icon name=wpRocks></icon><strong>Total Server Deaths:</strong> " + deathsTotal.ToString("#,##0"), EnumChatType.CommandSuccess);
        }

        // Admin Tools
        private void Heal(IServerPlayer player, int groupId, CmdArgs args) // restores a players food and health.
        {
            // Feeds 10000 saturation with no nutrition category and then calls Revive on the
            // caller's own entity. No target argument is read.
            player.Entity.ReceiveSaturation(10000f, EnumFoodCategory.NoNutrition, 10.0f, 1f);
            player.Entity.Revive();
            return;
        }
        private void Test2(IServerPlayer player, int groupId, CmdArgs args)
        {
        }


        /// <summary>
        /// Shows one line per enabled teleport type, reading the remaining time of the activity
        /// keys that the matching handlers set. Disabled types are left out, and if all are
        /// disabled a single notice replaces the header.
        /// </summary>
        private void Cooldowns(IServerPlayer player, int groupId, CmdArgs args)
        {
            if (!serverUtilsConfig.enableSpawn && !serverUtilsConfig.enableHomes && !serverUtilsConfig.enableWarps && !serverUtilsConfig.enableRTP && !serverUtilsConfig.enableBack)
            {
                api.SendMessage(player, groupId, "No teleports are enabled for this server!", EnumChatType.CommandSuccess);
            }
            else
            {
                api.SendMessage(player, groupId, ("<icon name=lake></icon><strong>Cooldowns:</strong>"), EnumChatType.CommandSuccess);
            }
            
            if (serverUtilsConfig.enableSpawn)
            {
                if (player.Entity.RemainingActivityTime("SpawnCooldown") > 0)
                {
                    // RemainingActivityTime is in milliseconds and is divided by 1000 for display,
                    // so 300000 shows as 300sec.
                    api.SendMessage(player, groupId, "Spawn Cooldown: " + (player.Entity.RemainingActivityTime("SpawnCooldown") / 1000).ToString("#,##0") + "sec", EnumChatType.CommandSuccess);
                }
                else
                {
                    api.SendMessage(player, groupId, "Spawn Teleport Ready", EnumChatType.CommandSuccess);
                }
            }
            if (serverUtilsConfig.enableHomes)
            {
                if (player.Entity.RemainingActivityTime("HomeCooldown") > 0)
                {
                    api.SendMessage(player, groupId, "Home Cooldown: " + (player.Entity.RemainingActivityTime("HomeCooldown") / 1000).ToString("#,##0") + "sec", EnumChatType.CommandSuccess);
                }
                else
                {
                    api.SendMessage(player, groupId, "Home Teleport Ready", EnumChatType.CommandSuccess);
                }
            }
            if (serverUtilsConfig.enableWarps)
            {
                if (player.Entity.RemainingActivityTime("WarpCooldown") > 0)
                {
                    api.SendMessage(player, groupId, "Warp Cooldown: " + (player.Entity.RemainingActivityTime("WarpCooldown") / 1000).ToString("#,##0") + "sec", EnumChatType.CommandSuccess);
                }
                else
                {
                    api.SendMessage(player, groupId, "Warp Teleport Ready", EnumChatType.CommandSuccess);
                }
            }
            if (serverUtilsConfig.enableRTP)
            {
                if (player.Entity.RemainingActivityTime("RTPCooldown") > 0)
                {
                    api.SendMessage(player, groupId, "RTP Cooldown: " + (player.Entity.RemainingActivityTime("RTPCooldown") / 1000).ToString("#,##0") + "sec", EnumChatType.CommandSuccess);
                }
                else
                {
                    api.SendMessage(player, groupId, "RTP Ready", EnumChatType.CommandSuccess);
                }
            }
            if (serverUtilsConfig.enableBack)
            {
                if (player.Entity.RemainingActivityTime("BackCooldown") > 0)
                {
                    api.SendMessage(player, groupId, "Back Cooldown: " + (player.Entity.RemainingActivityTime("BackCooldown") / 1000).ToString("#,##0") + "sec", EnumChatType.CommandSuccess);
                }
                else
                {
                    api.SendMessage(player, groupId, "Back Teleport Ready", EnumChatType.CommandSuccess);
                }
            }


        }

        /// <summary>
        /// Derives the per-world folder name from CurrentWorldName. It keeps the text after the
        /// last directory separator and drops its last six characters, so a final segment
        /// "abcdefghij" becomes "abcd". This name keeps each world's config, player, warp and log
        /// files apart.
        /// </summary>
        public string WorldName()
        {
            String tempWorldName = api.WorldManager.CurrentWorldName;
            String[] temp = tempWorldName.Split(Path.DirectorySeparatorChar);
            tempWorldName = temp[temp.Length - 1];
            tempWorldName = tempWorldName.Substring(0, tempWorldName.Length - 6);
            return tempWorldName;
        }

        // Configs

        public void ConfigSave()
        {
            // Writes all three persistent objects under the world's folder. Home, warp, mute, warn
            // and death changes exist only in memory until this runs.
            api.StoreModConfig(serverUtilsConfig, "MineNo\\" + WorldName() + "\\MainConfig.json");
            api.StoreModConfig(playerData, "MineNo\\" + WorldName() + "\\PlayerData.json");
            api.StoreModConfig(serverWarps, "MineNo\\" + WorldName() + "\\ServerWarps.json");
        }

        public void ConfigLoad()
        {
            // Each file is read once to test whether it exists and, if present, read again into
            // the live field. A missing file is created from the current in-memory object, which
            // on first start holds the field defaults.
            serverUtilsConfigTemp = api.LoadModConfig<LanviNiaUtilsInfo>("MineNo\\" + WorldName() + "\\MainConfig.json");
            if (serverUtilsConfigTemp == null)
            {
                Console.WriteLine("MineNo config doesnt exist so making one.");
                api.StoreModConfig(serverUtilsConfig, "MineNo\\" + WorldName() + "\\MainConfig.json");
            }
            else
            {
                serverUtilsConfig = api.LoadModConfig<LanviNiaUtilsInfo>("MineNo\\" + WorldName() + "\\MainConfig.json");
                Console.WriteLine("MineNo config exists so loading it.");
            }

            playerDataTemp = api.LoadModConfig<PlayerData>("MineNo\\" + WorldName() + "\\PlayerData.json");
            if (playerDataTemp == null)
            {
                Console.WriteLine("Player data doesnt exist so making one.");
                api.StoreModConfig(playerData, "MineNo\\" + WorldName() + "\\PlayerData.json");
            }
            else
            {
                playerData = api.LoadModConfig<PlayerData>("MineNo\\" + WorldName() + "\\PlayerData.json");
                Console.WriteLine("MineNo config exists so loading it.");
            }


            // A missing warps file triggers ConfigSave, which writes all three files, including
            // the settings and player data just loaded.
            serverWarpsTemp = api.LoadModConfig<WarpData>("MineNo\\" + WorldName() + "\\ServerWarps.json");
            if (serverWarpsTemp == null)
            {
                Console.WriteLine("Player data doesnt exist so making one.");
                ConfigSave();
            }
            else
            {
                serverWarps = api.LoadModConfig<WarpData>("MineNo\\" + WorldName() + "\\ServerWarps.json");
                Console.WriteLine("MineNo config exists so loading it.");
            }
        }

        /// <summary>
        /// Each call adds one to the counter, and a broadcast resets it to 0, so with an interval
        /// of 600 the message goes out on the 600th, 1200th and later calls. The flag is checked
        /// again here, so turning it off through /loadconfig stops broadcasts even though the
        /// listener stays registered.
        /// </summary>
        public void RepeatingMessage(float ticks)
        {
            if (serverUtilsConfig.enableRepeatingMsg)
            { 
                repeatMessageTimer = repeatMessageTimer + 1;
                if (repeatMessageTimer >= serverUtilsConfig.repeatingMsgIntervalSec)
                {
                    api.BroadcastMessageToAllGroups(serverUtilsConfig.repeatingMsg, EnumChatType.Notification, null);
                    repeatMessageTimer = 0;
                }
            }          
        }

        /// <summary>
        /// Console-privileged wrapper around ConfigSave, sending no reply.
        /// </summary>
        public void ToJsonSave(IServerPlayer player, int groupId, CmdArgs args)
        {
            ConfigSave();
        }

        /// <summary>
        /// Console-privileged wrapper around ConfigLoad, sending no reply.
        /// </summary>
        public void ToJsonLoad(IServerPlayer player, int groupId, CmdArgs args)
        {
            ConfigLoad();
        }

        // Warps

        private void WarpList(IServerPlayer player, int groupId, CmdArgs args)
        {
            // Lists warp names only when no argument was given and at least one warp exists. Extra
            // words get a hint instead.
            if (args.Length == 0 && serverWarps.warps.Count > 0)
            {
                api.SendMessage(player, groupId, "<icon name=wpSpiral></icon><strong>Server Warps:</strong>", EnumChatType.CommandSuccess);
                for (int i = 0; i < serverWarps.warps.Count; i++)
                {
                    api.SendMessage(player, groupId, "- " + serverWarps.warps[i].homeName, EnumChatType.CommandSuccess);
                }
            }
            else if (args.Length > 0)
            {
                api.SendMessage(player, groupId, "No need to type extra stuff after this command...", EnumChatType.CommandSuccess);
            }
            else
            {
                api.SendMessage(player, groupId, "The server has no warps!", EnumChatType.CommandSuccess);
            }
        }

        /// <summary>
        /// Checks in order for a missing name, then an unknown name, then removes the first warp
        /// with that exact name and saves. The reply is sent before the removal.
        /// </summary>
        private void DeleteWarp(IServerPlayer player, int groupId, CmdArgs args)
        {
            if (args.Length == 0)
            {
                api.SendMessage(player, groupId, "<strong>ERROR:</strong> Failed to provide warp name!", EnumChatType.CommandSuccess);
            }
            else if (args.Length >= 0 && getWarpIdByName(args[0]) == -1) // Checks if warp exists.
            {
                api.SendMessage(player, groupId, "<strong>ERROR:</strong> No such warp exists. Type /warplist to get a list of warps.", EnumChatType.CommandSuccess);
            }
            else if (args.Length > 0 && serverWarps.warps.Count > 0)
            {
                if (getWarpIdByName(args[0]) >= 0)
                {

                    api.SendMessage(player, groupId, args[0] + " has been deleted forever!", EnumChatType.CommandSuccess);
                    serverWarps.warps.RemoveAt(getWarpIdByName(args[0]));
                    ConfigSave();
                }
            }
        }

        /// <summary>
        /// Teleports to a named warp once the warp cooldown has run out. If no warps are stored and
        /// a name is given, no branch replies. The /back position is captured before the teleport
        /// and the cooldown is set after it.
        /// </summary>
        private void WarpTele(IServerPlayer player, int groupId, CmdArgs args)
        {
            CheckIfPlayerExists(player, groupId);
            if (player.Entity.RemainingActivityTime("WarpCooldown") <= 0)
            {
                if (args.Length == 0)
                {
                    api.SendMessage(player, groupId, "<strong>ERROR:</strong> Please type a warp name!", EnumChatType.CommandSuccess);
                }
                else if (serverWarps.warps.Count > 0)
                {
                    if (args.Length >= 0 && getWarpIdByName(args[0]) == -1) // Checks if warp exists.
                    {
                        api.SendMessage(player, groupId, "<strong>ERROR:</strong> No such warp exists. Type /warplist to get a list of warps", EnumChatType.CommandSuccess);
                    }
                    else if (getWarpIdByName(args[0]) >= 0)
                    {
                        playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition = new Vector3(player.WorldData.EntityPlayer.SidedPos.X, player.WorldData.EntityPlayer.SidedPos.Y, player.WorldData.EntityPlayer.SidedPos.Z);

                        api.SendMessage(player, groupId, "Warping to " + args[0], EnumChatType.CommandSuccess);
                        player.Entity.TeleportToDouble(serverWarps.warps[getWarpIdByName(args[0])].homeX, serverWarps.warps[getWarpIdByName(args[0])].homeY, serverWarps.warps[getWarpIdByName(args[0])].homeZ, null);

                        // Adds Cooldown based on if you have control server privileges or not.
                        if (player.HasPrivilege("controlserver") && !serverUtilsConfig.adminCooldown)
                        {
                            // Admins get a 0 ms activity unless adminCooldown is on. Everyone else
                            // gets warpCooldownSec times 1000, so 5 seconds becomes 5000 ms.
                            player.Entity.SetActivityRunning("WarpCooldown", 0);
                        }
                        else
                        {
                            player.Entity.SetActivityRunning("WarpCooldown", 1000 * serverUtilsConfig.warpCooldownSec);
                        }
                    }
                }
            }
            else
            {
                api.SendMessage(player, groupId, "<icon name=lake></icon>Warp Cooldown: " + (player.Entity.RemainingActivityTime("WarpCooldown") / 1000).ToString("#,##0") + "sec", EnumChatType.CommandSuccess);
            }
        }

        /// <summary>
        /// Creates a warp at the caller's current position from a single-word name. Two or more
        /// words are refused because arguments are split on spaces, an existing name is refused,
        /// and a new warp is saved at once.
        /// </summary>
        private void SetWarp(IServerPlayer player, int groupId, CmdArgs args)
        {
            if (args.Length == 0)
            {
                api.SendMessage(player, groupId, "<strong>ERROR:</strong> Please set a name!", EnumChatType.CommandSuccess);
            }
            else if (args.Length >= 2)
            {
                api.SendMessage(player, groupId, "<strong>ERROR:</strong> Please set a name without spaces.", EnumChatType.CommandSuccess);
            }
            else if (args.Length >= 0 && getWarpIdByName(args[0]) == -1) // Checks if warp already exists.
            {
                serverWarps.warps.Add(new PlayerHomeInfo(args[0], player.WorldData.EntityPlayer.SidedPos.X, player.WorldData.EntityPlayer.SidedPos.Y, player.WorldData.EntityPlayer.SidedPos.Z));
                api.SendMessage(player, groupId, "Made a new warp named " + args[0] + ".", EnumChatType.CommandSuccess);
                ConfigSave();

            }
            else
            {
                api.SendMessage(player, groupId, "<strong>ERROR:</strong> Warp already exists.", EnumChatType.CommandSuccess);
            }
        }

        /// <summary>
        /// Adds a named home at the caller's position. It refuses a missing or multi-word name and
        /// allows up to maxHomes homes, with no limit for controlserver. Duplicate names are
        /// refused, and a new home is saved at once. With maxHomes 2 and two homes stored, a
        /// non-admin gets the max-homes message.
        /// </summary>
        private void SetHome(IServerPlayer player, int groupId, CmdArgs args)
        {
            CheckIfPlayerExists(player, groupId);
            if (args.Length == 0)
            {
                api.SendMessage(player, groupId, "<strong>ERROR:</strong> Please set a name! If you wish to change the default /home please use a Temporal Gear.", EnumChatType.CommandSuccess);
            }
            else if (args.Length >= 2)
            {
                api.SendMessage(player, groupId, "<strong>ERROR:</strong> Please set a name without spaces.", EnumChatType.CommandSuccess);
            }
            else if (playerData.players[getPlayerIdByUID(player.PlayerUID)].homes.Count < serverUtilsConfig.maxHomes || player.HasPrivilege("controlserver")) // Checks if amount of homes allowed.
            {
                if (args.Length >= 0 && getHomeIdByName(getPlayerIdByUID(player.PlayerUID), args[0]) == -1) // Checks if home already exists.
                {
                    playerData.players[getPlayerIdByUID(player.PlayerUID)].homes.Add(new PlayerHomeInfo(args[0], player.WorldData.EntityPlayer.SidedPos.X, player.WorldData.EntityPlayer.SidedPos.Y, player.WorldData.EntityPlayer.SidedPos.Z));
                    api.SendMessage(player, groupId, "Made a new home named " + args[0] + ".", EnumChatType.CommandSuccess);
                    ConfigSave();

                }
                else
                {
                    api.SendMessage(player, groupId, "<strong>ERROR:</strong> Home already exists.", EnumChatType.CommandSuccess);
                }
            }
            else
            {
                api.SendMessage(player, groupId, "Max homes have been reached. Please delete one to make a new one with /delhome [HomeName].", EnumChatType.CommandSuccess);
            }
        }

       

        /// <summary>
        /// Checks for an empty home list, then a missing name, then an unknown name, before
        /// removing the matching home and saving.
        /// </summary>
        private void DeleteHome(IServerPlayer player, int groupId, CmdArgs args)
        {
            CheckIfPlayerExists(player, groupId);
            if (playerData.players[getPlayerIdByUID(player.PlayerUID)].homes.Count == 0)
            {
                api.SendMessage(player, groupId, "You are currently homeless! You can't delete what you don't have.", EnumChatType.CommandSuccess);
            }
            else if (args.Length == 0)
            {
                api.SendMessage(player, groupId, "<strong>ERROR:</strong> Failed to provide home name!", EnumChatType.CommandSuccess);
            }
            else if (args.Length >= 0 && getHomeIdByName(getPlayerIdByUID(player.PlayerUID), args[0]) == -1) // Checks if home exists.
            {
                api.SendMessage(player, groupId, "<strong>ERROR:</strong> No such home exists. Type /homelist to get a list of your current homes.", EnumChatType.CommandSuccess);
            }
            else if (args.Length > 0 && playerData.players[getPlayerIdByUID(player.PlayerUID)].homes.Count > 0)
            {
                if (getHomeIdByName(getPlayerIdByUID(player.PlayerUID), args[0]) >= 0)
                {
                    Random rnd = new Random();
                    // Next(1, 5) returns 1 to 4, picking one of the four farewell messages.
                    int messageNumber = rnd.Next(1, 5);
                    if (messageNumber == 1)
                    {
                        api.SendMessage(player, groupId, "Ill just move " + args[0] + "... and it's gone!", EnumChatType.CommandSuccess);
                    }
                    if (messageNumber == 2)
                    {
                        api.SendMessage(player, groupId, "Congratulations you just sold your home for $0 to no one!", EnumChatType.CommandSuccess);
                    }
                    if (messageNumber == 3)
                    {
                        api.SendMessage(player, groupId, args[0] + " has been demolished into nothing!", EnumChatType.CommandSuccess);
                    }
                    if (messageNumber == 4)
                    {
                        api.SendMessage(player, groupId, args[0] + " fell into a sinkhole that leads to the void.", EnumChatType.CommandSuccess);
                    }
                    playerData.players[getPlayerIdByUID(player.PlayerUID)].homes.RemoveAt(getHomeIdByName(getPlayerIdByUID(player.PlayerUID), args[0]));
                    ConfigSave();
                }
            }
        }

        /// <summary>
        /// Without an argument, teleports to the player's respawn position; otherwise to a named
        /// home. Both paths store the /back position first and set the home cooldown after. A name
        /// given while no homes are stored produces no reply.
        /// </summary>
        private void HomeTele(IServerPlayer player, int groupId, CmdArgs args)
        {
            CheckIfPlayerExists(player, groupId);
            if (player.Entity.RemainingActivityTime("HomeCooldown") <= 0)
            {


                // If there's no argument, teleport to the respawn position.
                if (args.Length == 0)
                {

                    playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition = new Vector3(player.WorldData.EntityPlayer.SidedPos.X, player.WorldData.EntityPlayer.SidedPos.Y, player.WorldData.EntityPlayer.SidedPos.Z);

                    // GetSpawnPosition(true) gives the player's own respawn point, the unnamed
                    // home that HomeHelp tells players to set with a temporal gear.
                    player.Entity.TeleportTo(player.GetSpawnPosition(true), null);
                    api.SendMessage(player, groupId, "Teleporting to respawn home!", EnumChatType.CommandSuccess);
                    if (player.HasPrivilege("controlserver") && !serverUtilsConfig.adminCooldown)
                    {
                        player.Entity.SetActivityRunning("HomeCooldown", 0);
                    }
                    else
                    {
                        player.Entity.SetActivityRunning("HomeCooldown", 1000 * serverUtilsConfig.homeCooldownSec);
                    }
                }
                else if (playerData.players[getPlayerIdByUID(player.PlayerUID)].homes.Count > 0)
                {
                    if (args.Length >= 0 && getHomeIdByName(getPlayerIdByUID(player.PlayerUID), args[0]) == -1)
                    {
                        api.SendMessage(player, groupId, "<strong>ERROR:</strong> No such home exists. Type /homelist to get a list of your current homes", EnumChatType.CommandSuccess);
                    }
                    else if (args.Length > 0 && playerData.players[getPlayerIdByUID(player.PlayerUID)].homes.Count > 0)
                    {
                        if (getHomeIdByName(getPlayerIdByUID(player.PlayerUID), args[0]) >= 0)
                        {
                            playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition = new Vector3(player.WorldData.EntityPlayer.SidedPos.X, player.WorldData.EntityPlayer.SidedPos.Y, player.WorldData.EntityPlayer.SidedPos.Z);

                            api.SendMessage(player, groupId, "Teleporting to " + args[0], EnumChatType.CommandSuccess);
                            // All three coordinates come from the home found by name, with its
                            // index looked up again for each axis.
                            player.Entity.TeleportToDouble(playerData.players[getPlayerIdByUID(player.PlayerUID)].homes[getHomeIdByName(getPlayerIdByUID(player.PlayerUID), args[0])].homeX, playerData.players[getPlayerIdByUID(player.PlayerUID)].homes[getHomeIdByName(getPlayerIdByUID(player.PlayerUID), args[0])].homeY, playerData.players[getPlayerIdByUID(player.PlayerUID)].homes[getHomeIdByName(getPlayerIdByUID(player.PlayerUID), args[0])].homeZ, null);
                            // Adds Cooldown based on if you have control server privileges or not.
                            if (player.HasPrivilege("controlserver") && !serverUtilsConfig.adminCooldown)
                            {
                                player.Entity.SetActivityRunning("HomeCooldown", 0);
                            }
                            else
                            {
                                player.Entity.SetActivityRunning("HomeCooldown", 1000 * serverUtilsConfig.homeCooldownSec);
                            }
                        }
                    }
                }
            }
            else
            {
                api.SendMessage(player, groupId, "<icon name=lake></icon>Home Cooldown: " + (player.Entity.RemainingActivityTime("HomeCooldown") / 1000).ToString("#,##0") + "sec", EnumChatType.CommandSuccess);
            }
        }

        /// <summary>
        /// Appends a fresh record with 0 warn points and an empty homes list when no record matches
        /// the UID. Handlers call this before indexing playerData.players by UID so the lookup does
        /// not return -1.
        /// </summary>
        public void CheckIfPlayerExists(IServerPlayer player, int groupId)
        {
            if (getPlayerIdByUID(player.PlayerUID) < 0)
            {
                playerData.players.Add(new PlayerInfo(player.PlayerName, player.PlayerUID, false, 0));
                playerData.players[getPlayerIdByUID(player.PlayerUID)].homes = new List<PlayerHomeInfo>();
            }
        }

        /// <summary>
        /// Searches api.Server.Players for an exact, case-sensitive name and makes sure that player
        /// has a record. It returns the record's index in playerData.players, not the position in
        /// the server array, and returns -1 if no server player has that name.
        /// </summary>
        public int getPlayerIDByName(string name)
        {

            for (int i = 0; i < api.Server.Players.Length; i++)
            {
                if (api.Server.Players[i].PlayerName == name)
                {
                    CheckIfPlayerExists(api.Server.Players[i], 0);
                    return getPlayerIdByUID(api.Server.Players[i].PlayerUID);
                }
            }
            return -1;
        }


        // Player Based Commands.
        private void Quit(IServerPlayer player, int groupId, CmdArgs args)
        {
            // Joins all arguments, each with a leading space, so "/quit gone fishing" broadcasts
            // "Name gone fishing". It then disconnects the caller.
            if (args.Length > 0)
            {
                string send = "";
                for (int i = 0; i < args.Length; i++)
                {
                    send = (send + " " + args[i]);
                }
                this.api.BroadcastMessageToAllGroups(player.PlayerName + send, EnumChatType.Notification, null);
            }
            else
            {
                this.api.BroadcastMessageToAllGroups(player.PlayerName + " has quit without a reason.", EnumChatType.Notification, null);
            }
            player.Disconnect();
        }

        /// <summary>
        /// Counts only entries with a ClientId above 0 as online, numbering them from 1 as they are
        /// listed.
        /// </summary>
        private void PlayersList(IServerPlayer player, int groupId, CmdArgs args)
        {
            int playersOnline = 0;
            api.SendMessage(player, groupId, "<icon name=wpPlayer></icon><strong>Players Online:</strong>", EnumChatType.CommandSuccess);
            for (int i = 0; i < api.Server.Players.Length; i++)
            {
                if (api.Server.Players[i].ClientId > 0)
                {
                    playersOnline = playersOnline + 1;
                    api.SendMessage(player, groupId, "[" + playersOnline.ToString() + "] " + api.Server.Players[i].PlayerName, EnumChatType.CommandSuccess);
                }
            }
            api.SendMessage(player, groupId, "Total Online: " + playersOnline.ToString(), EnumChatType.CommandSuccess);
        }
        /// <summary>
        /// Lists the caller's home names only when no argument was given and at least one home
        /// exists. Extra words get a hint instead.
        /// </summary>
        private void HomeList(IServerPlayer player, int groupId, CmdArgs args)
        {
            CheckIfPlayerExists(player, groupId);
            if (args.Length == 0 && playerData.players[getPlayerIdByUID(player.PlayerUID)].homes.Count > 0)
            {
                api.SendMessage(player, groupId, "<icon name=wpHome></icon><strong>Your Homes:</strong>", EnumChatType.CommandSuccess);
                for (int i = 0; i < playerData.players[getPlayerIdByUID(player.PlayerUID)].homes.Count; i++)
                {
                    api.SendMessage(player, groupId, "- " + playerData.players[getPlayerIdByUID(player.PlayerUID)].homes[i].homeName, EnumChatType.CommandSuccess);
                }
            }
            else if (args.Length > 0)
            {
                api.SendMessage(player, groupId, "No need to type extra stuff after this command...", EnumChatType.CommandSuccess);
            }
            else
            {
                api.SendMessage(player, groupId, "You are currently homeless!", EnumChatType.CommandSuccess);
            }
        }

        /// <summary>
        /// Sends four fixed lines of help text for the home commands.
        /// </summary>
        private void HomeHelp(IServerPlayer player, int groupId, CmdArgs args)
        {
            api.SendMessage(player, groupId, "You can set a home via ''/sethome [HomeName]'' and go to that home using ''/home [HomeName]''. ", EnumChatType.CommandSuccess);
            api.SendMessage(player, groupId, "If you wish to set your normal /home without any name please use a temporal gear. The reason I set it for a temporal gear is to balance things a little.", EnumChatType.CommandSuccess);
            api.SendMessage(player, groupId, "You can delete your home using ''/delhome [HomeName]''", EnumChatType.CommandSuccess);
            api.SendMessage(player, groupId, "You can get a list of your homes using ''/homelist''", EnumChatType.CommandSuccess);
        }

        /// <summary>
        /// Linear search of one player's homes by exact name, returning the first matching index or
        /// -1. playerIndex must point to a record whose homes list is not null.
        /// </summary>
        public int getHomeIdByName(int playerIndex, string name)
        {
            for (int i = 0; i < playerData.players[playerIndex].homes.Count; i++)
            {
                if (playerData.players[playerIndex].homes[i].homeName == name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search over server warps, returning the first exact name match or -1.
        /// </summary>
        public int getWarpIdByName(string name)
        {
            for (int i = 0; i < serverWarps.warps.Count; i++)
            {
                if (serverWarps.warps[i].homeName == name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Linear search for the UID that returns -1 when it is absent. Callers avoid that case by
        /// calling CheckIfPlayerExists first.
        /// </summary>
        public int getPlayerIdByUID(string uid)
        {
            for (int i = 0; i < playerData.players.Count; i++)
            {
                if (playerData.players[i].playerUID == uid)
                {
                    return i;
                }
            }
            return -1;
        }

        private void CheckSleep(IServerPlayer player, int groupId, CmdArgs args)
        {
            int playersOnline = api.World.AllOnlinePlayers.Length;
            api.SendMessage(player, groupId, "Players Online: " + playersOnline.ToString(), EnumChatType.CommandSuccess);
            if (player.Entity.MountedOn is BlockEntityBed)
            {
                api.SendMessage(player, groupId, "Is Sleeping", EnumChatType.CommandSuccess);
            }
            else
            {
                api.SendMessage(player, groupId, "Is not sleeping!", EnumChatType.CommandSuccess);
            }
        }

        /// <summary>
        /// Broadcasts "Name word word ..." built the same way as Quit's message. A muted player
        /// gets a private refusal both with and without arguments, so /me respects mutes even when
        /// the chat hook is off.
        /// </summary>
        private void Me(IServerPlayer player, int groupId, CmdArgs args) // allows the command /me to be used.
        {
            CheckIfPlayerExists(player, groupId);
            if (args.Length > 0)
            {
                string tempMessage = "";
                for (int i = 0; i < args.Length; i++)
                {
                    tempMessage = (tempMessage + " " + args[i]);
                }

                if (playerData.players[getPlayerIdByUID(player.PlayerUID)].isMuted)
                {
                    api.SendMessage(player, groupId, "LOL you really think that was going to work when you are muted?", EnumChatType.CommandSuccess);
                }
                else
                {
                    api.BroadcastMessageToAllGroups(player.PlayerName + tempMessage, EnumChatType.Notification, null);
                }
                
            }
            else
            {
                if (playerData.players[getPlayerIdByUID(player.PlayerUID)].isMuted)
                {
                    api.SendMessage(player, groupId, "LOL you really think that was going to work when you are muted?", EnumChatType.CommandSuccess);
                }
                else
                {
                    api.BroadcastMessageToAllGroups(player.PlayerName + " Doesn't know how to use /me", EnumChatType.Notification, null);
                }   
            }
        }

        /// <summary>
        /// Stores the /back position, teleports the caller to the world's default spawn and sets
        /// the spawn cooldown, which is 0 ms for admins unless adminCooldown is on.
        /// </summary>
        private void SpawnTele(IServerPlayer player, int groupId, CmdArgs args) // teleports a player to spawn.
        {
            CheckIfPlayerExists(player, groupId);
            if (player.Entity.RemainingActivityTime("SpawnCooldown") <= 0)
            {
                playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition = new Vector3(player.WorldData.EntityPlayer.SidedPos.X, player.WorldData.EntityPlayer.SidedPos.Y, player.WorldData.EntityPlayer.SidedPos.Z);

                player.Entity.TeleportTo(api.World.DefaultSpawnPosition, null);
                api.SendMessage(player, groupId, "Teleporting to Spawn!", EnumChatType.CommandSuccess);

                // Adds Cooldown based on if you have control server privileges or not.
                if (player.HasPrivilege("controlserver") && !serverUtilsConfig.adminCooldown)
                {
                    player.Entity.SetActivityRunning("SpawnCooldown", 0);
                }
                else
                {
                    player.Entity.SetActivityRunning("SpawnCooldown", 1000 * serverUtilsConfig.spawnCooldownSec);
                }
            }
            else
            {
                api.SendMessage(player, groupId, "<icon name=lake></icon>Spawn Cooldown: " + (player.Entity.RemainingActivityTime("SpawnCooldown") / 1000).ToString("#,##0") + "sec", EnumChatType.CommandSuccess);
            }
        }

        private void RandomTele(IServerPlayer player, int groupId, CmdArgs args) // teleports a player randomly on the map.
        {
            int rndX = api.World.Rand.Next(api.WorldManager.MapSizeX);
            int rndZ = api.World.Rand.Next(api.WorldManager.MapSizeZ);
            int rndY = 256;

            player.Entity.TeleportTo(rndX, rndY, rndZ);
            int? upYpos = api.WorldManager.GetSurfacePosY(rndX, rndZ);
            if (upYpos != null)
            {
                rndY = (int)upYpos;
                player.Entity.TeleportTo(rndX, rndY, rndZ);
                api.BroadcastMessageToAllGroups("Landing zone found! " + rndY.ToString(), EnumChatType.CommandSuccess);
            }
            else
            {
                api.BroadcastMessageToAllGroups("Didnt Find landing zone!", EnumChatType.CommandSuccess);
            }
            api.BroadcastMessageToAllGroups("Teleporting randomly!", EnumChatType.CommandSuccess);
        }
        public void RTPTEST(IServerPlayer player)
        {
            int? upYpos = api.WorldManager.GetSurfacePosY(0, 0);
            if (upYpos != null)
            {
                player.Entity.TeleportTo(0, (int)upYpos, 0);
            }
        }

        private async void DBG(IServerPlayer player, int groupId, CmdArgs args) // teleports a player randomly on the map.
        {
            int rndX = Math.Abs(api.World.Rand.Next(api.WorldManager.MapSizeX));
            int rndZ = Math.Abs(api.World.Rand.Next(api.WorldManager.MapSizeZ));
            api.WorldManager.LoadChunkColumnPriority(rndX / 32, rndZ / 32);
            api.BroadcastMessageToAllGroups("Loading Chunk Please Wait...", EnumChatType.CommandSuccess);
            await Task.Delay(5000);

            int rndY = api.WorldManager.GetSurfacePosY(rndX, rndZ).Value;
            await Task.Delay(1000);
            if (rndY > 0)
            {

                api.BroadcastMessageToAllGroups("Teleporting...", EnumChatType.CommandSuccess);
                await Task.Delay(1000);

                player.Entity.TeleportTo(rndX, rndY, rndZ);
                return;
            }
            else
            {
                api.BroadcastMessageToAllGroups("Failed to find landing zone. This may be caused by trying to teleport again quickly or high server load. Please try again.", EnumChatType.CommandSuccess);
                return;
            }
        }

        /// <summary>
        /// Random teleport written as async void, so the command returns at the first await and the
        /// rest runs later. It picks a column, asks for that chunk column to load with priority,
        /// waits rtpSearchTimer seconds, reads the surface height and waits 2 s. Only if the height
        /// is above 0 does it store /back, announce, wait 1 s, teleport and set the cooldown. All
        /// progress messages go to every player.
        /// </summary>
        private async void RTP(IServerPlayer player, int groupId, CmdArgs args) // teleports a player randomly on the map.
        {
            CheckIfPlayerExists(player, groupId);
            if (player.Entity.RemainingActivityTime("RTPCooldown") <= 0)
            {
                if (args.Length > 0) // Uses the given distance as the search radius.
                {
                    try
                    {
                        // Any exception in this block, including a non-numeric argument, lands in
                        // the catch and replies "Please use a valid number."
                        int radius = int.Parse(args[0]);

                        // Caps the radius at half the map size minus 1000 on each axis. With
                        // MapSizeX 1024000 the cap is 511000, so targets stay between 1000 and
                        // 1023000.
                        if (radius > Math.Abs(api.WorldManager.MapSizeX / 2) - 1000)
                        {
                            radius = Math.Abs(api.WorldManager.MapSizeX / 2) - 1000;
                        }

                        if (radius > Math.Abs(api.WorldManager.MapSizeZ / 2) - 1000)
                        {
                            radius = Math.Abs(api.WorldManager.MapSizeZ / 2) - 1000;
                        }

                        // The target is centred on the middle of the map, and Rand.Next(-radius,
                        // radius) returns values from -radius up to radius - 1.
                        int rndX = api.WorldManager.MapSizeX / 2 + api.World.Rand.Next(-radius, radius);
                        int rndZ = api.WorldManager.MapSizeZ / 2 + api.World.Rand.Next(-radius, radius);
                        // Chunk column coordinates are block coordinates divided by the 32-block
                        // chunk size, so x 512345 becomes column 16010.
                        api.WorldManager.LoadChunkColumnPriority(rndX / 32, rndZ / 32);
                        api.BroadcastMessageToAllGroups("Loading Chunk Please Wait " + serverUtilsConfig.rtpSearchTimer.ToString() + " seconds...", EnumChatType.CommandSuccess);
                        await Task.Delay(1000 * serverUtilsConfig.rtpSearchTimer);

                        // A null surface height becomes 0, which takes the failure branch below.
                        int rndY = api.WorldManager.GetSurfacePosY(rndX, rndZ) ?? 0;
                        await Task.Delay(2000);
                        if (rndY > 0)
                        {
                            playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition = new Vector3(player.WorldData.EntityPlayer.SidedPos.X, player.WorldData.EntityPlayer.SidedPos.Y, player.WorldData.EntityPlayer.SidedPos.Z);

                            api.BroadcastMessageToAllGroups("Teleporting...", EnumChatType.CommandSuccess);
                            await Task.Delay(1000);

                            player.Entity.TeleportToDouble(rndX, rndY, rndZ, null);
                            // Adds Cooldown based on if you have control server privileges or not.
                            if (player.HasPrivilege("controlserver") && !serverUtilsConfig.adminCooldown)
                            {
                                player.Entity.SetActivityRunning("RTPCooldown", 0);
                            }
                            else
                            {
                                player.Entity.SetActivityRunning("RTPCooldown", 1000 * serverUtilsConfig.rtpCooldownSec);
                            }
                            return;
                        }
                        else
                        {
                            api.BroadcastMessageToAllGroups("Failed to find landing zone. Please try again.", EnumChatType.CommandSuccess);
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        api.BroadcastMessageToAllGroups("Please use a valid number.", EnumChatType.CommandSuccess);
                        return;
                    }
                }
                else
                {
                    // Without an argument, the offset range is a quarter of one eighth of the map
                    // size in each direction. With MapSizeX 1024000 that is Next(-32000, 32000)
                    // around the centre 512000, and the division by 8 is integer division done
                    // before the 0.25 scale.
                    int rndX = api.WorldManager.MapSizeX / 2 + api.World.Rand.Next(Convert.ToInt32((-api.WorldManager.MapSizeX / 8) * 0.25), Convert.ToInt32((api.WorldManager.MapSizeX / 8) * 0.25));
                    int rndZ = api.WorldManager.MapSizeZ / 2 + api.World.Rand.Next(Convert.ToInt32((-api.WorldManager.MapSizeZ / 8) * 0.25), Convert.ToInt32((api.WorldManager.MapSizeZ / 8) * 0.25));

                    api.WorldManager.LoadChunkColumnPriority(rndX / 32, rndZ / 32);
                    api.BroadcastMessageToAllGroups("Loading Chunk Please Wait " + serverUtilsConfig.rtpSearchTimer.ToString() + " seconds...", EnumChatType.CommandSuccess);
                    await Task.Delay(1000 * serverUtilsConfig.rtpSearchTimer);
                    int rndY = api.WorldManager.GetSurfacePosY(rndX, rndZ) ?? 0;
                    await Task.Delay(2000);
                    if (rndY > 0)
                    {
                        playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition = new Vector3(player.WorldData.EntityPlayer.SidedPos.X, player.WorldData.EntityPlayer.SidedPos.Y, player.WorldData.EntityPlayer.SidedPos.Z);


                        api.BroadcastMessageToAllGroups("Teleporting...", EnumChatType.CommandSuccess);
                        await Task.Delay(1000);

                        player.Entity.TeleportToDouble(rndX, rndY, rndZ, null);
                        // Adds Cooldown based on if you have control server privileges or not.
                        if (player.HasPrivilege("controlserver") && !serverUtilsConfig.adminCooldown)
                        {
                            player.Entity.SetActivityRunning("RTPCooldown", 0);
                        }
                        else
                        {
                            player.Entity.SetActivityRunning("RTPCooldown", 1000 * serverUtilsConfig.rtpCooldownSec);
                        }
                    }
                    else
                    {
                        api.BroadcastMessageToAllGroups("Failed to find landing zone. Please try again.", EnumChatType.CommandSuccess);
                        return;
                    }
                }
            }
            else
            {
                api.SendMessage(player, groupId, "<icon name=lake></icon>RTP Cooldown: " + (player.Entity.RemainingActivityTime("RTPCooldown") / 1000).ToString("#,##0") + "sec", EnumChatType.CommandSuccess);
            }
        }

        // Noclip functionality
        private void NoClip(IServerPlayer player, int groupId, CmdArgs args)
        {
            // Toggles the caller's stored noclip flag, announces the new state to every player,
            // then calls BroadcastPlayerData to send out the changed player data.
            if (player.WorldData.NoClip == false)
            {
                player.WorldData.NoClip = true;
                api.BroadcastMessageToAllGroups("Noclip Enabled", EnumChatType.CommandSuccess);
            }
            else if (player.WorldData.NoClip == true)
            {
                player.WorldData.NoClip = false;
                api.BroadcastMessageToAllGroups("Noclip Disabled", EnumChatType.CommandSuccess);
            }
            player.BroadcastPlayerData(false);
        }
        private void FindChunk(IServerPlayer player, int groupId, CmdArgs args)
        {
            api.BroadcastMessageToAllGroups("Chunk Size: " + api.WorldManager.GetChunk(player.Entity.ServerPos.AsBlockPos).MapChunk.YMax.ToString(), EnumChatType.CommandSuccess);

        }

        /// <summary>
        /// Broadcasts the caller's ping to all players, not only to the caller.
        /// </summary>
        private void GetPing(IServerPlayer player, int groupId, CmdArgs args)
        {
            api.BroadcastMessageToAllGroups("Ping: " + player.Ping.ToString(), EnumChatType.CommandSuccess);
        }

        private void GetTPS(IServerPlayer player, int groupId, CmdArgs args)
        {
            api.BroadcastMessageToAllGroups("TPS: " + serverConfig.TickTime.ToString(), EnumChatType.CommandSuccess);
        }

        /// <summary>
        /// Returns to backPosition if it is set and the back cooldown is over. It clears
        /// backPosition after teleporting, so another /back reports no location until a teleport or
        /// death stores one. /back itself does not record the spot it leaves.
        /// </summary>
        private void Back(IServerPlayer player, int groupId, CmdArgs args)
        {
            CheckIfPlayerExists(player, groupId);
            if (player.Entity.RemainingActivityTime("BackCooldown") <= 0)
            {
                if (playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition == null)
                {
                    api.SendMessage(player, groupId, "No back location to teleport to.", EnumChatType.CommandSuccess);
                    return;
                }
                else
                {
                    player.Entity.TeleportToDouble(playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition.X, playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition.Y, playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition.Z, null);
                    api.SendMessage(player, groupId, "Teleporting back", EnumChatType.CommandSuccess);

                    // Adds Cooldown based on if you have control server privileges or not.
                    if (player.HasPrivilege("controlserver") && !serverUtilsConfig.adminCooldown)
                    {
                        player.Entity.SetActivityRunning("BackCooldown", 0);
                        playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition = null;
                    }
                    else
                    {
                        playerData.players[getPlayerIdByUID(player.PlayerUID)].backPosition = null;
                        player.Entity.SetActivityRunning("BackCooldown", 1000 * serverUtilsConfig.backCooldownSec);
                        
                    }
                }
            }
            else
            {
                api.SendMessage(player, groupId, "<icon name=lake></icon>Back Cooldown: " + (player.Entity.RemainingActivityTime("BackCooldown") / 1000).ToString("#,##0") + "sec", EnumChatType.CommandSuccess);
            }
        }

        // Prospect functionality

        public void FindOre(IServerPlayer player, int groupId, CmdArgs args)
        {
            // Needs a non-negative, all-digit depth and a held item whose name contains
            // "prospecting pick" with at least that much durability. It checks the blocks straight
            // below the player, reports each one whose first code path part contains "ore-", and
            // charges one durability per block checked. At Y 100 with depth 3 it checks Y 99, 98
            // and 97 and costs 3 durability.
            int n = 0;
            if (args.Length > 0 && args[0].All(char.IsDigit) && Convert.ToInt32(args[0]) >= 0)
            {
                if (player.InventoryManager.ActiveHotbarSlot.Itemstack != null && player.InventoryManager.ActiveHotbarSlot.Itemstack.GetName().Contains("prospecting pick"))
                {
                    // Durability comes from the stack's "durability" attribute, falling back to
                    // the item's base Durability when the attribute is not set.
                    if (player.InventoryManager.ActiveHotbarSlot.Itemstack.Attributes.GetInt("durability", player.InventoryManager.ActiveHotbarSlot.Itemstack.Item.Durability) >= Convert.ToInt32(args[0]))
                    {
                        n = 0;
                        for (int i = 0; i < Convert.ToInt32(args[0]); i++)
                        {
                            if (player.Entity.World.BlockAccessor.GetBlock(player.Entity.ServerPos.AsBlockPos.X, (player.Entity.ServerPos.AsBlockPos.Y - i) - 1, player.Entity.ServerPos.AsBlockPos.Z).Code.FirstPathPart().Contains("ore-"))
                            {
                                api.SendMessage(player, 0, "Found: " + player.Entity.World.BlockAccessor.GetBlock(player.Entity.ServerPos.AsBlockPos.X, (player.Entity.ServerPos.AsBlockPos.Y - i) - 1, player.Entity.ServerPos.AsBlockPos.Z).CodeWithoutParts(1), EnumChatType.CommandSuccess);
                                n = n + 1;
                            }
                        }

                        if (n == 0)
                        {
                            api.SendMessage(player, 0, "No ore found.", EnumChatType.CommandSuccess);
                        }

                        // The slot is notified and marked dirty before and after the reduced
                        // durability is written.
                        player.InventoryManager.NotifySlot(player, player.InventoryManager.ActiveHotbarSlot);
                        player.InventoryManager.ActiveHotbarSlot.MarkDirty();
                        // The new durability is the current value minus the depth, so 50 - 3 = 47.
                        // A depth of 0 runs the scan zero times, reports no ore and costs nothing.
                        player.InventoryManager.ActiveHotbarSlot.Itemstack.Attributes.SetInt("durability", player.InventoryManager.ActiveHotbarSlot.Itemstack.Attributes.GetInt("durability", player.InventoryManager.ActiveHotbarSlot.Itemstack.Item.Durability) - Convert.ToInt32(args[0]));
                        player.InventoryManager.ActiveHotbarSlot.MarkDirty();
                        // At zero durability or below, the whole stack is taken out of the slot,
                        // which removes the pick.
                        if (player.InventoryManager.ActiveHotbarSlot.Itemstack == null || !(player.InventoryManager.ActiveHotbarSlot.Itemstack.Attributes.GetInt("durability", player.InventoryManager.ActiveHotbarSlot.Itemstack.Item.Durability) > 0))
                        {
                            api.SendMessage(player, 0, "Your prospecting pick ran out of durability and was destroyed.", EnumChatType.CommandSuccess);
                            player.InventoryManager.ActiveHotbarSlot.TakeOutWhole();
                        }

                    }
                    else
                    {
                        api.SendMessage(player, 0, "Not enough durability. Durability remaining: " + player.InventoryManager.ActiveHotbarSlot.Itemstack.Attributes.GetInt("durability", player.InventoryManager.ActiveHotbarSlot.Itemstack.Item.Durability), EnumChatType.CommandSuccess);
                    }
                }
                else
                {
                    api.SendMessage(player, 0, "No prospecting pick found in hand.", EnumChatType.CommandSuccess);
                }


            }
            else
            {
                api.SendMessage(player, 0, "Please input a distance to search down.", EnumChatType.CommandSuccess);
            }

            return;
        }
    }
}
