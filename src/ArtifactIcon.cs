/*
 * Paints a 128×128 roulette wheel pixel by pixel into a new texture and wraps it in a sprite. The
 * selected flag picks one of two four-color palettes. Each pixel's distance from the center picks
 * a concentric band: hub, hub rim, channel, pocket ring, outer rim or margin. Inside the pocket
 * ring, the pixel's angle picks one of twelve alternating pockets. Each call builds a new texture
 * and sprite.
 */
using UnityEngine;

namespace ItemRoulettePatcher
{
    /// <summary>
    /// Builds the artifact's icon at runtime: a roulette wheel in gold, red and black when
    /// selected, and the same wheel in greys when deselected.
    /// </summary>
    internal static class ArtifactIcon
    {
        private const int Size = 128;
        private const int Pockets = 12;

        public static Sprite Create(bool selected)
        {
            Color field = selected ? new Color(0.13f, 0.10f, 0.06f) : new Color(0.15f, 0.15f, 0.15f);
            Color rim = selected ? new Color(1.00f, 0.82f, 0.28f) : new Color(0.46f, 0.46f, 0.46f);
            Color bead = selected ? new Color(0.78f, 0.12f, 0.12f) : new Color(0.30f, 0.30f, 0.30f);
            Color wheel = selected ? new Color(0.07f, 0.07f, 0.07f) : new Color(0.10f, 0.10f, 0.10f);
            var texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false)
            {
                name = selected ? "ItemRoulettePatcherArtifactOn" : "ItemRoulettePatcherArtifactOff",
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.HideAndDontSave,
            };
            var pixels = new Color[Size * Size];
            float center = Size * 0.5f;
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    // Coordinates are measured from pixel centers and scaled so the inscribed
                    // circle has radius 1; the corners reach about 1.4, which puts them in the
                    // margin band.
                    float dx = (x + 0.5f - center) / center;
                    float dy = (y + 0.5f - center) / center;
                    float r = Mathf.Sqrt((dx * dx) + (dy * dy));
                    float angle = Mathf.Atan2(dy, dx);
                    Color c;
                    if (r < 0.15f)
                    {
                        c = wheel; // hub
                    }
                    else if (r < 0.30f)
                    {
                        c = rim; // rim around the hub
                    }
                    else if (r < 0.40f)
                    {
                        c = wheel; // channel
                    }
                    else if (r < 0.82f)
                    {
                        // The angle is shifted from (-π, π] to (0, 2π] and split into 12 sectors
                        // of 30 degrees each; the final % sends the one value at exactly π back to
                        // sector 0. Example: x=110, y=64 gives dx≈0.727 and angle≈0.01, so
                        // (π+0.01)/2π·12≈6.02, which is pocket 6, even, so the bead color.
                        int pocket = Mathf.FloorToInt(((angle + Mathf.PI) / (Mathf.PI * 2f)) * Pockets) % Pockets;
                        c = pocket % 2 == 0 ? bead : wheel; // wheel pockets
                    }
                    else if (r < 0.97f)
                    {
                        c = rim; // outer rim
                    }
                    else
                    {
                        c = field; // margin outside the wheel
                    }
                    c.a = 1f;
                    pixels[(y * Size) + x] = c;
                }
            }
            texture.SetPixels(pixels);
            // Uploads the pixels without generating mipmaps and leaves the texture readable on the
            // CPU.
            texture.Apply(false, false);
            var sprite = Sprite.Create(texture, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f), 100f);
            sprite.hideFlags = HideFlags.HideAndDontSave;
            return sprite;
        }
    }
}
