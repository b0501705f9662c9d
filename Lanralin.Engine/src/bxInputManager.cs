/*
 * Samples keyboard, gamepad and touch state once per frame and answers edge-triggered,
 * auto-repeating and touch-region queries against those snapshots. Update must run once per frame
 * before any query: it shifts each player's current states into the Last arrays, reads fresh ones
 * and records bxGame.totalTime, which the repeat checks compare against. Queries taking a nullable
 * PlayerIndex check that player when one is given, and otherwise try players in order, reporting
 * through the out parameter the last player evaluated. The menu and pause helpers are
 * OR-combinations of the single key and button checks.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
#endregion

namespace Lanralin.Engine
{
    /// <summary>
    /// A helper for reading input from keyboard and gamepad. This class tracks both
    /// the current and previous state of the input devices, and implements query
    /// methods for high level input actions such as "move up through the menu"
    /// or "pause the game".
    /// </summary>
    public class bxInputManager
    {
        /// <summary>
        /// Size of every per-player array; casting 0..3 to PlayerIndex gives players One to Four.
        /// </summary>
        public const int MaxInputs = 4;
        double lastUpdateTime;

        public readonly KeyboardState[] CurrentKeyboardStates;
        public readonly GamePadState[] CurrentGamePadStates;

        public readonly KeyboardState[] LastKeyboardStates;
        public readonly GamePadState[] LastGamePadStates;

        /// <summary>
        /// Latches true the first frame a pad is seen connected; nothing here clears it.
        /// </summary>
        public readonly bool[] GamePadWasConnected;

        /// <summary>
        /// Per player, the time each held button or key last fired a repeat; 0.0 marks a released
        /// one.
        /// </summary>
        Dictionary<Buttons, double>[] GamePadRepeats;
        Dictionary<Keys, double>[] KeyRepeats;
        
        public TouchCollection CurrentTouchCollection;
        public GestureSample Gesture;
        public List<Rectangle> touchRectangles = new List<Rectangle>();

        /// <summary>
        /// Scratch vector reused by IsPressed for the normalised touch position.
        /// </summary>
        Vector2 v2 = new Vector2();

        public bxInputManager()
        {
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];

            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];

            GamePadRepeats = new Dictionary<Buttons,double>[MaxInputs];
            KeyRepeats = new Dictionary<Keys, double>[MaxInputs];

            for (int i = 0; i < MaxInputs; i++)
            {
                GamePadRepeats[i] = new Dictionary<Buttons, double>();
                KeyRepeats[i] = new Dictionary<Keys, double>();
            }

            GamePadWasConnected = new bool[MaxInputs];
        }

        public void Update()
        {
            lastUpdateTime = bxGame.totalTime;
            CurrentTouchCollection = TouchPanel.GetState();

            for (int i = 0; i < MaxInputs; i++)
            {
                // Copying before reading is what lets the New*Press checks see a one-frame edge;
                // calling Update twice in one frame would make Last equal Current and lose the
                // edge.
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

                if (CurrentGamePadStates[i].IsConnected)
                    GamePadWasConnected[i] = true;
            }
        }

        /// <summary>
        /// Tests only the first touch, and only in the frame it went down. The position is divided
        /// by the preferred back-buffer size, so x, y, w and h are screen fractions and edges count
        /// as inside: on an 800x480 buffer a touch at (400, 240) becomes (0.5, 0.5) and falls
        /// within x=0.4, w=0.2.
        /// </summary>
        public bool IsPressed(float x, float y, float w, float h)
        {
            if (CurrentTouchCollection.Count > 0)
            {
                TouchLocation location = CurrentTouchCollection[0];

                if (location.State == TouchLocationState.Pressed)
                {
                    v2.X = CurrentTouchCollection[0].Position.X / bxGame.graphics.PreferredBackBufferWidth;
                    v2.Y = CurrentTouchCollection[0].Position.Y / bxGame.graphics.PreferredBackBufferHeight;

                    if (v2.X < x || v2.Y < y || v2.X > x + w || v2.Y > y + h)
                        return false;
                    else
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true on the first frame a key is down, then again each time at least inTime, in
        /// bxGame.totalTime units, has passed since it last fired. With inTime 0.2 and a press at
        /// 5.0, it fires at 5.0, not at 5.1, and again once lastUpdateTime reaches 5.2.
        /// </summary>
        public bool IsRepeatKeyPress(Keys key, double inTime, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                if (CurrentKeyboardStates[i].IsKeyDown(key))
                {
                    if (KeyRepeats[i].ContainsKey(key) == true)
                    {
                        if (KeyRepeats[i][key]+inTime <= lastUpdateTime)
                        {
                            KeyRepeats[i][key] = lastUpdateTime;
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        KeyRepeats[i].Add(key, lastUpdateTime);
                        return true;
                    }
                }
                else
                {
                    // On release the entry is reset to 0.0, so the next press fires at once
                    // provided totalTime is at least inTime.
                    if (KeyRepeats[i].ContainsKey(key))
                        KeyRepeats[i][key] = 0.0;
                    else
                        KeyRepeats[i].Add(key, 0.0);
                    return false;
                }
            }
            else
            {
                // With no controlling player, only player one's keyboard is consulted.
                return IsRepeatKeyPress(key, inTime, PlayerIndex.One, out playerIndex);
            }
        }

        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentKeyboardStates[i].IsKeyDown(key) && LastKeyboardStates[i].IsKeyUp(key));
            }
            else
            {
                // The || stops at the first player with a new press, so playerIndex names that
                // player; if none matches, it ends as player Four.
                return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex) || IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) || IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) || IsNewKeyPress(key, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Same timing rules as IsRepeatKeyPress, applied to gamepad buttons.
        /// </summary>
        public bool IsRepeatButtonPress(Buttons button, double inTime, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                if (CurrentGamePadStates[i].IsButtonDown(button))
                {
                    if (GamePadRepeats[i].ContainsKey(button) == true)
                    {
                        if (GamePadRepeats[i][button] + inTime <= lastUpdateTime)
                        {
                            GamePadRepeats[i][button] = lastUpdateTime;
                            return (true);
                        }
                        else
                        {
                            return (false);
                        }
                    }
                    else
                    {
                        GamePadRepeats[i].Add(button, lastUpdateTime);
                        return (true);
                    }
                }
                else
                {
                    if (GamePadRepeats[i].ContainsKey(button))
                        GamePadRepeats[i][button] = 0.0;
                    else
                        GamePadRepeats[i].Add(button, 0.0);
                    return (false);
                }
            }
            else
            {
                // Because || short-circuits, players after the first one that fires are not
                // evaluated in this call, so their repeat timers are neither advanced nor reset.
                return (IsRepeatButtonPress(button, inTime, PlayerIndex.One, out playerIndex) || IsRepeatButtonPress(button, inTime, PlayerIndex.Two, out playerIndex) || IsRepeatButtonPress(button, inTime, PlayerIndex.Three, out playerIndex) || IsRepeatButtonPress(button, inTime, PlayerIndex.Four, out playerIndex));
            }
        }

        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                // True only on the frame the button goes from up to down, judged against the
                // snapshots Update took.
                return (CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button));
            }
            else
            {
                return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) || IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) || IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) || IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Each term overwrites playerIndex and evaluation stops at the first true one, so it
        /// reports the player of the matching input.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                   IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
        }

        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Start also counts as menu select, and Escape and Back as menu cancel, so one press can
        /// satisfy both queries in the same frame.
        /// </summary>
        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }
    }
}
