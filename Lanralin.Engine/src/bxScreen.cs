using Microsoft.Xna.Framework;

namespace Lanralin.Engine
{
    /// <summary>
    /// A screen of the game. It takes input, updates and draws while it is active; while it is not,
    /// it still does each unless its stopInput, stopUpdate or stopDraw is set.
    /// </summary>
    public class bxScreen
    {
        public bool isActive;
        public bool stopDraw;
        public bool stopUpdate;
        public bool stopInput;

        public int state;
        /// <summary>
        /// Milliseconds since the last SwitchState.
        /// </summary>
        public float fTimer;
        /// <summary>
        /// True in the first Update after a SwitchState, once base.Update has run.
        /// </summary>
        public bool firstFrame;
        public PlayerIndex playerIndex;

        private bool stateSwitched;

        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
            }
        }

        public void SwitchState(int inState)
        {
            state = inState;
            fTimer = 0;
            stateSwitched = true;
        }

        public virtual void Initialize()
        {
        }

        public virtual void LoadContent()
        {
        }

        public virtual void UnloadContent()
        {
        }

        public virtual void Update()
        {
            firstFrame = stateSwitched;
            stateSwitched = false;
            fTimer += bxGame.deltaTime;
        }

        public virtual void Input()
        {
        }

        public virtual void Draw()
        {
        }
    }
}
