/*
 * Loads a model's vertex and index arrays through the content manager, uploads them into GPU
 * buffers along with a position-only copy for shadow passes, and draws them with the deferred or
 * forward renderer's effect. Position, offset and the three rotations combine into worldMatrix,
 * which RenderGeometry and RenderShadows both feed to their shaders. worldMatrix starts as
 * identity and is rebuilt only by the RotationX, RotationY and RotationZ setters or replaced
 * through WorldMatrix. Writing offset or position alone therefore does not move the drawn model
 * until one of those runs.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Lanralin.Content;
#endregion

namespace Lanralin.Engine
{
    public class bxObjModel : bxRenderable
    {
        /// <summary>
        /// Starts true; RenderGeometry and RenderShadows draw only while it is set.
        /// </summary>
        private bool isLoaded = true;
        private bxTexture texture;

        public bxObjModelContents contents;
        public VertexBuffer vertexBuffer;
        /// <summary>
        /// Position-only vertices used by RenderShadows; they are drawn with the same indexBuffer,
        /// so they must line up with those indices.
        /// </summary>
        public VertexBuffer vertexShadowBuffer;
        public IndexBuffer indexBuffer;
        /// <summary>
        /// Translation applied before the rotations, so it moves the model relative to the point it
        /// rotates around.
        /// </summary>
        public Vector3 offset;
        public Vector3 position;
        public Vector3 direction;
        public float rotation;

        private float rotationX;
        public float RotationX
        {
            get
            {
                return rotationX;
            }
            set
            {
                rotationX = value;
                UpdateWorldMatrix();
            }
        }

        private float rotationY;
        public float RotationY
        {
            get
            {
                return rotationY;
            }
            set
            {
                rotationY = value;
                UpdateWorldMatrix();
            }
        }

        private float rotationZ;
        public float RotationZ
        {
            get
            {
                return rotationZ;
            }
            set
            {
                rotationZ = value;
                UpdateWorldMatrix();
            }
        }

        private Matrix worldMatrix = Matrix.Identity;

        /// <summary>
        /// Byte RGB colour turned into a 0..4 shader tint at draw time; alpha is not sent.
        /// </summary>
        public Color tint;

        public bxObjModel(string inFilename, Color inTint)
        {
            Init(inFilename);
            tint = inTint;
        }

        public bxObjModel(string inFilename)
        {
            Init(inFilename);
        }

        /// <summary>
        /// Resets placement and tint to defaults before loading, so the two-argument constructor's
        /// tint must be assigned after this call, as it is.
        /// </summary>
        public void Init(string filename)
        {
            offset = Vector3.Zero;
            position = Vector3.Zero;
            direction = new Vector3(1, 0, 0);
            tint = new Color(1.0f, 1.0f, 1.0f, 1.0f);

            contents = bxGame.content.Load<bxObjModelContents>(filename);
            // Buffers are sized from the loaded arrays; 16-bit indices address at most 65,536
            // vertices per model.
            vertexBuffer = new VertexBuffer(bxGame.device, typeof(VertexPositionNormalTextureTangentBinormal), contents.vertexBuffer.Length, BufferUsage.WriteOnly);
            vertexShadowBuffer = new VertexBuffer(bxGame.device, typeof(VertexPosition), contents.vertexShadowBuffer.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData<VertexPositionNormalTextureTangentBinormal>(contents.vertexBuffer);
            vertexShadowBuffer.SetData<VertexPosition>(contents.vertexShadowBuffer);

            indexBuffer = new IndexBuffer(bxGame.device, IndexElementSize.SixteenBits, contents.indexBuffer.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData<UInt16>(contents.indexBuffer);

            // The texture set is looked up by bxTexture from the same name as the geometry.
            texture = new bxTexture(filename);
        }

        /// <summary>
        /// Unlike Init, takes separate diffuse, normal and material names and leaves offset at its
        /// default of zero.
        /// </summary>
        public bxObjModel(string filename, string inDiffuse, string inNormal, string inMaterial, Color inTint)
        {
            position = Vector3.Zero;
            direction = new Vector3(1, 0, 0);
            tint = inTint;

            contents = bxGame.content.Load<bxObjModelContents>(filename);
            vertexBuffer = new VertexBuffer(bxGame.device, typeof(VertexPositionNormalTextureTangentBinormal), contents.vertexBuffer.Length, BufferUsage.WriteOnly);
            vertexShadowBuffer = new VertexBuffer(bxGame.device, typeof(VertexPosition), contents.vertexShadowBuffer.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData<VertexPositionNormalTextureTangentBinormal>(contents.vertexBuffer);
            vertexShadowBuffer.SetData<VertexPosition>(contents.vertexShadowBuffer);

            indexBuffer = new IndexBuffer(bxGame.device, IndexElementSize.SixteenBits, contents.indexBuffer.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData<UInt16>(contents.indexBuffer);

            texture = new bxTexture(inDiffuse, inNormal, inMaterial);
        }

        private void ContentLoaded(object asset)
        {
            this.isLoaded = true;
            this.contents = asset as bxObjModelContents;

            this.vertexBuffer = new VertexBuffer(bxGame.device, typeof(VertexPositionNormalTextureTangentBinormal), this.contents.vertexBuffer.Length, BufferUsage.WriteOnly);
            this.vertexShadowBuffer = new VertexBuffer(bxGame.device, typeof(VertexPosition), this.contents.vertexShadowBuffer.Length, BufferUsage.WriteOnly);
            this.vertexBuffer.SetData<VertexPositionNormalTextureTangentBinormal>(this.contents.vertexBuffer);
            this.vertexShadowBuffer.SetData<VertexPosition>(this.contents.vertexShadowBuffer);

            this.indexBuffer = new IndexBuffer(bxGame.device, IndexElementSize.SixteenBits, this.contents.indexBuffer.Length, BufferUsage.WriteOnly);
            this.indexBuffer.SetData<UInt16>(this.contents.indexBuffer);
        }

        /// <summary>
        /// Binds the buffers and the inherited rasterizer, depth-stencil and blend states, fills
        /// the active renderer's effect parameters, applies its first pass and issues one draw.
        /// </summary>
        public override void RenderGeometry(ref bxFPSCamera inCamera)
        {
            if (isLoaded == true)
            {
                bxGame.device.Indices = indexBuffer;
                bxGame.device.SetVertexBuffer(vertexBuffer);
                bxGame.device.RasterizerState = rasterizerState;
                bxGame.device.DepthStencilState = depthStencilState;
                bxGame.device.BlendState = blendState;

                if (bxGame.renderManager.type == bxRendererType.deferred)
                {
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_World"].SetValue(worldMatrix);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldView"].SetValue(worldMatrix * inCamera.viewMatrix);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldViewProjection"].SetValue(worldMatrix * inCamera.viewMatrix * inCamera.projectionMatrix);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_f_FarClip"].SetValue(inCamera.FarPlane);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Diffuse"].SetValue(texture.diffuse);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Normal"].SetValue(texture.normal);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Material"].SetValue(texture.material);
                    // Bytes become 0..1 and are scaled by 4, so the default white tint sends (4,
                    // 4, 4) and a tint of (64, 128, 255) sends about (1.0, 2.0, 4.0).
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_f3_Tint"].SetValue(new Vector3(tint.R / 255.0f, tint.G / 255.0f, tint.B / 255.0f) * 4.0f);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_v3_CameraPosition"].SetValue(inCamera.Position);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Techniques[0].Passes[0].Apply();
                }
                else if (bxGame.renderManager.type == bxRendererType.forward)
                {
                    bxForwardRenderer.fxRender.Parameters["p_mtx_World"].SetValue(worldMatrix);
                    bxForwardRenderer.fxRender.Parameters["p_mtx_WorldView"].SetValue(worldMatrix * inCamera.viewMatrix);
                    bxForwardRenderer.fxRender.Parameters["p_mtx_WorldViewProjection"].SetValue(worldMatrix * inCamera.viewMatrix * inCamera.projectionMatrix);
                    // The inverse transpose of the world matrix carries normals correctly when the
                    // world matrix includes non-uniform scale; the forward path sets no normal map
                    // or far clip.
                    bxForwardRenderer.fxRender.Parameters["p_mtx_InverseTransposeWorld"].SetValue(Matrix.Transpose(Matrix.Invert(worldMatrix)));
                    bxForwardRenderer.fxRender.Parameters["p_tx_Diffuse"].SetValue(texture.diffuse);
                    bxForwardRenderer.fxRender.Parameters["p_tx_Material"].SetValue(texture.material);
                    bxForwardRenderer.fxRender.Parameters["p_f3_Tint"].SetValue(new Vector3(tint.R / 255.0f, tint.G / 255.0f, tint.B / 255.0f) * 4.0f);
                    bxForwardRenderer.fxRender.Parameters["p_v3_CameraPosition"].SetValue(inCamera.Position);
                    bxForwardRenderer.fxRender.Techniques[0].Passes[0].Apply();
                }

                // A triangle list uses three indices per triangle, so 36 indices draw 12
                // triangles; the vertex count comes from the main vertex array.
                bxGame.device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, contents.vertexBuffer.Length, 0, contents.indexBuffer.Length / 3);
            }
        }

        /// <summary>
        /// Draws depth for a light's shadow map using the position-only buffer and the spot-light
        /// shadow effect.
        /// </summary>
        public override void RenderShadows(bxDeferredLight inLight)
        {
            if (isLoaded == true)
            {
                bxGame.device.Indices = indexBuffer;
                bxGame.device.SetVertexBuffer(vertexShadowBuffer);

                // Light matrices are written only for spot lights, while the spot-light shadow
                // pass is applied for every light.
                if (inLight is bxDeferredSpotLight)
                {
                    bxDeferredRenderer.fxSpotLightShadowSM.Parameters["p_mtx_WorldLightView"].SetValue(worldMatrix * inLight.View);
                    bxDeferredRenderer.fxSpotLightShadowSM.Parameters["p_mtx_WorldLightViewProjection"].SetValue(worldMatrix * inLight.View * inLight.Projection);
                }
                bxDeferredRenderer.fxSpotLightShadowSM.Techniques[0].Passes[0].Apply();

                bxGame.device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, contents.vertexBuffer.Length, 0, contents.indexBuffer.Length / 3);
            }
        }

        public Matrix WorldMatrix
        {
            get
            {
                return worldMatrix;
            }
            set
            {
                worldMatrix = value;
            }
        }

        /// <summary>
        /// XNA multiplies row vectors, so transforms apply left to right: offset, then Z, X and Y
        /// rotation, then position. With offset (1,0,0), rotationY of π/2 and position (0,0,5), the
        /// model origin goes to (1,0,0), then (0,0,-1), then (0,0,4).
        /// </summary>
        private void UpdateWorldMatrix()
        {
            worldMatrix = Matrix.CreateTranslation(offset) *
                (Matrix.CreateRotationZ(rotationZ) * Matrix.CreateRotationX(rotationX) * Matrix.CreateRotationY(rotationY)) *
                Matrix.CreateTranslation(position);
        }
    }
}
