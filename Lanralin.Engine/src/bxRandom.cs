using System;

namespace Lanralin.Engine
{
    /// <summary>
    /// The engine's random numbers.
    /// </summary>
    public class bxRandom : Random
    {
        /// <summary>
        /// A float in [0, 1); callers scale it, so it must never reach 1.
        /// </summary>
        public float NextFloat()
        {
            return NextSingle();
        }
    }
}
