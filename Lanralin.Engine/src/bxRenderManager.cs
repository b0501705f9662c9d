#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Lanralin.Engine
{
    /// <summary>
    /// Draws the scenes and particles. Only the shape renderer is built here: it draws straight
    /// into the back buffer through one BasicEffect. The deferred and forward renderers and the
    /// bloom pass are stand-ins (see their files).
    /// </summary>
    public class bxRenderManager
    {
        public bxRendererType type;
        public List<bxPostProcess> postProcessing = new List<bxPostProcess>();

        private BasicEffect fxShape;

        public bxRenderManager(bxRendererType inType)
        {
            type = inType;
            postProcessing.Add(new bxPostProcessBloom());

            fxShape = new BasicEffect(bxGame.device);
            fxShape.EnableDefaultLighting();
        }

        /// <summary>
        /// The shape renderer draws straight into the back buffer, so there is no target to set.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Applies the camera's view and projection with an identity world, then draws every
        /// renderable of the scene; renderables that apply no effect of their own draw with it.
        /// </summary>
        public void RenderScene(int sceneID, bxFPSCamera camera)
        {
            fxShape.World = Matrix.Identity;
            fxShape.View = camera.viewMatrix;
            fxShape.Projection = camera.projectionMatrix;
            fxShape.CurrentTechnique.Passes[0].Apply();

            foreach (bxRenderable renderable in bxGame.sceneManager.scenes[sceneID].renderables)
                renderable.RenderGeometry(ref camera);
        }

        public void RenderParticles(bxFPSCamera camera)
        {
            bxGame.particleManager.Render(camera);
        }

        /// <summary>
        /// Nothing to resolve: the shape renderer has drawn into the back buffer already.
        /// </summary>
        public void End()
        {
        }

        /// <summary>
        /// The only post-process is the bloom stand-in, which has no pass to run.
        /// </summary>
        public void PostProcess()
        {
        }

        /// <summary>
        /// The scene is on screen already.
        /// </summary>
        public void DrawToScreen()
        {
        }
    }
}
