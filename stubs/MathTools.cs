// Stand-in for the Vintage Story game's API (MathTools, Datastructures, Util, Config), written from the four parts' calls. It is not the game.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Vintagestory.API.MathTools
{
    /// <summary>
    /// Here BlockPos is a positional record whose coordinates cannot change after creation, unlike
    /// the game's BlockPos class, whose X, Y and Z fields can be set in place.
    /// </summary>
    public record BlockPos(int X, int Y, int Z)
    {
        public BlockPos AddCopy(BlockFacing facing) => new BlockPos(X + facing.dx, Y + facing.dy, Z + facing.dz);
        public override string ToString() => $"{X} {Y} {Z}";
    }

    public class BlockFacing
    {
        public static readonly BlockFacing NORTH = new BlockFacing(0, "north", 0, 0, -1);
        public static readonly BlockFacing EAST = new BlockFacing(1, "east", 1, 0, 0);
        public static readonly BlockFacing SOUTH = new BlockFacing(2, "south", 0, 0, 1);
        public static readonly BlockFacing WEST = new BlockFacing(3, "west", -1, 0, 0);
        public static readonly BlockFacing UP = new BlockFacing(4, "up", 0, 1, 0);
        public static readonly BlockFacing DOWN = new BlockFacing(5, "down", 0, -1, 0);
        public static readonly BlockFacing[] ALLFACES = { NORTH, EAST, SOUTH, WEST, UP, DOWN };

        public readonly int Index;
        public readonly string Code;
        internal readonly int dx, dy, dz;
        private BlockFacing(int index, string code, int dx, int dy, int dz) { Index = index; Code = code; this.dx = dx; this.dy = dy; this.dz = dz; }

        public BlockFacing Opposite => ALLFACES[Index < 4 ? (Index + 2) % 4 : 9 - Index];
        /// <summary>Turned clockwise seen from above: north, east, south, west; up and down stay.</summary>
        public BlockFacing GetCW() => Index < 4 ? ALLFACES[(Index + 1) % 4] : this;
        public BlockFacing GetCCW() => Index < 4 ? ALLFACES[(Index + 3) % 4] : this;
    }

    public record Vec3d(double X, double Y, double Z);
    public record Vec3f(float X, float Y, float Z);

    public record Cuboidf(float X1, float Y1, float Z1, float X2, float Y2, float Z2)
    {
        /// <summary>The box turned by the given degrees about X, then Y, then Z around the origin, as the axis-aligned box of its turned corners.</summary>
        public Cuboidf RotatedCopy(float degX, float degY, float degZ, Vec3d origin)
        {
            var corners = from x in new[] { X1, X2 } from y in new[] { Y1, Y2 } from z in new[] { Z1, Z2 }
                          select Turn(Turn(Turn((x - origin.X, y - origin.Y, z - origin.Z), degX, 1, 2), degY, 2, 0), degZ, 0, 1);
            double[][] turned = corners.Select(c => new[] { c.Item1 + origin.X, c.Item2 + origin.Y, c.Item3 + origin.Z }).ToArray();
            float Min(int axis) => (float)Math.Round(turned.Min(c => c[axis]), 5);
            float Max(int axis) => (float)Math.Round(turned.Max(c => c[axis]), 5);
            return new Cuboidf(Min(0), Min(1), Min(2), Max(0), Max(1), Max(2));
        }

        private static (double, double, double) Turn((double, double, double) p, float deg, int a, int b)
        {
            double[] v = { p.Item1, p.Item2, p.Item3 };
            double rad = deg * Math.PI / 180, va = v[a], vb = v[b];
            v[a] = va * Math.Cos(rad) - vb * Math.Sin(rad);
            v[b] = va * Math.Sin(rad) + vb * Math.Cos(rad);
            return (v[0], v[1], v[2]);
        }

        public override string ToString() => $"({X1} {Y1} {Z1} - {X2} {Y2} {Z2})";
    }
}

namespace Vintagestory.API.Datastructures
{
    public class BoolRef { public bool value; }

    public interface ITreeAttribute
    {
        int GetAsInt(string key, int defaultValue = 0);
        string GetAsString(string key, string defaultValue = null);
        int GetInt(string key, int defaultValue = 0);
        string GetString(string key, string defaultValue = null);
        void SetInt(string key, int value);
        void SetString(string key, string value);
        void SetBool(string key, bool value);
        float GetFloat(string key, float defaultValue = 0);
        void SetFloat(string key, float value);
    }

    /// <summary>
    /// Values here are plain boxed objects in a sorted dictionary, whereas the game's TreeAttribute
    /// holds typed attribute objects such as IntAttribute and StringAttribute.
    /// </summary>
    public class TreeAttribute : ITreeAttribute
    {
        public readonly SortedDictionary<string, object> Values = new SortedDictionary<string, object>();
        public int GetAsInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && int.TryParse(v.ToString(), out int i) ? i : defaultValue;
        public string GetAsString(string key, string defaultValue = null) => Values.TryGetValue(key, out object v) ? v.ToString() : defaultValue;
        public int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public string GetString(string key, string defaultValue = null) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public void SetInt(string key, int value) => Values[key] = value;
        public void SetString(string key, string value) => Values[key] = value;
        public void SetBool(string key, bool value) => Values[key] = value;
        public float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public void SetFloat(string key, float value) => Values[key] = value;
        public override string ToString() => string.Join("\n", Values.Select(kv => kv.Key + ": " + kv.Value));
    }

    public class JsonObject
    {
        private readonly JToken token;
        public JsonObject(JToken token) { this.token = token; }
        public JsonObject this[string key] => new JsonObject((token as JObject)?[key]);
        public bool Exists => token != null && token.Type != JTokenType.Null;
        public T[] AsArray<T>() => Exists ? token.ToObject<T[]>() : null;
        public bool AsBool(bool defaultValue = false) => Exists ? token.ToObject<bool>() : defaultValue;
        public int AsInt(int defaultValue = 0) => Exists ? token.ToObject<int>() : defaultValue;
        public string AsString(string defaultValue = null) => Exists ? token.ToString() : defaultValue;
        public override string ToString() => token?.ToString();
    }
}

namespace Vintagestory.API.Util
{
    public static class StringUtil
    {
        public static int ToInt(this string text, int defaultValue = 0) => int.TryParse(text, out int value) ? value : defaultValue;
    }
}

namespace Vintagestory.API.Config
{
    public static class Lang
    {
        /// <summary>Names by "domain:key", read from each domain's lang/en.json when the assets load.</summary>
        public static readonly ConcurrentDictionary<string, string> Entries = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// This stub takes only the key and does no formatting, unlike the game's Lang.Get, which
        /// also accepts params arguments and formats the found text with them.
        /// </summary>
        public static string Get(string key) => Entries.TryGetValue(key.Contains(':') ? key : "game:" + key, out string name) ? name : key;
    }
}
