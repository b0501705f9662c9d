
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;

using Lanralin.Engine;

namespace Lanralin.Game
{
    /// <summary>
    /// Positron
    /// </summary>
	public class bxGameExtension : bxGame
	{
		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize() {
            // This is set before base.Initialize, which does the global init, so the shape
            // renderer is chosen before that init runs.
            rendererType = bxRendererType.shape;
			base.Initialize(); // global init
			// The logo screen is added after base.Initialize, so it goes into the manager as set
			// up by the global init.
			screenManager.Add(new screenTelberelLogo(), 1, null);
		}
	}
}
