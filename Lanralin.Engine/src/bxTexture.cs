using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Engine
{
    /// <summary>
    /// The diffuse, normal and material maps of a surface.
    /// </summary>
    public class bxTexture
    {
        public Texture2D diffuse;
        public Texture2D normal;
        public Texture2D material;

        /// <summary>
        /// Loads each named map; a null name leaves that map null.
        /// </summary>
        public bxTexture(string inDiffuse, string inNormal, string inMaterial)
        {
            diffuse = Load(inDiffuse);
            normal = Load(inNormal);
            material = Load(inMaterial);
        }

        /// <summary>
        /// One asset name cannot be both a model and a texture, so the maps of a model stand
        /// beside it under its name with _diffuse, _normal and _material.
        /// </summary>
        public bxTexture(string name)
            : this(name + "_diffuse", name + "_normal", name + "_material")
        {
        }

        private static Texture2D Load(string name)
        {
            if (name == null)
                return null;
            return bxGame.content.Load<Texture2D>(name);
        }
    }
}
