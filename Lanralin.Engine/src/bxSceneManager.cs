using System.Collections.Generic;

namespace Lanralin.Engine
{
    /// <summary>
    /// Keeps the scenes; a scene's id is its index in scenes.
    /// </summary>
    public class bxSceneManager
    {
        public List<bxScene> scenes = new List<bxScene>();

        /// <summary>
        /// Makes a new scene and returns its id.
        /// </summary>
        public int Add()
        {
            scenes.Add(new bxScene());
            return scenes.Count - 1;
        }
    }
}
