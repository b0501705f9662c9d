using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Content
{
    /// <summary>
    /// Reads a model asset: the vertex count and the vertices (position, normal, texture
    /// coordinate, tangent, binormal), then the index count and the 16-bit indices.
    /// </summary>
    public class bxObjModelContentsReader : ContentTypeReader<bxObjModelContents>
    {
        protected override bxObjModelContents Read(ContentReader input, bxObjModelContents existingInstance)
        {
            bxObjModelContents contents = new bxObjModelContents();

            contents.vertexBuffer = new VertexPositionNormalTextureTangentBinormal[input.ReadInt32()];
            contents.vertexShadowBuffer = new VertexPosition[contents.vertexBuffer.Length];
            for (int i = 0; i < contents.vertexBuffer.Length; i++)
            {
                contents.vertexBuffer[i] = new VertexPositionNormalTextureTangentBinormal(input.ReadVector3(), input.ReadVector3(), input.ReadVector2(), input.ReadVector3(), input.ReadVector3());
                // The shadow pass shares the index buffer, so it gets the same positions in the
                // same order.
                contents.vertexShadowBuffer[i] = new VertexPosition(contents.vertexBuffer[i].Position);
            }

            contents.indexBuffer = new ushort[input.ReadInt32()];
            for (int i = 0; i < contents.indexBuffer.Length; i++)
                contents.indexBuffer[i] = input.ReadUInt16();

            return contents;
        }
    }
}
