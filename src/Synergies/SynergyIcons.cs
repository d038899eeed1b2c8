namespace Fatty.Synergies
{
    using System.IO;
    using System.Reflection;
    using HarmonyLib;
    using UnityEngine;

    /// <summary>
    /// Builds a status-bar icon for each synergy at runtime: a colored disc with a geometric
    /// emblem painted in the center and a thin gold ring, on an opaque dark background.
    /// </summary>
    public static class SynergyIcons
    {
        // 64 px per side.
        const int Size = 64;

        private enum Emblem
        {
            Equals, Star, Wave, Tree, Rune, Blade, Horn, Hook, Bubbles
        }

        static readonly Color BackgroundColor = new Color(0.05f, 0.05f, 0.06f, 1f);
        static readonly Color Gold = new Color(0.82f, 0.66f, 0.22f, 1f);
        static readonly Color GoldLight = new Color(1f, 0.90f, 0.45f, 1f);


        // UnityEngine.ImageConversion.LoadImage is looked up via reflection and cached here.
        static MethodInfo _loadImage;

        /// <summary>
        /// Per-synergy icon: prefers an embedded '&lt;baseName&gt;.png' resource (e.g. "BalancedDiet.png"),
        /// falling back to a procedurally drawn colored disc when the resource is absent or unreadable.
        /// Transparent pixels of the loaded artwork are flattened against BackgroundColor.
        /// </summary>
        public static Sprite Resolve(string baseName, System.Func<Sprite> proceduralFallback)
        {
            try
            {
                Sprite loaded = LoadEmbedded(baseName);
                if (loaded != null) return loaded;
            }
            catch (System.Exception ex)
            {
                FattyPlugin.Instance.Log.LogWarning($"Fatty: could not load embedded icon '{baseName}': {ex.Message}");
            }
            try
            {
                return proceduralFallback != null ? proceduralFallback() : null;
            }
            catch (System.Exception ex)
            {
                FattyPlugin.Instance.Log.LogWarning($"Fatty: could not draw fallback icon '{baseName}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Loads this mod's embedded '&lt;baseName&gt;.png' (matched by name suffix, since embedded
        /// resource names are namespace prefixed). Returns null when no such resource loads.
        /// </summary>
        private static Sprite LoadEmbedded(string baseName)
        {
            System.Reflection.Assembly asm = typeof(SynergyIcons).Assembly;
            string suffix = "." + baseName + ".png";
            foreach (string name in asm.GetManifestResourceNames())
            {
                if (!name.EndsWith(suffix, System.StringComparison.OrdinalIgnoreCase)) continue;
                using (System.IO.Stream stream = asm.GetManifestResourceStream(name))
                {
                    if (stream == null) continue;
                    using (System.IO.MemoryStream buffer = new System.IO.MemoryStream())
                    {
                        stream.CopyTo(buffer);
                        byte[] png = buffer.ToArray();
                        Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        tex.wrapMode = TextureWrapMode.Clamp;
                        tex.filterMode = FilterMode.Bilinear;
                        tex.name = "Fatty_" + baseName;
                        if (!LoadPng(tex, png)) { Object.Destroy(tex); return null; }
                        FlattenAlpha(tex, BackgroundColor);
                        return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                            new Vector2(0.5f, 0.5f), 100f);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uploads PNG bytes to the texture via ImageConversion.LoadImage (reflection, see field note).
        /// Returns false when the method is unavailable or the load fails.
        /// </summary>
        private static bool LoadPng(Texture2D tex, byte[] data)
        {
            if (_loadImage == null)
            {
                System.Type convType = AccessTools.TypeByName("UnityEngine.ImageConversion");
                _loadImage = convType != null
                    ? AccessTools.Method(convType, "LoadImage", new System.Type[] { typeof(Texture2D), typeof(byte[]) })
                    : null;
            }
            if (_loadImage == null) return false;
            object ret = _loadImage.Invoke(null, new object[] { tex, data });
            return ret is bool && (bool)ret;
        }

        /// <summary>
        /// Blends every pixel over <paramref name="bg"/> by its alpha and makes the result opaque.
        /// </summary>
        private static void FlattenAlpha(Texture2D tex, Color bg)
        {
            Color[] px = tex.GetPixels();
            for (int i = 0; i < px.Length; i++)
            {
                Color p = px[i];
                float a = p.a;
                px[i] = new Color(
                    p.r * a + bg.r * (1f - a),
                    p.g * a + bg.g * (1f - a),
                    p.b * a + bg.b * (1f - a),
                    1f);
            }
            tex.SetPixels(px);
            tex.Apply(false, false);
        }

        public static Sprite BalancedDiet()
        {
            return Build(new Color(0.34f, 0.68f, 0.32f), Emblem.Equals);
        }

        public static Sprite SugarRush()
        {
            return Build(new Color(0.88f, 0.36f, 0.66f), Emblem.Star);
        }

        public static Sprite Fisherman()
        {
            return Build(new Color(0.24f, 0.55f, 0.85f), Emblem.Wave);
        }

        public static Sprite Lumberjack()
        {
            return Build(new Color(0.70f, 0.45f, 0.22f), Emblem.Tree);
        }

        public static Sprite ArcaneDraught()
        {
            return Build(new Color(0.45f, 0.35f, 0.78f), Emblem.Rune);
        }

        public static Sprite WarriorsDraught()
        {
            return Build(new Color(0.72f, 0.24f, 0.22f), Emblem.Blade);
        }

        public static Sprite RevelersDraught()
        {
            return Build(new Color(0.85f, 0.62f, 0.20f), Emblem.Horn);
        }

        public static Sprite SeafarersDraught()
        {
            return Build(new Color(0.20f, 0.62f, 0.62f), Emblem.Hook);
        }

        public static Sprite Drunk()
        {
            return Build(new Color(0.58f, 0.44f, 0.68f), Emblem.Bubbles);
        }

        /// <summary>
        /// Draws dark-slate backdrop → soft radial plate (light center → base rim) → thin gold ring →
        /// geometric emblem mark. This is the fallback when a bundled PNG is missing/unreadable.
        /// </summary>
        private static Sprite Build(Color baseColor, Emblem emblem)
        {
            Texture2D tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "Fatty_SynergyIcon";

            Color[] pixels = new Color[Size * Size];
            float center = (Size - 1) / 2f;
            float maxR = Size * 0.5f * 0.94f;   // leave a hair of margin for the ring
            float r0 = Size * 0.5f * 0.8f;       // ring lives between r0 and maxR
            // Emblem geometry is authored in normalized units (~[-0.6, 0.6] of the plate).
            Color blobLight = Color.Lerp(baseColor, Color.white, 0.30f);

            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    float dx = x - center;
                    float dy = y - center;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);

                    Color c;
                    if (dist > maxR)
                    {
                        c = BackgroundColor;          // dark slate, reads on both parchment and stone
                    }
                    else if (dist > r0)
                    {
                        c = Gold;                      // gold border
                    }
                    else
                    {
                        // Plate: soft radial gradient (light center → base rim).
                        float t = Mathf.Clamp01(dist / r0);
                        c = Color.Lerp(blobLight, baseColor, t);

                        float nx = dx / r0;
                        float ny = dy / r0;
                        if (InEmblem(emblem, nx, ny))
                            c = GoldLight;             // icon glyph in the center
                    }

                    // Blend the outermost pixel of the ring into the background for a smooth edge.
                    if (dist > maxR - 1f && dist <= maxR)
                        c = Color.Lerp(BackgroundColor, c, Mathf.Clamp01(maxR - dist));
                    c.a = 1f;

                    pixels[y * Size + x] = c;
                }
            }

            tex.SetPixels(pixels);
            tex.Apply(false, false);

            return Sprite.Create(tex, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>Positive-space emblem in normalized plate coordinates.</summary>
        private static bool InEmblem(Emblem emblem, float nx, float ny)
        {
            switch (emblem)
            {
                case Emblem.Equals:
                {
                    bool barH = Mathf.Abs(nx) < 0.52f;
                    return barH && (Between(ny, 0.14f, 0.32f) || Between(ny, -0.32f, -0.14f));
                }
                case Emblem.Star:
                {
                    bool vert = Mathf.Abs(nx) < 0.14f && Mathf.Abs(ny) < 0.58f;
                    bool horz = Mathf.Abs(ny) < 0.14f && Mathf.Abs(nx) < 0.58f;
                    return vert || horz;
                }
                case Emblem.Wave:
                {
                    if (Mathf.Abs(nx) > 0.62f) return false;
                    float f = 0.26f * Mathf.Sin(nx * Mathf.PI * 2f);
                    return Mathf.Abs(ny - f) < 0.11f;
                }
                case Emblem.Tree:
                {
                    // Triangular crown + trunk, authored top-down; texture rows start at the bottom.
                    ny = -ny;
                    const float top = -0.50f;
                    const float bot = 0.30f;
                    if (Between(ny, top, bot))
                    {
                        float tHalf = 0.55f * ((ny - top) / (bot - top));
                        if (Mathf.Abs(nx) <= tHalf) return true;
                    }
                    return Mathf.Abs(nx) < 0.10f && Between(ny, 0.30f, 0.52f);
                }
                case Emblem.Rune:
                {
                    // Vertical stave with two diagonal strokes.
                    if (Mathf.Abs(nx) < 0.10f && Mathf.Abs(ny) < 0.55f) return true;
                    if (Between(ny, -0.42f, -0.02f) && Mathf.Abs(nx - ((ny + 0.42f) * 0.95f)) < 0.11f) return true;
                    if (Between(ny, 0.02f, 0.42f) && Mathf.Abs(nx + ((0.42f - ny) * 0.95f)) < 0.11f) return true;
                    return false;
                }
                case Emblem.Blade:
                {
                    if (Mathf.Abs(nx) < 0.11f && Between(ny, -0.55f, 0.30f)) return true;
                    if (Mathf.Abs(nx) < 0.36f && Between(ny, 0.30f, 0.40f)) return true;
                    return Mathf.Abs(nx) < 0.08f && Between(ny, 0.40f, 0.56f);
                }
                case Emblem.Horn:
                {
                    bool xr = Between(nx, -0.55f, 0.45f);
                    if (!xr) return false;
                    float t = (nx + 0.55f) / (0.45f + 0.55f);
                    float halfW = Mathf.Lerp(0.04f, 0.30f, t);
                    float center = Mathf.Lerp(0.28f, -0.10f, t);
                    return Mathf.Abs(ny - center) < halfW;
                }
                case Emblem.Hook:
                {
                    bool stem = Mathf.Abs(nx - 0.18f) < 0.10f && Between(ny, -0.52f, 0.12f);
                    if (stem) return true;
                    const float cx = 0.02f;
                    const float cy = 0.20f;
                    const float rad = 0.24f;
                    float d = Mathf.Sqrt((nx - cx) * (nx - cx) + (ny - cy) * (ny - cy));
                    return Mathf.Abs(d - rad) < 0.10f && ny > 0.06f;
                }
                case Emblem.Bubbles:
                {
                    if (InCircle(nx, ny, -0.20f, 0.22f, 0.20f)) return true;
                    if (InCircle(nx, ny, 0.18f, -0.02f, 0.16f)) return true;
                    return InCircle(nx, ny, -0.06f, -0.34f, 0.12f);
                }
                default:
                    return false;
            }
        }

        private static bool InCircle(float nx, float ny, float cx, float cy, float r)
        {
            float dx = nx - cx;
            float dy = ny - cy;
            return dx * dx + dy * dy < r * r;
        }

        private static bool Between(float v, float lo, float hi)
        {
            return v >= lo && v <= hi;
        }
    }
}
