// Stands in for the ProjectMercury particle library (written from the game's calls).
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ProjectMercury.Modifiers
{
    /// <summary>Changes live particles every update; each particle carries its normalised age.</summary>
    public abstract class Modifier
    {
        public abstract void Process(float elapsedSeconds, List<Particle> particles);
    }

    /// <summary>Fades each particle's colour from InitialColour to FinalColour over its life.</summary>
    public class ColourInterpolator2 : Modifier
    {
        public Vector3 InitialColour = Vector3.One, FinalColour = Vector3.One;

        public override void Process(float elapsedSeconds, List<Particle> particles)
        {
            foreach (Particle p in particles)
                p.Colour = Vector3.Lerp(InitialColour, FinalColour, p.Age);
        }
    }
}
