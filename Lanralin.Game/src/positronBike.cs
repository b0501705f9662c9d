/*
 * Holds the fixed stats of the selectable bikes. The constructor keeps each raw rating truncated
 * to an int and turns it into a float tuning value. The static Bikes table builds four presets
 * when the class is first used, and Colors holds eight float values.
 */
using System;

namespace Lanralin.Game
{
    public class positronBike {
        public readonly string Name;
        public readonly string Filename;
        public readonly float Speed;
        public readonly float Boost;
        public readonly float Turning;
        public readonly int iSpeed;
        public readonly int iBoost;
        public readonly int iTurning;
        public readonly float Top;

        public positronBike(string name, string filename, float speed, float boost, float turning, float top) {
            Name = name;
            Filename = filename;
            // The int cast drops any fraction, so a rating of 2.7 would be stored as 2.
            iSpeed = (int)speed;
            iBoost = (int)boost;
            iTurning = (int)turning;
            Top = top;
            // Linear mapping where rating 0 gives 0.15 and each point adds 0.05, so rating 3 gives
            // 0.3. Boost uses the same mapping.
            Speed = (0.6f + 0.2f * speed) * 0.25f;
            Boost = (0.6f + 0.2f * boost) * 0.25f;
            // Each extra turning point doubles the result: rating 3 gives (pi/2) / (1000/30 * 2) ≈
            // 0.0236, and rating 1 gives (pi/2) / (1000/30 * 8) ≈ 0.0059.
            Turning = (float)(Math.PI / 2) / (1000f / 30f * (float)Math.Pow(2, 4-turning));
        }

        public enum State {
            Stopped,
            Driving,
            Crashed
        }

        /// <summary>
        /// Filenames repeat, so Menu and Scorpion both use "1".
        /// </summary>
        public static positronBike[] Bikes = new positronBike[] { new positronBike("Menu", "1", 0, 1, 3, 12.55f), new positronBike("Eagle", "2", 1, 3, 3, 12.55f), new positronBike("Scorpion", "1", 2, 2, 2, 11.68f), new positronBike("Dragon", "3", 3, 1, 1, 11.89f) };
        public static float[] Colors = new float[] { 0, 21f, 47f, 90f, 165f, 190, 272f, 317f };
    }
}
