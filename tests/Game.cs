using System;
using System.IO;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Host;

namespace Tests
{
    /// <summary>The four parts started on a fresh world in a folder of its own, as the example starts them; Run carries out typed lines and returns what they printed.</summary>
    public sealed class Game : IDisposable
    {
        /// <summary>
        /// A fresh Guid per game keeps the worlds and config files of parallel tests apart. Dispose
        /// deletes the whole folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "vsmods-" + Guid.NewGuid().ToString("N"));
        public GameHost Host;
        private readonly EnumAppSide side;
        /// <summary>
        /// One writer outlives every Open, so Run keeps slicing the same text across restarts.
        /// </summary>
        private readonly StringWriter output = new StringWriter();

        /// <summary>mainConfig and critterConfig, where given, are written as the files of 004 and 002 before the start.</summary>
        public Game(EnumAppSide side = EnumAppSide.Server, string mainConfig = null, string critterConfig = null)
        {
            this.side = side;
            Directory.CreateDirectory(Path.Combine(Folder, "ModConfig"));
            // Files are written before Open so the mods read them on their first start.
            if (mainConfig != null) File.WriteAllText(ConfigFile("MineNo\\default\\MainConfig.json"), mainConfig);
            if (critterConfig != null) File.WriteAllText(ConfigFile("CrittersPackageConfig.json"), critterConfig);
            Open();
        }

        public string ConfigFile(string name) => Path.Combine(Folder, "ModConfig", name);

        /// <summary>Stops the running game and starts a new one on the same data folder.</summary>
        public void Open()
        {
            // Host is null on the first call from the constructor.
            Host?.Stop();
            Host = new GameHost(Folder, side) { Out = output };
            Host.Start();
        }

        public string Run(params string[] lines)
        {
            // Slicing from the length before the lines returns only what they printed.
            int start = output.GetStringBuilder().Length;
            foreach (string line in lines) Host.Execute(line);
            return output.ToString().Substring(start);
        }

        public T Entity<T>(int x, int y, int z) where T : BlockEntity => Host.GetBlockEntity<T>(new BlockPos(x, y, z));

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
