/*
 * The base for anything a scene updates and the render manager draws. Its virtuals do nothing
 * until a subclass overrides them. It culls counter-clockwise faces, uses default depth and blends
 * opaque.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Engine
{
    /// <summary>
    /// Something a scene updates and the render manager draws.
    /// </summary>
    public class bxRenderable
    {
        public RasterizerState rasterizerState = RasterizerState.CullCounterClockwise;
        public DepthStencilState depthStencilState = DepthStencilState.Default;
        public BlendState blendState = BlendState.Opaque;

        public virtual void RenderGeometry(ref bxFPSCamera inCamera)
        {
        }

        public virtual void RenderShadows(bxDeferredLight inLight)
        {
        }

        public virtual void Update()
        {
        }
    }
}
