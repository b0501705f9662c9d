/*
 * Exercises the engine's parts as the game uses them. The tests cover HSB colours, the input
 * manager's press, repeat and touch rules, the button atlas drawn into a render target and read
 * back, and model loading with its world matrix. All but the colour test hand their body to Run,
 * imported statically from TheGame, and set input states and times by hand.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Lanralin.Engine;
using Xunit;
using static Lanralin.Tests.TheGame;

namespace Lanralin.Tests
{
    /// <summary>
    /// The engine's own parts, as the game uses them.
    /// </summary>
    public class EngineTests
    {
        [Fact]
        public void HSB_SectorsGreyAndHueWrap()
        {
            // Hue 90 lies between 60 and 120, so red falls to 1 - (90 - 60) / 60 = 0.5; at 330,
            // blue is (360 - 330) / 60 = 0.5.
            Assert.Equal(new Color(0.5f, 1f, 0f), new bxHSB(90, 1, 1).Color);
            Assert.Equal(new Color(0f, 0f, 1f), new bxHSB(240, 1, 1).Color);
            Assert.Equal(new Color(1f, 0f, 0.5f), new bxHSB(330, 1, 1).Color);
            // With saturation 0, any hue gives a grey at the brightness.
            Assert.Equal(new Color(0.4f, 0.4f, 0.4f), new bxHSB(123, 0, 0.4f).Color);

            bxHSB hsb = new bxHSB(0, 1, 1);
            // The test expects 370 to wrap to 10 and to give the same colour as hue 10.
            hsb.H = 370;
            Assert.Equal(10, hsb.H);
            Assert.Equal(new bxHSB(10, 1, 1).Color, hsb.Color);
        }

        [Fact]
        public void InputManager_NewRepeatAnyPlayerAndTouch()
        {
            Run(() =>
            {
                bxInputManager input = new bxInputManager();
                PlayerIndex player;

                // A new press is true on its first frame only.
                input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Left);
                Assert.True(input.IsNewKeyPress(Keys.Left, PlayerIndex.One, out player));
                // Copying the current state into the last makes the key held, so it is no longer
                // new.
                input.LastKeyboardStates[0] = input.CurrentKeyboardStates[0];
                Assert.False(input.IsNewKeyPress(Keys.Left, PlayerIndex.One, out player));

                // With no player given, all four are tried and the one found is named.
                input.CurrentKeyboardStates[2] = new KeyboardState(Keys.C);
                // Slot 2 of the keyboard states belongs to player Three.
                Assert.True(input.IsNewKeyPress(Keys.C, null, out player));
                Assert.Equal(PlayerIndex.Three, player);

                // A held key repeats once its interval has passed; a release starts it afresh.
                Func<double, bool, bool> repeat = (now, down) =>
                {
                    // The time is set before Update because repeat timing reads bxGame.totalTime
                    // as now.
                    bxGame.totalTime = now;
                    input.Update();
                    input.CurrentKeyboardStates[0] = down ? new KeyboardState(Keys.A) : new KeyboardState();
                    return input.IsRepeatKeyPress(Keys.A, 100, PlayerIndex.One, out player);
                };
                Assert.True(repeat(1000, true));
                // Only 50 ms have passed since the first press, under the 100 ms interval, so
                // there is no repeat; at 1100 a full interval has passed.
                Assert.False(repeat(1050, true));
                Assert.True(repeat(1100, true));
                Assert.False(repeat(1110, false));
                // After the release at 1110, the press at 1120 counts as new, although only 20 ms
                // have passed since the last repeat.
                Assert.True(repeat(1120, true));

                // Only a touch in its first frame, inside the fractions, counts.
                Func<TouchLocationState, float, float, bool> touch = (state, x, y) =>
                {
                    input.CurrentTouchCollection = new TouchCollection(new[] { new TouchLocation(1, state, new Vector2(x, y)) });
                    return input.IsPressed(0.5f, 0f, 0.5f, 1f);
                };
                // With a 1280 by 720 back buffer, the test expects x 640 and y 720, on the
                // region's edges, to count and x 600 not.
                Assert.True(touch(TouchLocationState.Pressed, 1000, 360));
                Assert.True(touch(TouchLocationState.Pressed, 640, 720));
                Assert.False(touch(TouchLocationState.Pressed, 600, 360));
                // A Moved touch is not in its first frame, so it never counts.
                Assert.False(touch(TouchLocationState.Moved, 1000, 360));
            });
        }

        [Fact]
        public void ButtonSprites_DrawEachButtonFromTheAtlas()
        {
            Run(() =>
            {
                bxButtonSprites sprites = new bxButtonSprites();
                RenderTarget2D target = new RenderTarget2D(bxGame.device, 256, 256);
                Color[] pixels = new Color[256 * 256];

                foreach (bxButtons button in Enum.GetValues<bxButtons>())
                {
                    bxGame.device.SetRenderTarget(target);
                    bxGame.device.Clear(Color.White);
                    bxGame.spriteBatch.Begin();
                    // Each button is drawn large with a shadow and small without one on a white
                    // target; a pixel's index is row * 256 + column.
                    sprites.DrawShadowed(button, new Vector2(128, 128), 64, Color.Red);
                    sprites.Draw(button, new Vector2(40, 40), 16, Color.Blue);
                    bxGame.spriteBatch.End();
                    bxGame.device.SetRenderTarget(null);
                    target.GetData(pixels);

                    Assert.Equal(Color.Red, pixels[128 * 256 + 128]);
                    // The test expects the shadow's black 33 pixels down and right of the red
                    // icon's centre.
                    Assert.Equal(Color.Black, pixels[161 * 256 + 161]);
                    Assert.Equal(Color.Blue, pixels[40 * 256 + 40]);
                    // The test expects this pixel, 20 pixels from the small icon's centre, to keep
                    // the white background.
                    Assert.Equal(Color.White, pixels[60 * 256 + 60]);
                }
                target.Dispose();
            });
        }

        [Fact]
        public void ObjModel_LoadsThroughBothConstructorsAndRotatesInOrder()
        {
            Run(() =>
            {
                bxObjModel wheel = new bxObjModel("models\\bikes\\wheel_5_high");
                bxObjModel body = new bxObjModel("models\\bikes\\body1_5_high", "models\\bikes\\bike", null, "models\\bikes\\bike_hires", Color.Red);

                foreach (bxObjModel model in new[] { wheel, body })
                {
                    Assert.Equal(model.contents.vertexBuffer.Length, model.vertexBuffer.VertexCount);
                    Assert.Equal(model.contents.vertexBuffer.Length, model.vertexShadowBuffer.VertexCount);
                    Assert.Equal(model.contents.indexBuffer.Length, model.indexBuffer.IndexCount);
                    // The shadow copy must keep each position in the same order, since both
                    // buffers share one index list.
                    Assert.Equal(model.contents.vertexBuffer[5].Position, model.contents.vertexShadowBuffer[5].Position);
                }

                wheel.offset = new Vector3(1, 2, 3);
                wheel.position = new Vector3(4, 5, 6);
                wheel.RotationZ = 0.3f;
                wheel.RotationX = 0.2f;
                wheel.RotationY = 0.1f;
                // Matrices multiply left to right here: offset translation first, then the Z, X
                // and Y rotations, then the move to position.
                Assert.Equal(Matrix.CreateTranslation(wheel.offset) * (Matrix.CreateRotationZ(0.3f) * Matrix.CreateRotationX(0.2f) * Matrix.CreateRotationY(0.1f)) * Matrix.CreateTranslation(wheel.position), wheel.WorldMatrix);
            });
        }
    }
}
