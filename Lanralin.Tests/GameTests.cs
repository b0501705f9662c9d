/*
 * Exercises the real game end to end, one xUnit test per job, with every body run through
 * TheGame.Run so it executes on the game's own thread. Each test takes the driving screen, its
 * selected bike and its level. Most tests force the race state with Race, then step the game with
 * Frames, which runs Update at a fixed deltaTime, and with Press, which gives Input one key edge.
 * Private fields are read by reflection through Field. One booted game serves every test, so
 * anything a test changes and StartRun does not reset carries over to the next.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Lanralin.Engine;
using Lanralin.Game;
using Xunit;
using static Lanralin.Tests.TheGame;

namespace Lanralin.Tests
{
    /// <summary>
    /// One test a job of the game. Each leaves the maze as a new run starts it.
    /// </summary>
    public class GameTests : IDisposable
    {
        public void Dispose()
        {
            // xUnit calls Dispose after every test, failed ones included, and the reset goes
            // through Run like any test body.
            Run(() => Driving().StartRun());
        }

        [Fact]
        public void Start_LogoHandsOverToTheMazeAtItsStart()
        {
            Run(() =>
            {
                screenDriving screen = Driving();
                // Key 1 holds the logo screen; after the handover it stays in the manager but is
                // switched off for input, update and draw.
                bxScreen logo = bxGame.screenManager.screens[1];

                Assert.False(logo.IsActive);
                Assert.True(logo.stopInput && logo.stopUpdate && logo.stopDraw);
                Assert.True(screen.IsActive);
                Assert.Equal(1, screen.state);
                // The bike begins on the level's first start position.
                Assert.Equal(Level(screen).startPositions[0].Position, Bike(screen).Position);

                // A whole frame of the running game, drawn as well.
                bxGame.core.RunOneFrame();
                Assert.Equal(1, screen.state);
            });
        }

        [Fact]
        public void Intro_CountdownEndsInTheRacePast15000ms()
        {
            Run(() =>
            {
                screenDriving screen = Driving();
                float last = 0;

                // Steps of 100 ms, capped at 1000 updates, so a countdown that never ends fails
                // the test instead of hanging it.
                bxGame.deltaTime = 100;
                for (int i = 0; i < 1000 && screen.state == 1; i++)
                {
                    // Read before each Update, so last keeps the timer from before the update that
                    // ended state 1; last + 100 > 15000 means last > 14900, so the race did not
                    // begin before the timer was within one step of passing 15000.
                    last = screen.fTimer;
                    screen.Update();
                }

                Assert.Equal(2, screen.state);
                Assert.True(last + 100 > 15000);
                Assert.True(Bike(screen).driving);
            });
        }

        [Fact]
        public void Driving_MovesAlongForwardAndLaysTrail()
        {
            Run(() =>
            {
                screenDriving screen = Driving();
                bxBike bike = Bike(screen);
                Race(screen);
                Vector3 start = bike.Position;

                bxGame.deltaTime = 16;
                bike.Update();
                // One Update at 16 ms moves the bike by Forward × Speed × 16, so Speed is in units
                // per millisecond.
                Assert.Equal(start + bike.Forward * bike.settings.Speed * 16, bike.Position);

                // A done function of () => false never stops the loop early, so exactly the limit
                // of 20 frames runs.
                Frames(screen, 16, () => false, 20);
                // A line across the path just past the start meets the trail, which is one line
                // long until a turn, so ignoring the newest line leaves nothing to meet.
                Vector3 across = start + bike.Forward * 20;
                Vector2 p1 = new Vector2(across.X - 10, across.Z), p2 = new Vector2(across.X + 10, across.Z);
                Assert.True(bike.CheckCollision(p1, p2, 0));
                Assert.False(bike.CheckCollision(p1, p2, 1));
            });
        }

        [Fact]
        public void Turning_LeftTurnsAQuarterAndASecondTurnAddsToTheRest()
        {
            Run(() =>
            {
                screenDriving screen = Driving();
                bxBike bike = Bike(screen);
                Race(screen);
                float start = bike.Rotation;

                Press(screen, Keys.Left);
                Frames(screen, 16, () => false, 10);
                // One press followed by 10 frames completes the quarter turn; the check holds to 5
                // decimal places.
                Assert.Equal(start + MathHelper.PiOver2, bike.Rotation, 5);
                // Each corner the turn fixes in the trail wall stands on the trail's line.
                VertexPositionNormalTexture[] trail = Field<VertexPositionNormalTexture[]>(bike, "vpntTrail");
                Vector2[] lines = Field<Vector2[]>(bike, "v2TrailLines");
                for (int k = 1; k < Field<int>(bike, "iTrailLines"); k++)
                    Assert.Equal(lines[k], new Vector2(trail[2 * k].Position.X, trail[2 * k].Position.Z));

                Press(screen, Keys.Left);
                Frames(screen, 16, () => false, 1);
                Press(screen, Keys.Left);
                Frames(screen, 16, () => false, 20);
                // Three presses give 1.5π in all, so a press made while a turn is still running
                // adds another quarter instead of being lost.
                Assert.Equal(start + MathHelper.Pi * 1.5f, bike.Rotation, 5);
            });
        }

        [Fact]
        public void Camera_StepsThroughTheViewsAndShowsACrash()
        {
            Run(() =>
            {
                screenDriving screen = Driving();
                bxBike bike = Bike(screen);
                Race(screen);
                List<string> seen = new List<string>();

                for (int i = 0; i < 6; i++)
                {
                    Press(screen, Keys.C);
                    seen.Add(positronCamera.cameras[(int)bike.selectedCamera].name);
                }
                // Six presses go through six views and end on default, where the cycle starts
                // over.
                Assert.Equal(new[] { "close", "firstperson", "topdown", "overview", "far", "default" }, seen);

                bike.CollidedWithTrail();
                bike.Update();
                // The crash view is set in currentCamera on the next Update, apart from the
                // selectedCamera that C steps through.
                Assert.Equal(positronCameras.Crashed, bike.currentCamera);
            });
        }

        [Fact]
        public void Crash_IntoAWallAndIntoTheTrailThenBackAtTheStart()
        {
            Run(() =>
            {
                screenDriving screen = Driving();
                bxBike bike = Bike(screen);
                bxLevel level = Level(screen);
                Vector3 start = bike.Position;
                Vector2 front, rear;

                // Straight on from the start runs into the wall at the end of the corridor.
                Race(screen);
                // Stops on the frame the bike collides, within the default limit of 2000 frames.
                Frames(screen, 16, () => bike.collided);
                Probe(bike, out front, out rear);
                Assert.True(bike.collided);
                Assert.False(bike.driving);
                Assert.True(level.CheckCollision(front, rear));
                // Ignoring the newest 3 trail lines, the diagonal meets only the level wall, so
                // this crash came from the wall.
                Assert.False(bike.CheckCollision(front, rear, 3));

                // Once the trail has sunk, the bike is back at the start and the clock ran on.
                float ms = Field<float>(screen, "ms");
                Frames(screen, 16, () => !bike.collided);
                Assert.Equal(start, bike.Position);
                // The clock went on during the crash: more than 900 ms were added while the bike
                // was down.
                Assert.True(Field<float>(screen, "ms") > ms + 900);

                // Three left turns in a row bring the bike back across its own trail.
                bike.driving = true;
                Press(screen, Keys.Left);
                Press(screen, Keys.Left);
                Press(screen, Keys.Left);
                // Capped at 200 frames, long enough for the loop of turns to reach its own trail.
                Frames(screen, 16, () => bike.collided, 200);
                Probe(bike, out front, out rear);
                Assert.True(bike.collided);
                Assert.True(bike.CheckCollision(front, rear, 3));
                Assert.False(level.CheckCollision(front, rear));
            });
        }

        [Fact]
        public void Finish_AtTheExitStopsTheClockOnTheFinishScreen()
        {
            Run(() =>
            {
                screenDriving screen = Driving();
                bxBike bike = Bike(screen);
                bxLevel level = Level(screen);
                Race(screen);
                Frames(screen, 16, () => false, 10);

                // Moves the bike 0.3 of a grid cell along X from the exit position; one frame
                // there ends the race with state 5.
                bike.Position = level.exitPosition + new Vector3(level.gridSize * 0.3f, 0, 0);
                Frames(screen, 16, () => false, 1);
                float ms = Field<float>(screen, "ms");
                Assert.Equal(5, screen.state);
                Assert.False(bike.driving);

                Frames(screen, 16, () => false, 10);
                // Ten more frames leave ms unchanged, so the clock stops at the finish.
                Assert.Equal(ms, Field<float>(screen, "ms"));
                // A full frame also draws the finish screen, so any error in drawing it fails the
                // test.
                bxGame.core.RunOneFrame();
            });
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void MazeLoading_TheMapsColoursMakeStartExitWallsAndSteps(int set)
        {
            Run(() =>
            {
                screenDriving screen = Driving();
                bxLevel level = Level(screen);
                // Loads the maze set given by the theory, 0 to 2.
                screen.LoadLevel(gameMode.Maze, set, 1);
                int w = level.txMap.Width, h = level.txMap.Height;
                Color[] map = new Color[w * h];
                level.txMap.GetData(map);
                int startX = (int)(level.startPositions[0].Position.X / level.gridSize);
                // World X and Z divided by gridSize give the start cell's column and row in the
                // map.
                int startY = (int)(level.startPositions[0].Position.Z / level.gridSize);

                Assert.Equal(Color.Lime, map[startY * w + startX]);
                // level.exit holds cell coordinates (X a column, Z a row), unlike the world-space
                // exitPosition.
                Assert.Equal(Color.Blue, map[(int)level.exit.Z * w + (int)level.exit.X]);
                // Step counts begin at 1 on the exit cell, and the start lies more than one step
                // away.
                Assert.Equal(1, level.iPath[(int)level.exit.X, (int)level.exit.Z]);
                Assert.True(level.iPathStart > 1);

                // Every flat triangle is a low block's top cap, and faces up.
                VertexPositionNormalTexture[] walls = Field<VertexPositionNormalTexture[]>(level, "walls");
                int caps = 0;
                // iWallTriangles counts triangles, three vertices each; only those whose three
                // vertices share one Y are counted as caps.
                for (int t = 0; t < Field<int>(level, "iWallTriangles") * 3; t += 3)
                {
                    if (walls[t].Position.Y != walls[t + 1].Position.Y || walls[t].Position.Y != walls[t + 2].Position.Y) continue;
                    caps++;
                    Assert.All(new[] { walls[t], walls[t + 1], walls[t + 2] }, v => Assert.Equal(Vector3.Up, v.Normal));
                }
                Assert.True(caps > 0);

                // Border cells are skipped so that all four neighbours stay inside the map.
                for (int y = 1; y < h - 1; y++)
                {
                    for (int x = 1; x < w - 1; x++)
                    {
                        int steps = level.iPath[x, y];
                        // Pixels with red above 64 and green below 50 hold 100000 steps; any other
                        // cell above 1 needs a neighbour one step nearer the exit.
                        if (map[y * w + x].R > 64 && map[y * w + x].G < 50)
                            Assert.Equal(100000, steps);
                        else if (steps > 1)
                            Assert.Contains(steps - 1, new[] { level.iPath[x - 1, y], level.iPath[x + 1, y], level.iPath[x, y - 1], level.iPath[x, y + 1] });
                    }
                }

                // From the start cell's centre into a wall beside it crosses a wall segment;
                // within the cell nothing is crossed.
                Vector2 centre = new Vector2(level.startPositions[0].Position.X, level.startPositions[0].Position.Z);
                // Goes left when the pixel left of the start has red above 64, otherwise right.
                int side = map[startY * w + startX - 1].R > 64 ? -1 : 1;
                Assert.True(level.CheckCollision(centre, centre + new Vector2(side * level.gridSize, 0)));
                Assert.False(level.CheckCollision(centre, centre + new Vector2(side * level.gridSize * 0.4f, 0)));

                // Loads set 0 again whatever set was checked, before Dispose starts a new run.
                screen.LoadLevel(gameMode.Maze, 0, 1);
            });
        }
    }
}
