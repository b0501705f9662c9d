using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lanralin.Engine;

namespace Lanralin.Game
{
    /// <summary>
    /// The start: shows the logo on black, then hands over to the maze on screen 20.
    /// </summary>
    class screenTelberelLogo : bxScreen
    {
        /// <summary>
        /// Milliseconds the logo stays on screen.
        /// </summary>
        public const float logoTime = 2000;

        Texture2D txLogo;

        public override void Initialize()
        {
            isActive = true;
        }

        public override void LoadContent()
        {
            txLogo = bxGame.content.Load<Texture2D>("textures\\gamelogo\\telberel");
        }

        /// <summary>
        /// After the logo time the driving screen is made, given the quick maze's first level and
        /// started; this screen then stops for good.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (fTimer > logoTime)
            {
                screenDriving driving = new screenDriving();
                bxGame.screenManager.Add(driving, 20, null);
                driving.LoadLevel(gameMode.Maze, 0, 1);
                driving.StartRun();
                driving.Activate();

                isActive = false;
                stopDraw = true;
                stopUpdate = true;
                stopInput = true;
            }
        }

        public override void Draw()
        {
            bxGame.device.Clear(Color.Black);

            Vector2 centre = new Vector2(bxGame.device.PresentationParameters.BackBufferWidth / 2, bxGame.device.PresentationParameters.BackBufferHeight / 2);
            bxGame.spriteBatch.Begin();
            bxGame.spriteBatch.Draw(txLogo, centre, null, Color.White, 0, new Vector2(txLogo.Width / 2, txLogo.Height / 2), 1, SpriteEffects.None, 0);
            bxGame.spriteBatch.End();
        }
    }
}
