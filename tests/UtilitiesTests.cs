/*
 * Exercises a server utility mod through scripted chat from an admin and a plain player, then
 * checks the replies, player state and files on disk. The features covered are homes, warps, spawn
 * and back, teleport cooldowns, random teleport, ore finding, noclip, heal, deaths, warnings,
 * mutes, rules, deop, console forwarding, a repeating message and block logs. Joined starts each
 * game with an optional main config JSON and joins both players at spawn. Assertions search the
 * combined output Run returns, where each line is prefixed by who receives it. Some tests edit
 * config files to see how reload, save, restart and a new run treat them.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Boss joins as admin, Ann as a plain player; both stand at the spawn, 2048.5 11 2048.5.</summary>
    public class UtilitiesTests
    {
        /// <summary>
        /// mainConfig is JSON passed through to the Game; tests use it to set single options such
        /// as adminCooldown, rtpSearchTimer, the repeating message or block logs.
        /// </summary>
        private static Game Joined(string mainConfig = null)
        {
            Game game = new Game(mainConfig: mainConfig);
            game.Run("join Boss admin", "join Ann");
            return game;
        }

        [Fact]
        public void ChatCommandsAnswer()
        {
            using Game game = Joined();
            // A bare /me answers everyone with a usage hint, /players answers only the sender and
            // counts both joined players, /ping is broadcast, /rtime's reply carries the current
            // year, and /quit with text broadcasts that text and leaves the player offline.
            string said = game.Run("Ann: /me waves", "Ann: /me", "Ann: /players", "Ann: /ping", "Ann: /uptime", "Ann: /rtime", "Ann: /quit bye");
            Assert.Contains("[to all] Ann waves", said);
            Assert.Contains("[to all] Ann Doesn't know how to use /me", said);
            Assert.Contains("[to Ann] Total Online: 2", said);
            Assert.Contains("[to all] Ping: ", said);
            Assert.Contains("Server Uptime: </strong>00h:00m:", said);
            // The year must close the first run of non-space characters after the prefix, so the
            // reply opens with a date token.
            Assert.Matches(@"\[to Ann\] \S*" + DateTime.Now.Year, said);
            Assert.Contains("[to all] Ann bye", said);
            Assert.Contains("offline", game.Run("show Ann"));
        }

        /// <summary>
        /// The plain player is capped at two homes, so a third name is refused. The admin sets
        /// three and is stopped only by the duplicate name. An empty name, an unknown home and an
        /// empty list each get their own reply.
        /// </summary>
        [Fact]
        public void HomesAreSetVisitedListedAndDeletedUpToTheMaximum()
        {
            using Game game = Joined();
            Assert.Contains("Please set a name!", game.Run("Ann: /sethome"));
            Assert.Contains("You are currently homeless!", game.Run("Ann: /homelist"));
            game.Run("Ann: /sethome base", "Ann at 100 11 100", "Ann: /sethome farm");
            Assert.Contains("Max homes have been reached", game.Run("Ann: /sethome third"));
            Assert.Contains("Home already exists", game.Run("Boss: /sethome a", "Boss: /sethome b", "Boss: /sethome c", "Boss: /sethome c"));
            Assert.Contains("No such home exists", game.Run("Ann: /home nowhere"));
            Assert.Contains("Teleporting to base", game.Run("Ann: /home base"));
            // After moving to 100 11 100 to set farm, /home base returns the player to spawn,
            // where base was set.
            Assert.Contains("at 2048.5 11 2048.5", game.Run("show Ann"));
            Assert.Contains("- farm", game.Run("Ann: /homelist"));
            Assert.Contains("No such home exists", game.Run("Ann: /delhome nowhere"));
            game.Run("Ann: /delhome base");
            Assert.DoesNotContain("- base", game.Run("Ann: /homelist"));
            Assert.Contains("/delhome [HomeName]", game.Run("Ann: /homehelp"));
            // A bare /home does not fail; it teleports to the respawn home.
            Assert.Contains("Teleporting to respawn home!", game.Run("Ann at 5 11 5", "Boss: /home"));
        }

        /// <summary>
        /// Setting a warp needs the controlserver privilege and a single-word name, and duplicates
        /// are refused. Any player can list and use warps. Deleting a warp twice gives the
        /// no-such-warp reply the second time.
        /// </summary>
        [Fact]
        public void WarpsAreSetVisitedListedAndDeleted()
        {
            using Game game = Joined();
            Assert.Contains("privilege controlserver", game.Run("Ann: /setwarp mine"));
            Assert.Contains("The server has no warps!", game.Run("Ann: /warplist"));
            game.Run("Boss at 50 11 60", "Boss: /setwarp market");
            Assert.Contains("Warp already exists", game.Run("Boss: /setwarp market"));
            Assert.Contains("without spaces", game.Run("Boss: /setwarp two words"));
            Assert.Contains("- market", game.Run("Ann: /warplist"));
            Assert.Contains("Please type a warp name!", game.Run("Ann: /warp"));
            Assert.Contains("No such warp exists", game.Run("Ann: /warp nope"));
            game.Run("Ann: /warp market");
            Assert.Contains("at 50 11 60", game.Run("show Ann"));
            Assert.Contains("has been deleted forever!", game.Run("Boss: /delwarp market"));
            Assert.Contains("No such warp exists", game.Run("Boss: /delwarp market"));
        }

        /// <summary>
        /// /back has nothing to return to at first. After /spawn it returns to where that teleport
        /// started. After a death, which sends the player to spawn, it returns to the place of
        /// death.
        /// </summary>
        [Fact]
        public void SpawnAndBackAfterATeleportOrADeath()
        {
            using Game game = Joined();
            Assert.Contains("No back location to teleport to.", game.Run("Boss: /back"));
            game.Run("Boss at 7 11 9", "Boss: /spawn");
            Assert.Contains("at 2048.5 11 2048.5", game.Run("show Boss"));
            game.Run("Boss: /back");
            Assert.Contains("at 7 11 9", game.Run("show Boss"));
            game.Run("Boss at 30 12 40", "Boss die");
            Assert.Contains("at 2048.5 11 2048.5", game.Run("show Boss"));
            game.Run("Boss: /back");
            Assert.Contains("at 30 12 40", game.Run("show Boss"));
        }

        /// <summary>
        /// Two /spawn calls in a row: the second is refused while the cooldown runs, and /cooldown
        /// reports it. Either 4sec or 5sec is accepted, leaving room for time passing between
        /// commands. Home stays ready in every case, so /spawn starts only its own cooldown. An
        /// admin skips the cooldown unless adminCooldown is set.
        /// </summary>
        [Theory]
        [InlineData("Ann", null, true)]
        [InlineData("Boss", null, false)]
        [InlineData("Boss", "{ \"adminCooldown\": true }", true)]
        public void TeleportsStartCooldownsThatAdminsSkipUnlessAdminCooldown(string name, string config, bool cools)
        {
            using Game game = Joined(config);
            game.Run($"{name}: /spawn");
            string again = game.Run($"{name}: /spawn", $"{name}: /cooldown");
            Assert.Equal(cools, again.Contains("Spawn Cooldown: 4sec") || again.Contains("Spawn Cooldown: 5sec"));
            Assert.Equal(!cools, again.Contains("Spawn Teleport Ready"));
            Assert.Contains("Home Teleport Ready", again);
        }

        /// <summary>
        /// A non-number distance is rejected. With rtpSearchTimer at 0 the wait message reads 0
        /// seconds, yet the player stays at spawn until game time passes. After four seconds the
        /// player stands at y 11 somewhere away from spawn, and a further /rtp meets the cooldown.
        /// </summary>
        [Fact]
        public void RtpWaitsFindsTheGroundAndTeleports()
        {
            using Game game = Joined("{ \"rtpSearchTimer\": 0 }");
            Assert.Contains("Please use a valid number.", game.Run("Ann: /rtp far"));
            Assert.Contains("Loading Chunk Please Wait 0 seconds...", game.Run("Ann: /rtp 100"));
            Assert.Contains("at 2048.5 11 2048.5", game.Run("show Ann"));
            string shown = game.Run("wait 4", "show Ann");
            Assert.Contains(" 11 ", shown);
            Assert.DoesNotContain("2048.5", shown);
            Assert.Contains("RTP Cooldown", game.Run("Ann: /rtp"));
        }

        /// <summary>
        /// The copper pick starts with 4 durability, so asking for 5 blocks fails, and each block
        /// searched costs one point. Searching 3 down from y 11 reaches the ore set at y 8 and
        /// leaves 1. The last search spends that point and leaves the hand empty even though
        /// nothing was found.
        /// </summary>
        [Fact]
        public void FindOreNamesOresBelowAndWearsThePick()
        {
            using Game game = Joined();
            Assert.Contains("No prospecting pick found in hand.", game.Run("Ann: /findore 3"));
            Assert.Contains("Please input a distance to search down.", game.Run("Ann hold game:prospectingpick-copper 4", "Ann: /findore"));
            Assert.Contains("Not enough durability. Durability remaining: 4", game.Run("Ann: /fo 5"));
            Assert.Contains("Found: ore-poor-nativecopper", game.Run("set 2048 8 2048 game:ore-poor-nativecopper-granite", "Ann: /findore 3"));
            Assert.Contains("(durability 1)", game.Run("show Ann"));
            Assert.Contains("No ore found.", game.Run("Ann at 100 11 100", "Ann: /fo 1"));
            Assert.Contains("holds nothing", game.Run("show Ann"));
        }

        /// <summary>
        /// Noclip toggles on each call and announces the new state to all. Heal fills saturation to
        /// 1500, and both heal and its refusal show it needs controlserver.
        /// </summary>
        [Fact]
        public void NoclipAndHeal()
        {
            using Game game = Joined();
            Assert.Contains("[to all] Noclip Enabled", game.Run("Boss: /noclip"));
            Assert.Contains("noclip True", game.Run("show Boss"));
            Assert.Contains("[to all] Noclip Disabled", game.Run("Boss: /noclip"));
            game.Run("Boss: /heal");
            Assert.Contains("saturation 1500/1500", game.Run("show Boss"));
            Assert.Contains("privilege controlserver", game.Run("Ann: /heal"));
        }

        /// <summary>
        /// Deaths are counted per player and summed across the server: two deaths for the plain
        /// player plus one for the admin give 3.
        /// </summary>
        [Fact]
        public void DeathsAreCounted()
        {
            using Game game = Joined();
            Assert.Contains("Ann has died 2 times.", game.Run("Ann die", "Ann die"));
            Assert.Contains("Your Deaths:</strong> 2", game.Run("Ann: /deaths"));
            string all = game.Run("Boss die", "Ann: /alldeaths");
            Assert.Contains("Boss: 1", all);
            Assert.Contains("Total Server Deaths:</strong> 3", all);
        }

        /// <summary>
        /// Warnings move by one per command and need the kick privilege, and unknown names are
        /// answered. /pinfo still works after the player leaves, listing warnings, join and
        /// last-seen dates, and home names.
        /// </summary>
        [Fact]
        public void WarningsAndPlayerInfo()
        {
            using Game game = Joined();
            Assert.Contains("Ghost doesn't exist.", game.Run("Boss: /warn Ghost"));
            Assert.Contains("Ann now has 2 Points", game.Run("Boss: /warn Ann", "Boss: /warn Ann"));
            Assert.Contains("Ann now has 1 Points", game.Run("Boss: /unwarn Ann"));
            Assert.Contains("privilege kick", game.Run("Ann: /warn Boss"));
            string info = game.Run("Ann: /sethome base", "leave Ann", "Boss: /pinfo Ann");
            Assert.Contains("Warnings: 1", info);
            Assert.Matches("Join Date: \\S*" + DateTime.Now.Year, info);
            Assert.Matches("Last Seen: \\S*" + DateTime.Now.Year, info);
            Assert.Contains("[to Boss] base", info);
            Assert.Contains("Name: Boss", game.Run("Boss: /myinfo"));
        }

        /// <summary>
        /// Muting blocks both plain chat and /me, each with its own reply, and unmute restores
        /// chat. The on-disk player records are then replaced with an empty list and reloaded. The
        /// still-online player can chat and use /spawn again without a stored record.
        /// </summary>
        [Fact]
        public void MutedPlayersCannotChatOrMe()
        {
            using Game game = Joined();
            string muted = game.Run("Boss: /mute Ann", "Ann: hello", "Ann: /me shouts");
            Assert.Contains("[to Ann] You try to speak but no words come out.", muted);
            Assert.Contains("LOL you really think", muted);
            Assert.DoesNotContain("[to all] Ann", muted);
            Assert.Contains("[to all] Ann: hello", game.Run("Boss: /unmute Ann", "Ann: hello"));
            Assert.Contains("Ghost doesn't exist.", game.Run("Boss: /mute Ghost"));
            File.WriteAllText(game.ConfigFile("MineNo\\default\\PlayerData.json"), "{ \"players\": [] }");
            string reset = game.Run("Boss: /loadconfig", "Ann: hello", "Ann: /spawn");
            Assert.Contains("[to all] Ann: hello", reset);
            Assert.Contains("Teleporting to Spawn!", reset);
        }

        /// <summary>
        /// After a reload, warn and mute must land on the named player and not on the admin who
        /// issues them. The warned player shows one warning, while the admin's own info shows none
        /// and unmuted.
        /// </summary>
        [Fact]
        public void WarnAndMuteReachTheNamedPlayerAfterTheRecordsAreReloaded()
        {
            using Game game = Joined();
            string said = game.Run("Boss: /loadconfig", "Ann: /sethome shed", "Boss: /sethome hall", "Boss: /warn Ann", "Boss: /mute Ann", "Ann: hello", "Boss: /pinfo Ann");
            Assert.Contains("[to Ann] You try to speak but no words come out.", said);
            Assert.Contains("Name: Ann", said);
            Assert.Contains("Warnings: 1", said);
            string own = game.Run("Boss: /myinfo");
            Assert.Contains("Warnings: 0", own);
            Assert.Contains("Muted: False", own);
        }

        /// <summary>
        /// A plain player's rule add changes nothing and only gets the empty-list reply. Rule
        /// numbers count from 1, so 3 is out of range for two rules. Removing rule 1 moves the
        /// remaining rule up to number 1.
        /// </summary>
        [Fact]
        public void RulesAreAddedListedAndRemoved()
        {
            using Game game = Joined();
            Assert.Contains("No rules to display.", game.Run("Ann: /rules add Be mean"));
            Assert.Contains("Please type a rule.", game.Run("Boss: /rules add"));
            game.Run("Boss: /rules add Be nice", "Boss: /rules add No griefing");
            Assert.Contains("Please type the rule number", game.Run("Boss: /rules remove 3"));
            Assert.Contains("Removed rule: Be nice", game.Run("Boss: /rules remove 1"));
            Assert.Contains("1: </strong>No griefing", game.Run("Ann: /rules"));
        }

        /// <summary>
        /// Deop lowers an admin to suplayer. With no name it demotes the caller, who then lacks
        /// controlserver and is refused when deopping anyone else.
        /// </summary>
        [Fact]
        public void DeopMakesAnAdminAPlainPlayer()
        {
            using Game game = Joined();
            game.Run("join Cid admin", "Boss: /deop Cid");
            Assert.Contains("role suplayer", game.Run("show Cid"));
            Assert.Contains("Ghost doesn't exist.", game.Run("Boss: /deop Ghost"));
            Assert.Contains("demoted to a regular player by yourself", game.Run("Boss: /deop"));
            Assert.Contains("privilege controlserver", game.Run("Boss: /deop Ann"));
        }

        /// <summary>
        /// Save and backup hand their work to the server console as /autosavenow and /genbackup.
        /// </summary>
        [Fact]
        public void SaveAndBackupReachTheConsole()
        {
            using Game game = Joined();
            Assert.Contains("[console] /autosavenow", game.Run("Boss: /save"));
            Assert.Contains("[console] /genbackup", game.Run("Boss: /backup"));
        }

        /// <summary>
        /// Homes survive a restart, and Open starts a new run in which homes, warps, rules and
        /// warnings are all read back. enableHomes set to false on disk still leaves /homelist
        /// working after /loadconfig. After /saveconfig writes the rules into that file, the next
        /// run no longer knows /homelist. Deleting MainConfig.json while the host is stopped brings
        /// homes back in the next run with the same homes and warps, so those are kept outside that
        /// file.
        /// </summary>
        [Fact]
        public void ConfigAndDataOutliveRestartsAndNewRuns()
        {
            using Game game = Joined();
            game.Run("Ann: /sethome base", "Boss: /setwarp market", "Boss: /rules add Be nice", "Boss: /warn Ann", "restart");
            Assert.Contains("- base", game.Run("Ann: /homelist"));
            game.Open();
            string said = game.Run("join Ann", "Ann: /homelist", "Ann: /warplist", "Ann: /rules", "Ann: /myinfo");
            Assert.Contains("- base", said);
            Assert.Contains("- market", said);
            Assert.Contains("Be nice", said);
            Assert.Contains("Warnings: 1", said);
            string file = game.ConfigFile("MineNo\\default\\MainConfig.json");
            JObject config = JObject.Parse(File.ReadAllText(file));
            config["enableHomes"] = false;
            File.WriteAllText(file, config.ToString());
            Assert.Contains("- base", game.Run("Boss: /loadconfig", "Ann: /homelist"));
            game.Run("Boss: /rules add Be kind", "Boss: /saveconfig");
            Assert.Contains("Be kind", File.ReadAllText(file));
            game.Open();
            Assert.Contains("Unknown command /homelist", game.Run("Ann: /homelist"));
            game.Host.Stop();
            File.Delete(file);
            game.Open();
            string kept = game.Run("Ann: /homelist", "Ann: /warplist");
            Assert.Contains("- base", kept);
            Assert.Contains("- market", kept);
        }

        /// <summary>
        /// With a one-second interval, 1.2 seconds of game time is enough for at least one
        /// broadcast.
        /// </summary>
        [Fact]
        public void TheRepeatingMessageComesByGameTick()
        {
            using Game game = Joined("{ \"enableRepeatingMsg\": true, \"repeatingMsgIntervalSec\": 1, \"repeatingMsg\": \"Vote today\" }");
            Assert.Contains("[to all] Vote today", game.Run("wait 1.2"));
        }

        /// <summary>
        /// Placing and breaking are logged but use is not, giving exactly two entries in the day's
        /// log, whose file name carries the yyyy-MM-dd date. The placing entry starts with its
        /// action tag, and the breaking entry ends with the coordinates, the player and the block.
        /// </summary>
        [Fact]
        public void BlockLogsRecordBreakingAndPlacing()
        {
            using Game game = Joined("{ \"enableBlockLogs\": true }");
            game.Run("Ann place 2047 11 2047 game:chest-east", "Ann break 2047 11 2047", "Ann use 2047 11 2047");
            string[] log = JObject.Parse(File.ReadAllText(game.ConfigFile("MineNo\\default\\logs\\" + DateTime.Now.ToString("yyyy'-'MM'-'dd") + "_Blocklog.json")))["blockLog"].Select(l => (string)l).ToArray();
            Assert.Equal(2, log.Length);
            Assert.StartsWith("[PLACED]", log[0]);
            Assert.EndsWith("X:2047 Y:11 Z:2047 Ann [1]Chest", log[1]);
        }

        /// <summary>
        /// Only the one name the mod checks for is announced on joining; any other name is not.
        /// </summary>
        [Fact]
        public void TheModAuthorIsAnnounced()
        {
            using Game game = Joined();
            Assert.Contains("Mod author Eldemex has joined the server!", game.Run("join Eldemex"));
            Assert.DoesNotContain("Mod author", game.Run("join Fay"));
        }
    }
}
