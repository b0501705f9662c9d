using Microsoft.Xna.Framework;

namespace Lanralin.Engine
{
    /// <summary>
    /// A perspective camera placed by a position and a point it looks at.
    /// </summary>
    public class bxFPSCamera
    {
        public Matrix viewMatrix;
        public Matrix projectionMatrix;

        /// <summary>
        /// Near and far planes wide enough for the largest maze.
        /// </summary>
        private const float nearPlane = 1.0f;
        public float FarPlane = 20000.0f;

        private Vector3 up;
        private Vector3 position;
        private Vector3 target;

        /// <summary>
        /// The camera starts at the origin looking along yaw and pitch (radians) until LookAt
        /// places it.
        /// </summary>
        public bxFPSCamera(bxScreen inScreen, float inAspectRatio, Vector3 inUp, float inFieldOfView, float inYaw, float inPitch)
        {
            up = inUp;
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(inFieldOfView), inAspectRatio, nearPlane, FarPlane);
            LookAt(Vector3.Zero, Vector3.Transform(Vector3.Forward, Matrix.CreateFromYawPitchRoll(inYaw, inPitch, 0)));
        }

        /// <summary>
        /// Setting the position rebuilds the view toward the last target.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                LookAt(value, target);
            }
        }

        public void LookAt(Vector3 inPosition, Vector3 inTarget)
        {
            position = inPosition;
            target = inTarget;
            viewMatrix = Matrix.CreateLookAt(position, target, up);
        }

        /// <summary>
        /// Keeps the position and turns to the target.
        /// </summary>
        public void LookAt(Vector3 inTarget)
        {
            LookAt(position, inTarget);
        }
    }
}
