using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Content
{
    /// <summary>
    /// A model asset: a triangle list with a position-only copy of its vertices for the shadow
    /// pass, in the same order.
    /// </summary>
    public class bxObjModelContents
    {
        public VertexPositionNormalTextureTangentBinormal[] vertexBuffer;
        public VertexPosition[] vertexShadowBuffer;
        public ushort[] indexBuffer;
    }
}
