using Microsoft.Xna.Framework;
using Lanralin.Engine;

namespace Lanralin.Game
{
    /// <summary>
    /// Shared game helpers: the segment test both collision checks rest on, and the sky colour.
    /// </summary>
    public static class Positron
    {
        public static Color SkyColour;

        private static bxHSB hsbSky = new bxHSB(0, 0.6f, 0.15f);

        /// <summary>
        /// True when segment a1-a2 crosses segment b1-b2; ends that touch count. Parallel
        /// segments, collinear ones included, never cross.
        /// </summary>
        public static bool Intersects(ref Vector2 a1, ref Vector2 a2, ref Vector2 b1, ref Vector2 b2)
        {
            Vector2 a = a2 - a1;
            Vector2 b = b2 - b1;
            float cross = a.X * b.Y - a.Y * b.X;

            if (cross == 0)
                return false;

            // The crossing point is a1 + a * t = b1 + b * u; both must lie within 0..1.
            Vector2 c = b1 - a1;
            float t = (c.X * b.Y - c.Y * b.X) / cross;
            float u = (c.X * a.Y - c.Y * a.X) / cross;

            return t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }

        /// <summary>
        /// A dark sky whose hue turns once every three minutes.
        /// </summary>
        public static void UpdateSky()
        {
            hsbSky.H = (float)(bxGame.totalTime / 500.0 % 360.0);
            SkyColour = hsbSky.Color;
        }
    }
}
