#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
#endregion

namespace Lanralin.Engine
{
    /// <summary>
    /// The game's base class. It holds the global state that the engine and the game read
    /// statically, and runs the managers every frame.
    /// </summary>
    public class bxGame : Microsoft.Xna.Framework.Game
    {
        public static bxGame core;
        public static GraphicsDeviceManager graphics;
        public static GraphicsDevice device;
        public static ContentManager content;
        public static SpriteBatch spriteBatch;

        public static bxInputManager inputManager;
        public static bxScreenManager screenManager;
        public static bxSceneManager sceneManager;
        public static bxRenderManager renderManager;
        public static bxParticleManager particleManager;

        public static bxRandom random = new bxRandom();

        /// <summary>
        /// Milliseconds of the last frame.
        /// </summary>
        public static float deltaTime;
        /// <summary>
        /// Milliseconds since the start; bxInputManager uses it as "now" for key repeats.
        /// </summary>
        public static double totalTime;

        /// <summary>
        /// Set before Initialize, which builds the render manager of this type.
        /// </summary>
        public bxRendererType rendererType;

        /// <summary>
        /// The mouse of the last frame, so a click is seen only in the frame it goes down.
        /// </summary>
        MouseState lastMouseState;

        public bxGame()
        {
            core = this;
            // The layout of the screens assumes a back buffer 1280 wide and 720 high.
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            content = Content;
            content.RootDirectory = "Content";
        }

        /// <summary>
        /// The global init: creates the managers, then lets the framework load its content.
        /// </summary>
        protected override void Initialize()
        {
            device = GraphicsDevice;
            spriteBatch = new SpriteBatch(device);

            inputManager = new bxInputManager();
            screenManager = new bxScreenManager();
            sceneManager = new bxSceneManager();
            renderManager = new bxRenderManager(rendererType);
            particleManager = new bxParticleManager();

            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            deltaTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            totalTime = gameTime.TotalGameTime.TotalMilliseconds;

            inputManager.Update();
            // Stand-in for the touch panel, which a desktop lacks: a new left click is a touch press.
            MouseState mouseState = Mouse.GetState();
            if (mouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton == ButtonState.Released)
                inputManager.CurrentTouchCollection = new TouchCollection(new[] { new TouchLocation(0, TouchLocationState.Pressed, new Vector2(mouseState.X, mouseState.Y)) });
            lastMouseState = mouseState;
            screenManager.Update();
            particleManager.Update();

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            screenManager.Draw();

            base.Draw(gameTime);
        }
    }
}
