using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Lanralin.Engine;
using Lanralin.Game;
using Xunit;
using static Lanralin.Tests.TheGame;

namespace Lanralin.Tests
{
    /// <summary>
    /// The rules the collisions and the turns rest on.
    /// </summary>
    public class RuleTests
    {
        [Theory]
        [InlineData(0, 0, 2, 2, 0, 2, 2, 0, true)]      // crossing
        [InlineData(0, 0, 2, 0, 1, 0, 1, 3, true)]      // one end touching the other segment
        [InlineData(0, 0, 2, 0, 0, 1, 2, 1, false)]     // parallel
        [InlineData(0, 0, 2, 0, 1, 0, 3, 0, false)]     // collinear, overlapping
        [InlineData(0, 0, 1, 0, 2, -1, 2, 1, false)]    // disjoint: the lines cross beyond the ends
        public void Intersects_CrossingTouchingParallelDisjoint(float ax, float ay, float bx, float by, float cx, float cy, float dx, float dy, bool expected)
        {
            Vector2 a1 = new Vector2(ax, ay), a2 = new Vector2(bx, by), b1 = new Vector2(cx, cy), b2 = new Vector2(dx, dy);
            Assert.Equal(expected, Positron.Intersects(ref a1, ref a2, ref b1, ref b2));
            Assert.Equal(expected, Positron.Intersects(ref b1, ref b2, ref a1, ref a2));
        }

        [Fact]
        public void Turning_RightEndsOnTheRemainderAtTheExactAngle()
        {
            Run(() =>
            {
                screenDriving screen = Driving();
                bxBike bike = Bike(screen);
                Race(screen);
                float start = bike.Rotation;

                // At 50 ms a frame a quarter turn takes one full step and then the remainder.
                Press(screen, Keys.Right);
                Frames(screen, 50, () => false, 1);
                Assert.Equal(start - bike.settings.Turning * 50, bike.Rotation, 5);
                Frames(screen, 50, () => false, 3);
                Assert.Equal(start - MathHelper.PiOver2, bike.Rotation, 5);

                screen.StartRun();
            });
        }
    }
}
