using System.Collections.Generic;

namespace Lanralin.Engine
{
    /// <summary>
    /// The renderables that the render manager draws together.
    /// </summary>
    public class bxScene
    {
        public List<bxRenderable> renderables = new List<bxRenderable>();

        /// <summary>
        /// Keeps the renderable and hands it back, so callers can cast it to its own type.
        /// </summary>
        public bxRenderable AddRenderable(bxRenderable renderable)
        {
            renderables.Add(renderable);
            return renderable;
        }

        public void Update()
        {
            foreach (bxRenderable renderable in renderables)
                renderable.Update();
        }
    }
}
