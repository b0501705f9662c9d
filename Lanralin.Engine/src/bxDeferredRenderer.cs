// Stand-in for the deferred renderer: its HLSL effects cannot be compiled on these machines, so
// nothing loads them and they stay null. They are read only when the render manager's type is
// deferred, which this game never sets.
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Engine
{
    public class bxDeferredRenderer
    {
        public static Effect fxDeferredRenderBuffers;
        public static Effect fxSpotLightShadowSM;
    }
}
