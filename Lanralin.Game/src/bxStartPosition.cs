using Microsoft.Xna.Framework;

namespace Lanralin.Game
{
    /// <summary>
    /// Where a bike starts on a map, and the way it faces.
    /// </summary>
    public class bxStartPosition
    {
        public readonly Vector3 Position;
        public readonly float Rotation;

        public bxStartPosition(Vector3 position, float rotation)
        {
            Position = position;
            Rotation = rotation;
        }
    }
}
