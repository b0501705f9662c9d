// Stands in for the ProjectMercury particle library (written from the game's calls).
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ProjectMercury.Emitters;

namespace ProjectMercury
{
    /// <summary>A set of emitters triggered and updated together.</summary>
    public class ParticleEffect
    {
        public List<Emitter> Emitters = new List<Emitter>();

        /// <summary>Releases particles from every emitter at the given point.</summary>
        public void Trigger(ref Vector3 position)
        {
            foreach (Emitter emitter in Emitters)
                emitter.Trigger(ref position);
        }

        /// <summary>Ages, moves and modifies the particles of every emitter.</summary>
        public void Update(float elapsedSeconds)
        {
            foreach (Emitter emitter in Emitters)
                emitter.Update(elapsedSeconds);
        }
    }

    /// <summary>A closed interval of floats; a release picks a value inside it.</summary>
    public struct Range
    {
        public float Min, Max;

        public Range(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }

    /// <summary>A range for each colour channel.</summary>
    public class ColourRange
    {
        public Range Red = new Range(1, 1), Green = new Range(1, 1), Blue = new Range(1, 1);
    }

    /// <summary>One live particle. Age is normalised: 0 at release, 1 at death.</summary>
    public class Particle
    {
        public Vector3 Position, Velocity, Colour;
        public float Age;
    }
}
