/*
 * Describes named camera presets. Each instance stores read-only placement values (distance,
 * height, offset), a matching set of target values, and a lerpMultAdd factor. The static cameras
 * table holds seven presets that are built once and read through their fields.
 */
using Lanralin.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Lanralin.Game
{
    public class positronCamera {
        public readonly string name;
        public readonly float distance;
        public readonly float offset;
        public readonly float height;
        public readonly float lerpMultAdd;
        public readonly float targetDistance;
        public readonly float targetHeight;
        public readonly float targetOffset;

        /// <summary>
        /// Parameter order is distance, height, offset, while the fields are declared as distance,
        /// offset, height. The table entries follow the parameter order.
        /// </summary>
        public positronCamera(string inName, float inDistance, float inHeight, float inOffset, float inLerpMultAdd, float inTargetDistance, float inTargetHeight, float inTargetOffset) {
            name = inName;
            distance = inDistance;
            offset = inOffset;
            height = inHeight;
            lerpMultAdd = inLerpMultAdd;

            targetDistance = inTargetDistance;
            targetHeight = inTargetHeight;
            targetOffset = inTargetOffset;
        }

        /// <summary>
        /// Only firstperson has a positive distance and a nonzero targetHeight, and its lerpMultAdd
        /// of 0.05 is the largest. The crashed entry has the smallest lerpMultAdd, 0.00025, and the
        /// only negative targetOffset.
        /// </summary>
        public static positronCamera[] cameras = new positronCamera[] {
            new positronCamera("crashed", -15f, 40f, 4f, 0.00025f, 15f, 0f, -4f),
            new positronCamera("default", -60f, 40f, 4f, 0.001f, 80f, 0f, 0f),
            new positronCamera("close", -30f, 20f, 1f, 0.001f, 80f, 0f, 0f),
            new positronCamera("firstperson", 7f, 9f, 0f, 0.05f, 80f, 9f, 0f),
            new positronCamera("topdown", -30f, 240f, 12f, 0.002f, 30f, 0f, 12f),
            new positronCamera("overview", -100f, 500f, 22f, 0.002f, 100f, 0f, 22f),
            new positronCamera("far", -120f, 80f, 8f, 0.0015f, 160f, 0f, 0f)
        };
    }
}
