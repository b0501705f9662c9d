// Stand-in for the deferred renderer's light, which that renderer's shadow pass reads.
using Microsoft.Xna.Framework;

namespace Lanralin.Engine
{
    public class bxDeferredLight
    {
        public Matrix View;
        public Matrix Projection;
    }
}
