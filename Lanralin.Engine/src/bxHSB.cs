/*
 * Holds a colour as hue, saturation and brightness and keeps an RGB Color in step with it. The
 * constructor and each H, S and B setter call GenerateColor, so Color is recomputed after every
 * component write. Assigning Color directly replaces it without changing h, s or b.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Lanralin.Engine
{
    public class bxHSB
    {
        private float h;
        public float H
        {
            get
            {
                return h;
            }
            set
            {
                // Wraps hue into 0..360, so 370 becomes 10 and -30 becomes 330.
                h = (value % 360.0f + 360.0f) % 360.0f;
                GenerateColor();
            }
        }

        private float s;
        public float S
        {
            get
            {
                return s;
            }
            set
            {
                s = value;
                GenerateColor();
            }
        }

        private float b;
        public float B
        {
            get
            {
                return b;
            }
            set
            {
                b = value;
                GenerateColor();
            }
        }

        /// <summary>
        /// Hue is wrapped the same way as in the H setter; saturation and brightness are stored as
        /// given, with no clamping.
        /// </summary>
        public bxHSB(float inH, float inS, float inB)
        {
            h = (inH % 360.0f + 360.0f) % 360.0f;
            s = inS;
            b = inB;

            GenerateColor();
        }

        private Color color;
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        public Vector3 Vector3
        {
            get
            {
                // Color stores bytes, so the components come out in the 0..255 range, not 0..1.
                return new Vector3(color.R, color.G, color.B);
            }
        }

        private void GenerateColor()
        {
            // Zero saturation means grey, so hue is ignored and all three channels equal
            // brightness.
            if (s == 0.0f)
            {
                color = new Color(b, b, b);
            }
            else
            {
                int i;
                float f, p, q, t;
                // Splits the wheel into six 60-degree sectors: i picks the sector and f is the
                // position within it. For h=90, s=1, b=1: hue=1.5, i=1, f=0.5, p=0, q=0.5, t=0.5,
                // so case 1 yields (0.5, 1, 0).
                float hue = h / 60.0f;

                i = (int)hue;
                f = hue - i;
                p = b * (1.0f - s);
                q = b * (1.0f - s * f);
                t = b * (1.0f - s * (1.0f - f));

                switch (i)
                {
                    case 0:
                        color = new Color(b, t, p);
                        break;
                    case 1:
                        color = new Color(q, b, p);
                        break;
                    case 2:
                        color = new Color(p, b, t);
                        break;
                    case 3:
                        color = new Color(p, q, b);
                        break;
                    case 4:
                        color = new Color(t, p, b);
                        break;
                    // Because h is wrapped below 360, i reaches at most 5 here, the magenta-to-red
                    // sector.
                    default:
                        color = new Color(b, p, q);
                        break;
                }
            }
        }
    }
}
