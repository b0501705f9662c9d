// Stands in for the ProjectMercury particle library (written from the game's calls).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ProjectMercury.Modifiers;

namespace ProjectMercury.Emitters
{
    /// <summary>
    /// Releases ReleaseQuantity particles per trigger, in random directions at ReleaseSpeed,
    /// and keeps each alive for Term seconds.
    /// </summary>
    public class Emitter
    {
        private static readonly Random random = new Random();

        public int ReleaseQuantity = 1;
        public float Term = 1;
        public float ReleaseSpeed;
        public ColourRange ReleaseColour = new ColourRange();
        public List<Modifier> Modifiers = new List<Modifier>();
        public List<Particle> Particles = new List<Particle>();

        /// <summary>Releases ReleaseQuantity particles at the given point.</summary>
        public void Trigger(ref Vector3 position)
        {
            for (int i = 0; i < ReleaseQuantity; i++)
            {
                // A uniform direction on the unit sphere.
                float z = Pick(-1, 1), angle = Pick(0, MathHelper.TwoPi);
                float r = (float)Math.Sqrt(1 - z * z);
                Vector3 direction = new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
                Particles.Add(new Particle
                {
                    Position = position,
                    Velocity = direction * ReleaseSpeed,
                    Colour = new Vector3(Pick(ReleaseColour.Red), Pick(ReleaseColour.Green), Pick(ReleaseColour.Blue)),
                });
            }
        }

        /// <summary>Ages and moves the particles, drops the dead, then runs the modifiers.</summary>
        public void Update(float elapsedSeconds)
        {
            foreach (Particle p in Particles)
            {
                p.Age += elapsedSeconds / Term;
                p.Position += p.Velocity * elapsedSeconds;
            }
            Particles.RemoveAll(p => p.Age >= 1);
            foreach (Modifier modifier in Modifiers)
                modifier.Process(elapsedSeconds, Particles);
        }

        private static float Pick(Range range) => Pick(range.Min, range.Max);

        private static float Pick(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }
}
