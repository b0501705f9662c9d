// Stands in for the ProjectMercury particle library (written from the game's calls).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;

namespace ProjectMercury.Renderers
{
    /// <summary>Draws particles as additive, camera-facing, vertex-coloured quads.</summary>
    public class QuadRenderer
    {
        /// <summary>Edge length of a particle quad in world units.</summary>
        public float ParticleSize = 3;

        private readonly GraphicsDevice device;
        private readonly BasicEffect effect;
        private VertexPositionColor[] vertices = new VertexPositionColor[600];

        public QuadRenderer(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
            effect = new BasicEffect(device) { VertexColorEnabled = true, LightingEnabled = false, World = Matrix.Identity };
        }

        /// <summary>Draws every live particle of the effect; nothing when there are none.</summary>
        public void RenderEffect(ParticleEffect particleEffect, Matrix view, Matrix projection)
        {
            int count = 0;
            foreach (Emitter emitter in particleEffect.Emitters)
                count += emitter.Particles.Count;
            if (count == 0) return;
            if (vertices.Length < count * 6)
                vertices = new VertexPositionColor[count * 6 * 2];

            Matrix camera = Matrix.Invert(view);
            // Every quad gets the one ParticleSize and no texture here. The library itself sizes
            // each particle by its scale and draws the emitter's texture.
            Vector3 right = camera.Right * (ParticleSize / 2), up = camera.Up * (ParticleSize / 2);
            int v = 0;
            foreach (Emitter emitter in particleEffect.Emitters)
                foreach (Particle p in emitter.Particles)
                {
                    Color c = new Color(p.Colour);
                    VertexPositionColor a = new VertexPositionColor(p.Position - right - up, c);
                    VertexPositionColor b = new VertexPositionColor(p.Position - right + up, c);
                    VertexPositionColor d = new VertexPositionColor(p.Position + right + up, c);
                    VertexPositionColor e = new VertexPositionColor(p.Position + right - up, c);
                    vertices[v++] = a; vertices[v++] = b; vertices[v++] = d;
                    vertices[v++] = a; vertices[v++] = d; vertices[v++] = e;
                }

            device.BlendState = BlendState.Additive;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;

            effect.View = view;
            effect.Projection = projection;
            effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, count * 2);
        }
    }
}
