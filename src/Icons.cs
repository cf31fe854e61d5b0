/*
 * Loads the status effect sprites from PNG files embedded in the plugin assembly. Every property
 * calls Load first, so the first access to any icon decodes all eight files and later accesses
 * return the cached sprites. _loaded is set before loading starts, so a file that isn't found or
 * fails to load leaves its sprite null for the whole session.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace TZPPlus {
    internal static class Icons {
        static bool _loaded;
        static Sprite _frame, _reduction, _rush, _slippery, _dizzy, _overdose, _lethal, _withdrawal;

        internal static Sprite Frame { get { Load(); return _frame; } }
        internal static Sprite Reduction { get { Load(); return _reduction; } }
        internal static Sprite Rush { get { Load(); return _rush; } }
        internal static Sprite Slippery { get { Load(); return _slippery; } }
        internal static Sprite Dizzy { get { Load(); return _dizzy; } }
        internal static Sprite Overdose { get { Load(); return _overdose; } }
        internal static Sprite LethalDose { get { Load(); return _lethal; } }
        internal static Sprite Withdrawal { get { Load(); return _withdrawal; } }

        static void Load() {
            if (_loaded) return;
            _loaded = true;
            _frame = Sprite("BuffFrame.png");
            _reduction = Sprite("TZP_Buff.png");
            _rush = Sprite("TZPRush_Buff.png");
            _slippery = Sprite("Slippery_Debuff.png");
            _dizzy = Sprite("Dizzy_Debuff.png");
            _overdose = Sprite("Overdose_Debuff.png");
            _lethal = Sprite("LethalDose_Debuff.png");
            _withdrawal = Sprite("Withdrawal_Debuff.png");
        }

        static Sprite Sprite(string file) {
            try {
                var assembly = typeof(Icons).Assembly;
                foreach (var name in assembly.GetManifestResourceNames()) {
                    // Manifest resource names carry a namespace and folder prefix, so files are
                    // matched by suffix. The first match wins.
                    if (!name.EndsWith(file)) continue;
                    using var stream = assembly.GetManifestResourceStream(name);
                    var bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    // The 2x2 size is only a starting size: LoadImage resizes the texture to the
                    // PNG's real size, and the sprite rect then covers that size. The last
                    // argument asks for mipmaps, which trilinear filtering uses when the icon is
                    // drawn smaller.
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                    tex.LoadImage(bytes);
                    tex.wrapMode = TextureWrapMode.Clamp;
                    tex.filterMode = FilterMode.Trilinear;
                    return UnityEngine.Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                }
            } catch (System.Exception e) { Plugin.Log.LogWarning("Icon " + file + ": " + e.Message); }
            return null;
        }
    }
}
