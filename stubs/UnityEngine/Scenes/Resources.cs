// Stand-in for Unity's Resources: reads the files under Resources/ beside the game's build output:
// AudioClip from .wav (length from its header), Sprite from .png, Material from .mat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>The Resources folder; by default the one beside the running program.</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();

        static readonly (Type type, string ext)[] Kinds =
        {
            (typeof(AudioClip), ".wav"), (typeof(Sprite), ".png"), (typeof(Material), ".mat"),
        };

        public static T Load<T>(string path) where T : Object
        {
            string ext = Kinds.FirstOrDefault(k => k.type == typeof(T)).ext;
            // Types other than the three in Kinds give null here, while Unity's Resources.Load can
            // return any asset type.
            if (ext == null) return null;
            string file = Path.Combine(Root, path + ext);
            return File.Exists(file) ? (T)LoadFile(file) : null;
        }

        public static T[] LoadAll<T>(string folder) where T : Object
        {
            string ext = Kinds.FirstOrDefault(k => k.type == typeof(T)).ext;
            string dir = Path.Combine(Root, folder);
            if (ext == null || !Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*" + ext, SearchOption.AllDirectories)
                .OrderBy(f => f, StringComparer.Ordinal).Select(f => (T)LoadFile(f)).ToArray();
        }

        static Object LoadFile(string file)
        {
            if (Loaded.TryGetValue(file, out Object cached)) return cached;
            string name = Path.GetFileNameWithoutExtension(file);
            Object asset;
            switch (Path.GetExtension(file))
            {
                case ".wav":
                    byte[] header = File.ReadAllBytes(file);
                    int channels = BitConverter.ToInt16(header, 22);
                    int rate = BitConverter.ToInt32(header, 24);
                    int bits = BitConverter.ToInt16(header, 34);
                    int dataBytes = BitConverter.ToInt32(header, 40);
                    asset = AudioClip.Create(name, dataBytes / Math.Max(1, channels * bits / 8), channels, rate, false);
                    break;
                case ".png":
                    // Every sprite keeps the one-unit default size; Unity sizes a sprite from its
                    // texture's pixels and pixels-per-unit.
                    asset = new Sprite { name = name };
                    break;
                default:
                    asset = new Material(name);
                    break;
            }
            Loaded[file] = asset;
            return asset;
        }
    }
}
