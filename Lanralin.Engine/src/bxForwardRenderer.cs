// Stand-in for the forward renderer: its HLSL effect cannot be compiled on these machines, so
// nothing loads it and it stays null. It is read only when the render manager's type is forward,
// which this game never sets.
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Engine
{
    public class bxForwardRenderer
    {
        public static Effect fxRender;
    }
}
