using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Lanralin.Engine;
using Lanralin.Game;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lanralin.Tests
{
    /// <summary>
    /// The real game, booted once for the run. MonoGame binds its GL context to the thread that
    /// made the game, so the game and every test step run on that one thread through Run.
    /// </summary>
    static class TheGame
    {
        static readonly BlockingCollection<Action> steps = new BlockingCollection<Action>();
        static bool booted;

        static TheGame()
        {
            BlockingCollection<Action> queue = steps;
            Thread thread = new Thread(() => { foreach (Action step in queue.GetConsumingEnumerable()) step(); });
            thread.IsBackground = true;
            thread.Start();
        }

        public static void Run(Action step)
        {
            if (!booted)
            {
                booted = true;
                // The game runs frame by frame until the logo screen has handed over to the maze.
                Execute(() =>
                {
                    bxGameExtension game = new bxGameExtension();
                    int frames = 0;
                    do
                        game.RunOneFrame();
                    while (!bxGame.screenManager.screens.ContainsKey(20) && ++frames < 600);
                });
            }
            Execute(step);
        }

        static void Execute(Action step)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                steps.Add(() =>
                {
                    try { step(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>
        /// The driving screen, which the logo screen handed over to.
        /// </summary>
        public static screenDriving Driving()
        {
            return (screenDriving)bxGame.screenManager.screens[20];
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static bxBike Bike(screenDriving screen)
        {
            return Field<bxBike[]>(screen, "bikes")[screen.selectedBike];
        }

        public static bxLevel Level(screenDriving screen)
        {
            return Field<bxLevel>(screen, "level1");
        }

        /// <summary>
        /// The race as the countdown's Go leaves it: state 2 with the bike driving.
        /// </summary>
        public static void Race(screenDriving screen)
        {
            screen.SwitchState(2);
            Bike(screen).driving = true;
        }

        /// <summary>
        /// Updates the screen frame by frame until done holds, for at most limit frames.
        /// </summary>
        public static void Frames(bxScreen screen, float ms, Func<bool> done, int limit = 2000)
        {
            bxGame.deltaTime = ms;
            for (int i = 0; i < limit && !done(); i++)
                screen.Update();
        }

        /// <summary>
        /// A key that is down this frame and was up the last, handed to the screen's Input.
        /// </summary>
        public static void Press(bxScreen screen, Keys key)
        {
            bxGame.inputManager.LastKeyboardStates[0] = new KeyboardState();
            bxGame.inputManager.CurrentKeyboardStates[0] = new KeyboardState(key);
            screen.Input();
            bxGame.inputManager.CurrentKeyboardStates[0] = new KeyboardState();
        }

        /// <summary>
        /// The diagonal across the bike that the driving screen tests for crashes.
        /// </summary>
        public static void Probe(bxBike bike, out Vector2 front, out Vector2 rear)
        {
            Vector3 f = bike.Position + bike.Forward * 13.59f + bike.Left * 2.75f;
            Vector3 r = bike.Position - bike.Forward * 13.59f - bike.Left * 2.75f;
            front = new Vector2(f.X, f.Z);
            rear = new Vector2(r.X, r.Z);
        }
    }
}
