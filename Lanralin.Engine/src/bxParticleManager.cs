#region Using Statements
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;
#endregion

namespace Lanralin.Engine
{
    /// <summary>
    /// Loads particle effects from Content/particles/*.xml, updates them every frame and draws
    /// them through one quad renderer.
    /// </summary>
    public class bxParticleManager
    {
        private List<ParticleEffect> effects = new List<ParticleEffect>();
        private QuadRenderer renderer = new QuadRenderer(bxGame.device);

        /// <summary>
        /// Builds a new effect from particles/name.xml and keeps it. Each Emitter element takes
        /// its ReleaseQuantity, Term and ReleaseSpeed attributes; a ColourInterpolator2 child
        /// adds that modifier with its InitialColour and FinalColour ("r g b", 0..1).
        /// </summary>
        public ParticleEffect Add(string name)
        {
            XDocument doc;
            using (Stream stream = TitleContainer.OpenStream(Path.Combine(bxGame.content.RootDirectory, "particles", name + ".xml")))
                doc = XDocument.Load(stream);

            ParticleEffect effect = new ParticleEffect();
            foreach (XElement e in doc.Root.Elements("Emitter"))
            {
                Emitter emitter = new Emitter
                {
                    ReleaseQuantity = (int)ReadFloat(e, "ReleaseQuantity", 1),
                    Term = ReadFloat(e, "Term", 1),
                    ReleaseSpeed = ReadFloat(e, "ReleaseSpeed", 0),
                };
                foreach (XElement m in e.Elements("ColourInterpolator2"))
                    emitter.Modifiers.Add(new ColourInterpolator2
                    {
                        InitialColour = ReadVector3(m, "InitialColour"),
                        FinalColour = ReadVector3(m, "FinalColour"),
                    });
                effect.Emitters.Add(emitter);
            }
            effects.Add(effect);
            return effect;
        }

        /// <summary>
        /// Advances every kept effect by the last frame's time.
        /// </summary>
        public void Update()
        {
            foreach (ParticleEffect effect in effects)
                effect.Update(bxGame.deltaTime / 1000f);
        }

        /// <summary>
        /// Draws every kept effect from the camera's view.
        /// </summary>
        public void Render(bxFPSCamera camera)
        {
            foreach (ParticleEffect effect in effects)
                renderer.RenderEffect(effect, camera.viewMatrix, camera.projectionMatrix);
        }

        private static float ReadFloat(XElement e, string name, float fallback)
        {
            XAttribute a = e.Attribute(name);
            return a == null ? fallback : float.Parse(a.Value, CultureInfo.InvariantCulture);
        }

        private static Vector3 ReadVector3(XElement e, string name)
        {
            XAttribute a = e.Attribute(name);
            if (a == null) return Vector3.One;
            string[] p = a.Value.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            return new Vector3(float.Parse(p[0], CultureInfo.InvariantCulture),
                float.Parse(p[1], CultureInfo.InvariantCulture), float.Parse(p[2], CultureInfo.InvariantCulture));
        }
    }
}
