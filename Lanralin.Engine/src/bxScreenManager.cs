#region Using Statements
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
#endregion

namespace Lanralin.Engine
{
    /// <summary>
    /// Keeps the screens by id and runs them in id order every frame.
    /// </summary>
    public class bxScreenManager
    {
        public SortedDictionary<int, bxScreen> screens = new SortedDictionary<int, bxScreen>();

        /// <summary>
        /// Registers the screen under its id, then initializes it and loads its content, since
        /// LoadContent may use what Initialize made.
        /// </summary>
        public void Add(bxScreen screen, int id, PlayerIndex? controllingPlayer)
        {
            screens[id] = screen;
            screen.Initialize();
            screen.LoadContent();
        }

        /// <summary>
        /// Input, then Update, for each screen. A screen may add another from its Update, so this
        /// walks a copy of the collection.
        /// </summary>
        public void Update()
        {
            foreach (bxScreen screen in screens.Values.ToArray())
            {
                if (screen.isActive || !screen.stopInput)
                    screen.Input();
                if (screen.isActive || !screen.stopUpdate)
                    screen.Update();
            }
        }

        public void Draw()
        {
            foreach (bxScreen screen in screens.Values.ToArray())
            {
                if (screen.isActive || !screen.stopDraw)
                    screen.Draw();
            }
        }
    }
}
