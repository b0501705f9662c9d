/*
 * Builds a playable level from a map texture and draws it. Each pixel's colour marks an open cell,
 * a player start, an AI spawn, the exit, a low block or a tall wall. LoadLevel stores the grid
 * sizes and calls ProcessMap, which turns the pixels into a height map and then into one triangle
 * list of wall faces and caps, a list of collision segments, a single ground quad, and a
 * distance-from-exit grid. UpdatePosition reads that grid to size the exit spiral, while Update
 * animates two particle spirals and grows the level in. RenderGeometry and RenderGround draw the
 * walls and the ground through whichever renderer is active. LoadLevel must run before Update or
 * either render method, because they read the arrays it builds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Lanralin.Engine;
using ProjectMercury;
using ProjectMercury.Renderers;

namespace Lanralin.Game
{
    public class bxLevel : bxRenderable
    {
        /// <summary>
        /// hsbColor tints the wall geometry and hsbGrid tints the ground quad; both are created
        /// fresh by each LoadLevel.
        /// </summary>
        public bxHSB hsbColor, hsbGrid;
        /// <summary>
        /// Added to startScale once per Update, multiplied by bxGame.deltaTime, so growing from 0
        /// to 1 takes 2000 units of deltaTime.
        /// </summary>
        public const float startScaleRate = 0.0005f;

        /// <summary>
        /// The brightness, saturation and spiral-size values in UpdatePosition are interpolated
        /// linearly between these bounds. A cell far from the exit gets the Min value and a cell
        /// next to it gets the Max value.
        /// </summary>
        public float fMaxB = 1.2f, fMinB = 0.5f, fMinS, fMaxS = 1;
        /// <summary>
        /// Distance value of the cell under startPositions[0], read from iPath after the maze fill.
        /// </summary>
        public int iPathStart;
        /// <summary>
        /// World units per map pixel: map cell (x, y) covers x*gridSize to (x+1)*gridSize on X, and
        /// the same with y on Z.
        /// </summary>
        public float gridSize = 66;
        /// <summary>
        /// Height range for low blocks made by pixels with red above 250. The top cap is only drawn
        /// when a height stays below gridWallsMin.
        /// </summary>
        private float gridMin = 15, gridMax = 35;
        /// <summary>
        /// Height range for tall walls made by pixels with red from 65 to 250.
        /// </summary>
        private float gridWallsMin = 100, gridWallsMax = 200;
        public float m_fPulsate, m_fHue;

        /// <summary>
        /// The four tc values cut the wall texture into quadrants, each inset by 1/128 from its
        /// edges so that filtered samples do not reach into the neighbouring region.
        /// </summary>
        private const float tc1 = 0.0078125f; /* 1/128 */
        private const float tc2 = 0.4921875f; /* 63/128 */
        private const float tc3 = 0.5078125f; /* 65/128 */
        private const float tc4 = 0.9921875f; /* 127/128 */

        /// <summary>
        /// Filled in the order the map scan meets the pixels, row by row. startPositions holds up
        /// to four entries and aiPositions up to six.
        /// </summary>
        public bxStartPosition[] startPositions, aiPositions;
        /// <summary>
        /// Triangle list rebuilt by ProcessMap with 6 vertices per face. iWallTriangles counts how
        /// many triangles of it are drawn.
        /// </summary>
        private VertexPositionNormalTexture[] walls;
        private int iWallTriangles;
        private bxTexture txWalls;

        /// <summary>
        /// Collision segments stored as consecutive pairs, where entries 2k and 2k+1 are the two
        /// ends of segment k. iWallLines counts the entries, not the segments.
        /// </summary>
        public Vector2[] v2Walls;
        public int iWallLines;

        /// <summary>
        /// Four vertices of the ground quad, drawn as a two-triangle strip.
        /// </summary>
        private VertexPositionNormalTexture[] grid;
        private bxTexture txGrid;

        public Texture2D txMap;

        /// <summary>
        /// Indexed [x, y]. It holds 0 for an open cell the fill has not reached, 100000 for a wall
        /// or block, and otherwise the step count from the exit, where the exit itself is 1.
        /// </summary>
        public int[,] iPath;
        /// <summary>
        /// One more than the largest step count the fill produced. It is the divisor in
        /// UpdatePosition's interpolation.
        /// </summary>
        public int iPathMax;
        /// <summary>
        /// Grows from 0 toward 1 and flattens wall heights and tints while it is below 1, which
        /// makes the level rise out of the ground.
        /// </summary>
        public float startScale = 0;

        private int width, height;

        /// <summary>
        /// exit holds the exit's map cell in X and Z, while exitPosition holds the world-space
        /// centre of that cell. Both stay zero when the map has no exit pixel.
        /// </summary>
        public Vector3 exit, exitPosition;

        public ParticleEffect peSpiral1, peSpiral2;
        /// <summary>
        /// fSpirals bounces between 0 and 1 and sets the height of the spiral particles.
        /// fSpiralAngle keeps increasing and sets their position around the circle, and
        /// fSpiralDirection (+1 or -1) is the current direction of the bounce.
        /// </summary>
        private float fSpirals = 0, fSpiralAngle = 0, fSpiralAdd = 0, fSpiralDirection = 1, fSpiralWidth = 1, fSpiralHeight = 1;
        /// <summary>
        /// Bounds for the exit spiral's height and radius. LoadLevel overwrites them from its grid
        /// arguments.
        /// </summary>
        private float fMinSH, fMaxSH = 1, fMaxSW = 1, fMinSW;

        /// <summary>
        /// Creates the textures and particle effects but builds no level, so LoadLevel has to be
        /// called before this object is updated or drawn.
        /// </summary>
        public bxLevel()
        {
            txWalls = new bxTexture("textures\\levels\\walls_hires", null, "textures\\levels\\walls");
            txGrid = new bxTexture("textures\\levels\\grid_hires", null, "textures\\levels\\grid");

            // Both spiral effects fade their particles from white to orange by changing the first
            // emitter's first modifier. The cast expects that modifier to be a
            // ColourInterpolator2.
            peSpiral1 = bxGame.particleManager.Add("spiral1");
            ((peSpiral1.Emitters[0].Modifiers[0]) as ProjectMercury.Modifiers.ColourInterpolator2).InitialColour = new Vector3(1, 1, 1);
            ((peSpiral1.Emitters[0].Modifiers[0]) as ProjectMercury.Modifiers.ColourInterpolator2).FinalColour = new Vector3(1, 0.4f, 0);

            peSpiral2 = bxGame.particleManager.Add("spiral2");
            ((peSpiral2.Emitters[0].Modifiers[0]) as ProjectMercury.Modifiers.ColourInterpolator2).InitialColour = new Vector3(1, 1, 1);
            ((peSpiral2.Emitters[0].Modifiers[0]) as ProjectMercury.Modifiers.ColourInterpolator2).FinalColour = new Vector3(1, 0.4f, 0);
        }

        /// <summary>
        /// Same setup as the parameterless constructor, then loads the named map using the field
        /// defaults for all grid sizes.
        /// </summary>
        public bxLevel(string level)
        {
            txWalls = new bxTexture("textures\\levels\\walls_hires", null, "textures\\levels\\walls");
            txGrid = new bxTexture("textures\\levels\\grid_hires", null, "textures\\levels\\grid");

            peSpiral1 = bxGame.particleManager.Add("spiral1");
            ((peSpiral1.Emitters[0].Modifiers[0]) as ProjectMercury.Modifiers.ColourInterpolator2).InitialColour = new Vector3(1, 1, 1);
            ((peSpiral1.Emitters[0].Modifiers[0]) as ProjectMercury.Modifiers.ColourInterpolator2).FinalColour = new Vector3(1, 0.4f, 0);

            peSpiral2 = bxGame.particleManager.Add("spiral2");
            ((peSpiral2.Emitters[0].Modifiers[0]) as ProjectMercury.Modifiers.ColourInterpolator2).InitialColour = new Vector3(1, 1, 1);
            ((peSpiral2.Emitters[0].Modifiers[0]) as ProjectMercury.Modifiers.ColourInterpolator2).FinalColour = new Vector3(1, 0.4f, 0);

            LoadLevel(level, gridSize, gridMin, gridMax, gridWallsMin, gridWallsMax);
        }

        /// <summary>
        /// The grid sizes are stored before the map texture is loaded and ProcessMap runs, because
        /// ProcessMap reads every one of them.
        /// </summary>
        public void LoadLevel(string inMapName, float inGridSize, float inGridMin, float inGridMax, float inGridWallsMin, float inGridWallsMax)
        {
            gridSize = inGridSize;
            gridMin = inGridMin;
            gridMax = inGridMax;
            gridWallsMin = inGridWallsMin;
            gridWallsMax = inGridWallsMax;

            // Sets the exit spiral bounds. Far from the exit the spiral is as tall as the tallest
            // wall and 2.5 cells wide, and next to the exit it shrinks to 0.01 high and a tenth of
            // a cell wide. With gridSize 66 the radius runs from 26.4 down to 6.6.
            fMinSH = inGridWallsMax;
            fMinSW = inGridSize / 2.5f;
            fMaxSH = 0.01f;
            fMaxSW = (inGridSize / 10);

            txMap = bxGame.content.Load<Texture2D>(inMapName);

            fSpirals = 0;

            // A random hue from 0 to 359 at saturation 0.25 and brightness 1, so each load gets a
            // new wall colour.
            hsbColor = new bxHSB((int)(bxGame.random.NextFloat() * 360), 0.25f, 1);
            hsbGrid = new bxHSB(hsbColor.B, 0, 0);

            ProcessMap();
        }

        public void Reset(int colour)
        {
            // Looks up a hue by index in positronBike.Colors and applies it to the walls.
            SetHue(positronBike.Colors[colour]);
        }

        public void SetHue(float hue)
        {
            m_fHue = hue;
            hsbColor.H = hue;
        }

        public void SetGroundHue(float hue)
        {
            hsbGrid.H = hue;
        }

        /// <summary>
        /// Makes three passes over the map. The first classifies pixels into heightMap, the second
        /// and third emit wall faces, and the last part fills iPath with step counts from the exit.
        /// </summary>
        private void ProcessMap()
        {
            height = txMap.Height;
            width = txMap.Width;

            startPositions = new bxStartPosition[4];
            aiPositions = new bxStartPosition[6];
            exit = Vector3.Zero;
            exitPosition = Vector3.Zero;

            fSpirals = 0;

            // Row-major with index y*width+x. A cell with value 0 is open floor, and any positive
            // value is the height of a block or wall.
            float[] heightMap = new float[width * height];

            Color[] map = new Color[width * height];

            txMap.GetData<Color>(map);

            // Fixed capacity of 30000 vertices, which is 5000 six-vertex faces, for every face the
            // passes below emit.
            walls = new VertexPositionNormalTexture[30000];
            iWallTriangles = 0;

            v2Walls = new Vector2[30000];
            iWallLines = 0;

            int mapIndex = 0;
            int meshIndex = 0;

            float h, size;
            // Widths of the two random height bands, with defaults of 20 for low blocks and 100
            // for walls.
            float range = gridMax - gridMin;
            float range2 = gridWallsMax - gridWallsMin;
            int iStart = 0;
            int iAI = 0;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    mapIndex = (y * width) + x;

                    // The colour tests are checked in order, so the first match wins. Green is a
                    // start, yellow is an AI spawn facing 270 degrees, white is an AI spawn facing
                    // 90 degrees, pure blue is the exit, red above 250 is a low block, red from 65
                    // to 250 is a wall, and anything else is open floor. As an example, pixel (3,
                    // 2) with gridSize 66 places a spawn at world (231, 0, 165), the centre of
                    // that cell.
                    if (map[mapIndex].G > 200 && map[mapIndex].R < 50 && map[mapIndex].B < 50)
                    {
                        // start positions
                        startPositions[iStart] = new bxStartPosition(new Vector3((x + 0.5f) * gridSize, 0, (y + 0.5f) * gridSize), 0);
                        iStart++;
                        heightMap[mapIndex] = 0;
                    }
                    else if (map[mapIndex].R > 200 && map[mapIndex].G > 200 && map[mapIndex].B < 50)
                    {
                        // ai positions
                        aiPositions[iAI] = new bxStartPosition(new Vector3((x + 0.5f) * gridSize, 0, (y + 0.5f) * gridSize), MathHelper.ToRadians(270));
                        iAI++;
                        heightMap[mapIndex] = 0;
                    }
                    else if (map[mapIndex].R > 200 && map[mapIndex].G > 200 && map[mapIndex].B > 200)
                    {
                        // ai positions
                        aiPositions[iAI] = new bxStartPosition(new Vector3((x + 0.5f) * gridSize, 0, (y + 0.5f) * gridSize), MathHelper.ToRadians(90));
                        iAI++;
                        heightMap[mapIndex] = 0;
                    }
                    else if (map[mapIndex].B > 250 && map[mapIndex].R < 50 && map[mapIndex].G < 50)
                    {
                        // exit
                        exit.X = x;
                        // The exit cell's heightMap entry is not written here, so it keeps the
                        // array's initial 0 and counts as open floor.
                        exit.Z = y;

                        exitPosition.X = (x + 0.5f) * gridSize;
                        exitPosition.Z = (y + 0.5f) * gridSize;
                    }
                    else if (map[mapIndex].R > 250)
                    {
                        // Random height from gridMin to gridMax, which is 15 to 35 with the
                        // defaults.
                        heightMap[mapIndex] = gridMin + (bxGame.random.NextFloat() * range);
                    }
                    else if (map[mapIndex].R > 64)
                    {
                        // Random height from gridWallsMin to gridWallsMax, which is 100 to 200
                        // with the defaults.
                        heightMap[mapIndex] = gridWallsMin + (bxGame.random.NextFloat() * range2);
                    }
                    else
                    {
                        heightMap[mapIndex] = 0;
                    }
                }
            }

            // First face pass. For each open interior cell it adds a face on every side shared
            // with a block or wall, using the neighbour's height and the texture's lower-right
            // quadrant. Each face also records its top edge as a collision segment. Border cells
            // are skipped, so a neighbour index never leaves the array.
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    mapIndex = (y * width) + x;

                    if (heightMap[mapIndex] == 0)
                    {
                        // top
                        if (heightMap[mapIndex - width] > 0)
                        {
                            h = heightMap[mapIndex - width];

                            // Each face is a quad split into two triangles, spanning from +h down
                            // to -h on Y, so it reaches as far below the ground plane as above it.
                            walls[meshIndex + 0] = new VertexPositionNormalTexture(new Vector3(x * gridSize, h, y * gridSize), Vector3.Backward, new Vector2(tc3, tc3));
                            walls[meshIndex + 1] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, h, y * gridSize), Vector3.Backward, new Vector2(tc4, tc3));
                            walls[meshIndex + 2] = new VertexPositionNormalTexture(new Vector3(x * gridSize, -h, y * gridSize), Vector3.Backward, new Vector2(tc3, tc4));
                            walls[meshIndex + 3] = new VertexPositionNormalTexture(new Vector3(x * gridSize, -h, y * gridSize), Vector3.Backward, new Vector2(tc3, tc4));
                            walls[meshIndex + 4] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, h, y * gridSize), Vector3.Backward, new Vector2(tc4, tc3));
                            walls[meshIndex + 5] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, -h, y * gridSize), Vector3.Backward, new Vector2(tc4, tc4));

                            // Only the top edge's two X/Z points are kept. CheckCollision
                            // therefore treats every face as a 2D line on the ground plane.
                            v2Walls[iWallLines] = new Vector2(walls[meshIndex].Position.X, walls[meshIndex].Position.Z);
                            v2Walls[iWallLines + 1] = new Vector2(walls[meshIndex + 1].Position.X, walls[meshIndex + 1].Position.Z);
                            iWallLines += 2;

                            meshIndex += 6;
                            iWallTriangles += 2;
                        }

                        // bottom
                        if (heightMap[mapIndex + width] > 0)
                        {
                            h = heightMap[mapIndex + width];

                            walls[meshIndex + 0] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, h, (y + 1) * gridSize), Vector3.Forward, new Vector2(tc3, tc3));
                            walls[meshIndex + 1] = new VertexPositionNormalTexture(new Vector3(x * gridSize, h, (y + 1) * gridSize), Vector3.Forward, new Vector2(tc4, tc3));
                            walls[meshIndex + 2] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, -h, (y + 1) * gridSize), Vector3.Forward, new Vector2(tc3, tc4));
                            walls[meshIndex + 3] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, -h, (y + 1) * gridSize), Vector3.Forward, new Vector2(tc3, tc4));
                            walls[meshIndex + 4] = new VertexPositionNormalTexture(new Vector3(x * gridSize, h, (y + 1) * gridSize), Vector3.Forward, new Vector2(tc4, tc3));
                            walls[meshIndex + 5] = new VertexPositionNormalTexture(new Vector3(x * gridSize, -h, (y + 1) * gridSize), Vector3.Forward, new Vector2(tc4, tc4));

                            v2Walls[iWallLines] = new Vector2(walls[meshIndex].Position.X, walls[meshIndex].Position.Z);
                            v2Walls[iWallLines + 1] = new Vector2(walls[meshIndex + 1].Position.X, walls[meshIndex + 1].Position.Z);
                            iWallLines += 2;

                            meshIndex += 6;
                            iWallTriangles += 2;
                        }

                        // left
                        if (heightMap[mapIndex - 1] > 0)
                        {
                            h = heightMap[mapIndex - 1];

                            walls[meshIndex + 0] = new VertexPositionNormalTexture(new Vector3(x * gridSize, h, (y + 1) * gridSize), Vector3.Right, new Vector2(tc3, tc3));
                            walls[meshIndex + 1] = new VertexPositionNormalTexture(new Vector3(x * gridSize, h, y * gridSize), Vector3.Right, new Vector2(tc4, tc3));
                            walls[meshIndex + 2] = new VertexPositionNormalTexture(new Vector3(x * gridSize, -h, (y + 1) * gridSize), Vector3.Right, new Vector2(tc3, tc4));
                            walls[meshIndex + 3] = new VertexPositionNormalTexture(new Vector3(x * gridSize, -h, (y + 1) * gridSize), Vector3.Right, new Vector2(tc3, tc4));
                            walls[meshIndex + 4] = new VertexPositionNormalTexture(new Vector3(x * gridSize, h, y * gridSize), Vector3.Right, new Vector2(tc4, tc3));
                            walls[meshIndex + 5] = new VertexPositionNormalTexture(new Vector3(x * gridSize, -h, y * gridSize), Vector3.Right, new Vector2(tc4, tc4));

                            v2Walls[iWallLines] = new Vector2(walls[meshIndex].Position.X, walls[meshIndex].Position.Z);
                            v2Walls[iWallLines + 1] = new Vector2(walls[meshIndex + 1].Position.X, walls[meshIndex + 1].Position.Z);
                            iWallLines += 2;

                            meshIndex += 6;
                            iWallTriangles += 2;
                        }

                        // right
                        if (heightMap[mapIndex + 1] > 0)
                        {
                            h = heightMap[mapIndex + 1];

                            walls[meshIndex + 0] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, h, y * gridSize), Vector3.Left, new Vector2(tc3, tc3));
                            walls[meshIndex + 1] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, h, (y + 1) * gridSize), Vector3.Left, new Vector2(tc4, tc3));
                            walls[meshIndex + 2] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, -h, y * gridSize), Vector3.Left, new Vector2(tc3, tc4));
                            walls[meshIndex + 3] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, -h, y * gridSize), Vector3.Left, new Vector2(tc3, tc4));
                            walls[meshIndex + 4] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, h, (y + 1) * gridSize), Vector3.Left, new Vector2(tc4, tc3));
                            walls[meshIndex + 5] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, -h, (y + 1) * gridSize), Vector3.Left, new Vector2(tc4, tc4));

                            v2Walls[iWallLines] = new Vector2(walls[meshIndex].Position.X, walls[meshIndex].Position.Z);
                            v2Walls[iWallLines + 1] = new Vector2(walls[meshIndex + 1].Position.X, walls[meshIndex + 1].Position.Z);
                            iWallLines += 2;

                            meshIndex += 6;
                            iWallTriangles += 2;
                        }
                    }
                }
            }

            // Second face pass, over every cell including the border. A block shorter than
            // gridWallsMin gets a top cap from the texture's upper-right quadrant. Each block or
            // wall also gets a side face toward any taller neighbour, using the left half of the
            // texture. No collision segments are added in this pass.
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    mapIndex = (y * width) + x;

                    if (heightMap[mapIndex] > 0)
                    {
                        // wall
                        size = heightMap[mapIndex];

                        // Only the low blocks pass this test, since every tall wall is at least
                        // gridWallsMin high, so tall walls have no cap.
                        if (size < gridWallsMin)
                        {
                            // top
                            walls[meshIndex + 0] = new VertexPositionNormalTexture(new Vector3(x * gridSize, size, y * gridSize), Vector3.Up, new Vector2(tc3, tc1));
                            walls[meshIndex + 1] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, size, y * gridSize), Vector3.Up, new Vector2(tc4, tc1));
                            walls[meshIndex + 2] = new VertexPositionNormalTexture(new Vector3(x * gridSize, size, (y + 1) * gridSize), Vector3.Up, new Vector2(tc3, tc2));
                            walls[meshIndex + 3] = new VertexPositionNormalTexture(new Vector3(x * gridSize, size, (y + 1) * gridSize), Vector3.Up, new Vector2(tc3, tc2));
                            walls[meshIndex + 4] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, size, y * gridSize), Vector3.Up, new Vector2(tc4, tc1));
                            walls[meshIndex + 5] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, size, (y + 1) * gridSize), Vector3.Up, new Vector2(tc4, tc2));

                            meshIndex += 6;
                            iWallTriangles += 2;
                        }

                        // top
                        if (y > 0 && heightMap[mapIndex] < heightMap[mapIndex - width])
                        {
                            h = heightMap[mapIndex - width];

                            walls[meshIndex + 0] = new VertexPositionNormalTexture(new Vector3(x * gridSize, h, y * gridSize), Vector3.Backward, new Vector2(tc1, tc1));
                            walls[meshIndex + 1] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, h, y * gridSize), Vector3.Backward, new Vector2(tc2, tc1));
                            walls[meshIndex + 2] = new VertexPositionNormalTexture(new Vector3(x * gridSize, -h, y * gridSize), Vector3.Backward, new Vector2(tc1, tc4));
                            walls[meshIndex + 3] = new VertexPositionNormalTexture(new Vector3(x * gridSize, -h, y * gridSize), Vector3.Backward, new Vector2(tc1, tc4));
                            walls[meshIndex + 4] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, h, y * gridSize), Vector3.Backward, new Vector2(tc2, tc1));
                            walls[meshIndex + 5] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, -h, y * gridSize), Vector3.Backward, new Vector2(tc2, tc4));

                            meshIndex += 6;
                            iWallTriangles += 2;
                        }

                        // bottom
                        if (y < height - 1 && heightMap[mapIndex] < heightMap[mapIndex + width])
                        {
                            h = heightMap[mapIndex + width];

                            walls[meshIndex + 0] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, h, (y + 1) * gridSize), Vector3.Forward, new Vector2(tc1, tc1));
                            walls[meshIndex + 1] = new VertexPositionNormalTexture(new Vector3(x * gridSize, h, (y + 1) * gridSize), Vector3.Forward, new Vector2(tc2, tc1));
                            walls[meshIndex + 2] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, -h, (y + 1) * gridSize), Vector3.Forward, new Vector2(tc1, tc4));
                            walls[meshIndex + 3] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, -h, (y + 1) * gridSize), Vector3.Forward, new Vector2(tc1, tc4));
                            walls[meshIndex + 4] = new VertexPositionNormalTexture(new Vector3(x * gridSize, h, (y + 1) * gridSize), Vector3.Forward, new Vector2(tc2, tc1));
                            walls[meshIndex + 5] = new VertexPositionNormalTexture(new Vector3(x * gridSize, -h, (y + 1) * gridSize), Vector3.Forward, new Vector2(tc2, tc4));

                            meshIndex += 6;
                            iWallTriangles += 2;
                        }

                        // left
                        if (x > 0 && heightMap[mapIndex] < heightMap[mapIndex - 1])
                        {
                            h = heightMap[mapIndex - 1];

                            walls[meshIndex + 0] = new VertexPositionNormalTexture(new Vector3(x * gridSize, h, (y + 1) * gridSize), Vector3.Right, new Vector2(tc1, tc1));
                            walls[meshIndex + 1] = new VertexPositionNormalTexture(new Vector3(x * gridSize, h, y * gridSize), Vector3.Right, new Vector2(tc2, tc1));
                            walls[meshIndex + 2] = new VertexPositionNormalTexture(new Vector3(x * gridSize, -h, (y + 1) * gridSize), Vector3.Right, new Vector2(tc1, tc4));
                            walls[meshIndex + 3] = new VertexPositionNormalTexture(new Vector3(x * gridSize, -h, (y + 1) * gridSize), Vector3.Right, new Vector2(tc1, tc4));
                            walls[meshIndex + 4] = new VertexPositionNormalTexture(new Vector3(x * gridSize, h, y * gridSize), Vector3.Right, new Vector2(tc2, tc1));
                            walls[meshIndex + 5] = new VertexPositionNormalTexture(new Vector3(x * gridSize, -h, y * gridSize), Vector3.Right, new Vector2(tc2, tc4));

                            meshIndex += 6;
                            iWallTriangles += 2;
                        }

                        // right
                        if (x < width - 1 && heightMap[mapIndex] < heightMap[mapIndex + 1])
                        {
                            h = heightMap[mapIndex + 1];

                            walls[meshIndex + 0] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, h, y * gridSize), Vector3.Left, new Vector2(tc1, tc1));
                            walls[meshIndex + 1] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, h, (y + 1) * gridSize), Vector3.Left, new Vector2(tc2, tc1));
                            walls[meshIndex + 2] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, -h, y * gridSize), Vector3.Left, new Vector2(tc1, tc4));
                            walls[meshIndex + 3] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, -h, y * gridSize), Vector3.Left, new Vector2(tc1, tc4));
                            walls[meshIndex + 4] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, h, (y + 1) * gridSize), Vector3.Left, new Vector2(tc2, tc1));
                            walls[meshIndex + 5] = new VertexPositionNormalTexture(new Vector3((x + 1) * gridSize, -h, (y + 1) * gridSize), Vector3.Left, new Vector2(tc2, tc4));

                            meshIndex += 6;
                            iWallTriangles += 2;
                        }
                    }
                }
            }

            // One quad over the whole map at height 0. The texture coordinates run from 0 to width
            // and from 0 to height, which is one unit per cell, so a wrapping sampler repeats the
            // grid texture once per cell.
            grid = new VertexPositionNormalTexture[4];

            grid[0] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), Vector3.Up, new Vector2(0, 0));
            grid[1] = new VertexPositionNormalTexture(new Vector3(width * gridSize, 0, 0), Vector3.Up, new Vector2(width, 0));
            grid[2] = new VertexPositionNormalTexture(new Vector3(0, 0, height * gridSize), Vector3.Up, new Vector2(0, height));
            grid[3] = new VertexPositionNormalTexture(new Vector3(width * gridSize, 0, height * gridSize), Vector3.Up, new Vector2(width, height));

            // Every cell starts as 0 if open or 100000 if solid. The exit is then seeded with 1.
            iPath = new int[width, height];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    mapIndex = (y * width) + x;

                    if (heightMap[mapIndex] == 0)
                    {
                        iPath[x, y] = 0;
                    }
                    else
                    {
                        iPath[x, y] = 100000;
                    }
                }
            }

            // solve maze here!

            iPath[(int)exit.X,(int)exit.Z] = 1;

            int iChanges = 1;
            int iNum = 0;

            // Breadth-first fill, one sweep per distance. Sweep n gives every open neighbour of a
            // cell marked n the value n+1. The loop ends after a sweep that changes nothing, so
            // open cells the exit cannot reach keep 0. For example, with the exit at 1 and a
            // farthest cell of 5, the sweeps run with iNum from 1 to 5, the fifth sweep changes
            // nothing, and iPathMax becomes 6.
            while (iChanges > 0)
            {
                iNum++;
                iChanges = 0;

                // Only interior cells spread values, so the ±1 neighbour indices stay inside the
                // grid.
                for (int x = 1; x < width - 1; x++)
                {
                    for (int y = 1; y < height - 1; y++)
                    {
                        if (iPath[x, y] == iNum)
                        {
                            if (iPath[x, y - 1] == 0)
                            {
                                iPath[x, y - 1] = iNum + 1;
                                iChanges++;
                            }

                            if (iPath[x, y + 1] == 0)
                            {
                                iPath[x, y + 1] = iNum + 1;
                                iChanges++;
                            }

                            if (iPath[x - 1, y] == 0)
                            {
                                iPath[x - 1, y] = iNum + 1;
                                iChanges++;
                            }

                            if (iPath[x + 1, y] == 0)
                            {
                                iPath[x + 1, y] = iNum + 1;
                                iChanges++;
                            }
                        }
                    }
                }
            }

            // Divides the spawn's cell-centre position back into a cell index, so (231, 165) with
            // gridSize 66 becomes cell (3, 2). The map must contain at least one start pixel,
            // because startPositions[0] is read here.
            iPathStart = iPath[(int)(startPositions[0].Position.X / gridSize), (int)(startPositions[0].Position.Z / gridSize)];
            iPathMax = iNum + 1;
        }

        /// <summary>
        /// Returns true as soon as Positron.Intersects reports a crossing between the segment p1 to
        /// p2 and any stored wall segment, so the cost grows with the number of segments. Only
        /// faces from the first face pass are included.
        /// </summary>
        public bool CheckCollision(Vector2 p1, Vector2 p2)
        {
            bool bIntersect = false;

            if (iWallLines > 0)
            {
                for (int i = 0; i < iWallLines; i += 2)
                {
                    bIntersect = Positron.Intersects(ref p1, ref p2, ref v2Walls[i], ref v2Walls[i + 1]);
                    if (bIntersect == true)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void UpdatePosition(Vector3 pos)
        {
            // The world position is converted to a map cell by dividing by gridSize and
            // truncating. The position has to lie inside the map so the index stays in range.
            int iPosition = iPath[(int)(pos.X / gridSize), (int)(pos.Z / gridSize)];

            // Linear blend between the bounds: the value equals Min when iPosition equals iPathMax
            // and equals Max when iPosition is 0. For example, with iPathMax 40, iPosition 10 and
            // the default brightness bounds, the result is 0.7/40*30+0.5 = 1.025.
            float bright = ((fMaxB - fMinB) / iPathMax) * (iPathMax - iPosition) + fMinB;
            float sat = ((fMaxS - fMinS) / iPathMax) * (iPathMax - iPosition) + fMinS;

            // The same blend sizes the exit spiral. Using the bounds set in LoadLevel, the spiral
            // is about the tallest wall's height and 2.5 cells wide far from the exit, and it
            // shrinks as the position nears the exit.
            fSpiralHeight = ((fMaxSH - fMinSH) / iPathMax) * (iPathMax - iPosition) + fMinSH;
            fSpiralWidth = ((fMaxSW - fMinSW) / iPathMax) * (iPathMax - iPosition) + fMinSW;

            hsbColor.B = bright;
            hsbColor.S = sat;

            hsbGrid.B = bright;
            hsbGrid.S = 0;

            hsbGrid.B = 0.5f;
            hsbGrid.S = 1;

            hsbColor.B = 1;
            hsbColor.S = 1;
        }

        public void UpdateColor(Vector3 start, Vector3 current, Vector3 end)
        {
        }

        /// <summary>
        /// Runs every frame. It grows startScale, bounces the spiral height value, advances the
        /// spiral angle, and emits one particle burst per spiral.
        /// </summary>
        public override void Update()
        {
            if (startScale < 1)
            {
                startScale += (startScaleRate * bxGame.deltaTime);
            }

            // fSpirals moves by deltaTime/1000 per frame, and the angle moves six pi per 1000
            // units of deltaTime, which is three full turns.
            fSpirals += fSpiralDirection * (bxGame.deltaTime / 1000);
            fSpiralAngle += (bxGame.deltaTime / 1000) * (MathHelper.Pi * 6);

            // Clamping to the bound and reversing direction makes fSpirals move back and forth
            // between 0 and 1 instead of drifting.
            if (fSpirals > 1)
            {
                fSpiralDirection = -1;
                fSpirals = 1;
            }
            else if (fSpirals < 0)
            {
                fSpiralDirection = 1;
                fSpirals = 0;
            }

            Vector3 pos;

            // The exit spiral is emitted only when exit is non-zero. Its height is fSpirals times
            // fSpiralHeight and its radius is fSpiralWidth, both sized by UpdatePosition.
            if (exit != Vector3.Zero)
            {
                // exit particles
                pos = exitPosition;
                pos.Y = (fSpirals * fSpiralHeight);
                pos.X += (float)Math.Sin(fSpiralAngle) * fSpiralWidth;
                pos.Z += (float)Math.Cos(fSpiralAngle) * fSpiralWidth;

                peSpiral1.Trigger(ref pos);
            }

            // The start spiral has fixed sizes: it circles startPositions[0] at radius 15 and
            // rises up to 5.
            pos = Vector3.Zero;
            pos.Y = (fSpirals * 5);
            pos.X = startPositions[0].Position.X + ((float)Math.Sin(fSpiralAngle) * 15);
            pos.Z = startPositions[0].Position.Z + ((float)Math.Cos(fSpiralAngle) * 15);

            peSpiral2.Trigger(ref pos);
        }

        /// <summary>
        /// Draws the whole wall list in one call. Triangles wound counter-clockwise are culled, so
        /// the vertex order of each face decides which side of it stays visible.
        /// </summary>
        public override void RenderGeometry(ref bxFPSCamera inCamera)
        {
            bxGame.device.RasterizerState = RasterizerState.CullCounterClockwise;

            bxGame.device.BlendState = BlendState.Opaque;
            bxGame.device.DepthStencilState = DepthStencilState.Default;

            Matrix inWorld = Matrix.Identity;

            // The HSB colour's Vector3 is scaled by 1/255 before being used as the tint.
            Vector3 v3Tint = hsbColor.Vector3 / 255;

            // While the level is growing in, Y is scaled by startScale and the tint is dimmed by
            // the same factor. At startScale 0.5, a 200-high wall shows as 100 high at half
            // brightness.
            if (startScale < 1)
            {
                inWorld *= Matrix.CreateScale(new Vector3(1, startScale, 1));
                v3Tint *= startScale;
            }

            // The deferred path binds a normal map but no tint. The forward path instead passes a
            // tint and the inverse transpose of the world matrix, which is what transforms normals
            // correctly under the non-uniform Y scale.
            if (bxGame.renderManager.type == bxRendererType.deferred)
            {
                /* DEFERRED */
                bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_World"].SetValue(inWorld);
                bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldView"].SetValue(inWorld * inCamera.viewMatrix);
                bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldViewProjection"].SetValue(inWorld * inCamera.viewMatrix * inCamera.projectionMatrix);

                bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Diffuse"].SetValue(txWalls.diffuse);
                bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Normal"].SetValue(txWalls.normal);
                bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Material"].SetValue(txWalls.material);

                bxDeferredRenderer.fxDeferredRenderBuffers.Techniques[0].Passes[0].Apply();
            }
            else if (bxGame.renderManager.type == bxRendererType.forward)
            {
                /* FORWARD */
                bxForwardRenderer.fxRender.Parameters["p_mtx_World"].SetValue(inWorld);
                bxForwardRenderer.fxRender.Parameters["p_mtx_WorldView"].SetValue(inWorld * inCamera.viewMatrix);
                bxForwardRenderer.fxRender.Parameters["p_mtx_WorldViewProjection"].SetValue(inWorld * inCamera.viewMatrix * inCamera.projectionMatrix);
                bxForwardRenderer.fxRender.Parameters["p_mtx_InverseTransposeWorld"].SetValue(Matrix.Transpose(Matrix.Invert(inWorld)));

                bxForwardRenderer.fxRender.Parameters["p_f3_Tint"].SetValue(v3Tint);

                bxForwardRenderer.fxRender.Parameters["p_tx_Diffuse"].SetValue(txWalls.diffuse);
                bxForwardRenderer.fxRender.Parameters["p_tx_Material"].SetValue(txWalls.material);

                bxForwardRenderer.fxRender.Techniques[0].Passes[0].Apply();
            }

            bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleList, walls, 0, iWallTriangles);
        }

        /// <summary>
        /// Draws the ground quad after the walls. Additive blending with a read-only depth test
        /// lets the grid add light where it is not hidden by walls, without writing depth itself.
        /// </summary>
        public void RenderGround(ref bxFPSCamera inCamera)
        {
            // The ground tint is scaled by 1/255 like the wall tint, and it fades in with
            // startScale in the same way.
            Vector3 col = hsbGrid.Vector3 / 255;

            if (startScale < 1)
            {
                col *= startScale;
            }

            bxGame.device.BlendState = BlendState.Additive;
            bxGame.device.DepthStencilState = DepthStencilState.DepthRead;

            if (bxGame.renderManager.type == bxRendererType.deferred)
            {
                /* DEFERRED */
                bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_World"].SetValue(Matrix.Identity);
                bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldView"].SetValue(Matrix.Identity * inCamera.viewMatrix);
                bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldViewProjection"].SetValue(Matrix.Identity * inCamera.viewMatrix * inCamera.projectionMatrix);

                bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Diffuse"].SetValue(txGrid.diffuse);
                bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Normal"].SetValue(txGrid.normal);
                bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Material"].SetValue(txGrid.material);

                bxDeferredRenderer.fxDeferredRenderBuffers.Techniques[0].Passes[0].Apply();
            }
            else if (bxGame.renderManager.type == bxRendererType.forward)
            {
                /* FORWARD */
                bxForwardRenderer.fxRender.Parameters["p_mtx_World"].SetValue(Matrix.Identity);
                bxForwardRenderer.fxRender.Parameters["p_mtx_WorldView"].SetValue(Matrix.Identity * inCamera.viewMatrix);
                bxForwardRenderer.fxRender.Parameters["p_mtx_WorldViewProjection"].SetValue(Matrix.Identity * inCamera.viewMatrix * inCamera.projectionMatrix);

                bxForwardRenderer.fxRender.Parameters["p_f3_Tint"].SetValue(col);

                bxForwardRenderer.fxRender.Parameters["p_tx_Diffuse"].SetValue(txGrid.diffuse);
                bxForwardRenderer.fxRender.Parameters["p_tx_Material"].SetValue(txGrid.material);

                bxForwardRenderer.fxRender.Techniques[0].Passes[0].Apply();
            }

            // The four vertices form two triangles as a strip, so the order of the corners in grid
            // matters.
            bxGame.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, grid, 0, 2);
        }
    }
}
