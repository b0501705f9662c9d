/*
 * Runs one timed maze run for a single chosen bike, moving through states that Update, Input and
 * Draw each switch on. Initialize builds a scene holding three bikes, loads the voice clips and
 * fixes the camera and text positions. LoadContent then adds the level to that scene, so it must
 * run before LoadLevel, StartRun or Reset touch level1. StartRun enters state 1, an intro fly-over
 * timed by fTimer that ends in a spoken countdown. State 2 is driving, with a running clock,
 * collision tests and a return to the start after each crash. Reaching the exit leads to state 5,
 * where a confirming key or button opens a web page and exits the game.
 */
using System;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Lanralin.Engine;

using ProjectMercury;

namespace Lanralin.Game
{
    /// <summary>
    /// A screen whose behaviour is picked by the inherited state value: 1 is the intro, 2 is
    /// driving, 5 is the finish message, and 3 and 4 do nothing in Update, Input or Draw.
    /// </summary>
    class screenDriving : bxScreen
    {
        /// <summary>
        /// Index returned by sceneManager.Add; every later scene update, render and AddRenderable
        /// call goes through it.
        /// </summary>
        int sceneID;

        /// <summary>
        /// Built in Initialize with 70 as its fourth argument, then rebuilt with 110 by both
        /// StartRun and Reset, so a run always uses the second setup.
        /// </summary>
        bxFPSCamera camera;

        Texture2D txLogo;

        /// <summary>
        /// Race clock. Draw formats it as minutes, seconds and milliseconds, so it holds
        /// milliseconds as far as the display is concerned.
        /// </summary>
        float ms;
        /// <summary>
        /// Rebuilt from ms on every Draw in states 2 and 5; not read anywhere else.
        /// </summary>
        string time;

        /// <summary>
        /// Index into bikes, so it must be 0, 1 or 2 before StartRun runs. Update, Input and Draw
        /// all index with it unchecked.
        /// </summary>
        public int selectedBike;
        /// <summary>
        /// Index into positronBike.Colors, also passed to bxBike.Reset and used to pick the grid
        /// style in StartRun.
        /// </summary>
        public int selectedBikeColor;

        /// <summary>
        /// Three bikes live in the scene at all times; Update makes only the selected one visible
        /// each frame.
        /// </summary>
        bxBike[] bikes;
        bxLevel level1;

        SpriteFont sfMicrogamma44;

        /// <summary>
        /// Five crash voice lines; CheckCollisions picks one by truncating NextFloat() * 5.
        /// </summary>
        SoundEffect[] sfxReset;
        SoundEffect[] sfxComplete;

        SoundEffect sfxCountdown3;
        SoundEffect sfxCountdown2;
        SoundEffect sfxCountdown1;
        SoundEffect sfxCountdownGo;
        SoundEffect sfxReachTheExit;

        /// <summary>
        /// Folder name placed in every voice clip path. Clips are loaded once in Initialize, so
        /// changing it afterwards does not reload them.
        /// </summary>
        string voice = "Male";

        /// <summary>
        /// Both HUD anchors are measured in back-buffer pixels with integer division. For a
        /// 1280x720 buffer: time at (640, 720/20*3 = 108), message at (640, 720/20*6 = 216).
        /// </summary>
        Vector2 v2TimePos;
        Vector2 v2MessagePos;

        Texture2D telberelLogo;

        public override void Initialize()
        {
            // The screen starts hidden, with update, draw and input suppressed; Activate only sets
            // isActive again.
            isActive = false;
            stopDraw = true;
            stopUpdate = true;
            stopInput = true;

            // Registers a fresh scene; bikes here and the level in LoadContent are added to it, so
            // one scene update and render covers all of them.
            sceneID = bxGame.sceneManager.Add();

            (bxGame.renderManager.postProcessing[0] as bxPostProcessBloom).Settings = bxPostProcessBloomSettings.PresetSettings[6];

            // One bike per model, constructed with model numbers b+1, that is 1 to 3, so
            // selectedBike 0 is model 1.
            bikes = new bxBike[3];

            for (int b = 0; b < 3; b++)
            {
                // The scene owns the bike for update and rendering; the array keeps the same
                // reference so this screen can steer and reset it.
                bikes[b] = bxGame.sceneManager.scenes[sceneID].AddRenderable(new bxBike(b+1, 0)) as bxBike;
                bikes[b].bTrailEnabled = true;
                bikes[b].driving = false;
                // Hidden until a run starts; Update then shows only the selected bike on every
                // frame.
                bikes[b].visible = false;
            }

            txLogo = bxGame.content.Load<Texture2D>("textures\\gamelogo\\positron");

            // Five entries, matching the truncated NextFloat() * 5 index used in CheckCollisions.
            sfxReset = new SoundEffect[5];
            sfxReset[0] = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\Reset 1");
            sfxReset[1] = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\Reset 2");
            sfxReset[2] = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\Reset 3");
            sfxReset[3] = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\Reset 4");
            sfxReset[4] = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\Reset 5");

            sfxComplete = new SoundEffect[4];
            sfxComplete[0] = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\maze\\awesome");
            sfxComplete[1] = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\maze\\amazing");
            sfxComplete[2] = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\maze\\impressive");
            sfxComplete[3] = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\maze\\stunning");

            sfxReachTheExit = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\Reach The Exit");
            sfxCountdown3 = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\countdown\\3");
            sfxCountdown2 = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\countdown\\2");
            sfxCountdown1 = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\countdown\\1");
            sfxCountdownGo = bxGame.content.Load<SoundEffect>("audio\\voices\\" + voice + "\\countdown\\Go");
            

            // Fixed view from (15, 10, -10) toward (-10, 8, 30); used until StartRun builds a new
            // camera.
            camera = new bxFPSCamera(this, bxGame.device.Viewport.AspectRatio, Vector3.Up, 70, 0, 0);
            camera.LookAt(new Vector3(15, 10, -10), new Vector3(-10, 8, 30));

            // Horizontal centre of the screen, three twentieths of the way down; Draw centres text
            // on it with MeasureString origins.
            v2TimePos = new Vector2(bxGame.device.PresentationParameters.BackBufferWidth / 2, bxGame.device.PresentationParameters.BackBufferHeight / 20 * 3);
            v2MessagePos = new Vector2(bxGame.device.PresentationParameters.BackBufferWidth / 2, bxGame.device.PresentationParameters.BackBufferHeight / 20 * 6);
        }

        /// <summary>
        /// Prepares a full new run. It enters the intro state, zeroes the clock, hides the other
        /// bikes, recolours and resets the level and puts the bike on start position 0. It ends
        /// with the bike stopped and not driving, so it stays still until state 1 in Update reaches
        /// the Go cue.
        /// </summary>
        public void StartRun()
        {
            level1.startScale = 0;
            // Called before ms is zeroed; the clock only advances in state 2, so the run still
            // starts at 00:00:000.
            SwitchState(1);
            ms = 0;

            for (int b = 0; b < 3; b++)
            {
                if (b == selectedBike)
                {
                    // Only the selected bike is reset in its colour; the others are hidden and
                    // lose their trails so nothing of a previous run remains.
                    bikes[b].Reset(selectedBikeColor);
                }
                else
                {
                    bikes[b].visible = false;
                    bikes[b].bTrailEnabled = false;
                }
            }

            // Ground takes the same colour as the bike.
            level1.SetGroundHue(positronBike.Colors[selectedBikeColor]);
            // Adds 2 plus a truncated random 0 to 3 to the colour index, wrapped into 0 to 6.
            // Example: colour 3 and NextFloat 0.5 give (int)1.95 = 1, so (3 + 1 + 2) % 7 = 6. For
            // NextFloat below 1 the added offset is 2 to 5, so the style never equals the colour
            // index modulo 7.
            int gridStyle = (selectedBikeColor + (int)(bxGame.random.NextFloat() * 3.9f) + 2) % 7;
            level1.Reset(gridStyle);

            // Start position 0 is always used; the same fixed index appears in Reset.
            int jumpPosition = 0;
            bikes[selectedBike].Position = level1.startPositions[jumpPosition].Position;
            bikes[selectedBike].Rotation = level1.startPositions[jumpPosition].Rotation;
            bikes[selectedBike].driving = true;

            (bxGame.renderManager.postProcessing[0] as bxPostProcessBloom).Settings = bxPostProcessBloomSettings.PresetSettings[6];
            camera = new bxFPSCamera(this, bxGame.device.Viewport.AspectRatio, Vector3.Up, 110, 0, 0);
            camera.LookAt(new Vector3(15, 10, -10), new Vector3(-10, 8, 30));
            // Holds the bike still during the intro; Update sets driving back to true when the
            // countdown finishes.
            bikes[selectedBike].driving = false;
            bikes[selectedBike].Stop();
        }

        /// <summary>
        /// Returns the bike to start position 0 after a crash, without a countdown: driving is set
        /// at once. It leaves ms and state alone, so the clock keeps running. It also recolours
        /// both spiral particle systems of the level to the bike's colour.
        /// </summary>
        public void Reset()
        {
            ProjectMercury.ColourRange cr = new ProjectMercury.ColourRange();
            // Each channel gets a range with equal minimum and maximum, so every released particle
            // has exactly the bike's colour. Bytes are scaled to 0 to 1; for example R = 255 gives
            // 1.0 and R = 128 gives about 0.502.
            cr.Red = new ProjectMercury.Range(bikes[selectedBike].hsbColor.Color.R / 255f, bikes[selectedBike].hsbColor.Color.R / 255f);
            cr.Green = new ProjectMercury.Range(bikes[selectedBike].hsbColor.Color.G / 255f, bikes[selectedBike].hsbColor.Color.G / 255f);
            cr.Blue = new ProjectMercury.Range(bikes[selectedBike].hsbColor.Color.B / 255f, bikes[selectedBike].hsbColor.Color.B / 255f);

            // Every emitter of both spiral effects gets the same colour range object.
            for (int e = 0; e < level1.peSpiral1.Emitters.Count; e++)
            {
                level1.peSpiral1.Emitters[e].ReleaseColour = cr;
            }
            for (int e = 0; e < level1.peSpiral2.Emitters.Count; e++)
            {
                level1.peSpiral2.Emitters[e].ReleaseColour = cr;
            }

            bikes[selectedBike].Reset(selectedBikeColor);
           

            level1.SetGroundHue(positronBike.Colors[selectedBikeColor]);

            int jumpPosition = 0;
            bikes[selectedBike].Position = level1.startPositions[jumpPosition].Position;
            bikes[selectedBike].Rotation = level1.startPositions[jumpPosition].Rotation;
            // Driving resumes immediately, which also lets CheckCollisions run again from the next
            // Update.
            bikes[selectedBike].driving = true;

            (bxGame.renderManager.postProcessing[0] as bxPostProcessBloom).Settings = bxPostProcessBloomSettings.PresetSettings[6];

            camera = new bxFPSCamera(this, bxGame.device.Viewport.AspectRatio, Vector3.Up, 110, 0, 0);
            camera.LookAt(new Vector3(15, 10, -10), new Vector3(-10, 8, 30));
            // Other bikes are hidden and lose their trails on each crash reset, as in StartRun.
            for (int b = 0; b < 3; b++)
            {
                if (b == selectedBike)
                {
                    bikes[b].Reset(selectedBikeColor);
                }
                else
                {
                    bikes[b].visible = false;
                    bikes[b].bTrailEnabled = false;
                }
            }
        }

        /// <summary>
        /// The level is added to the scene created in Initialize, so this depends on sceneID
        /// already being set.
        /// </summary>
        public override void LoadContent()
        {
            sfMicrogamma44 = bxGame.content.Load<SpriteFont>("fonts\\microgammad_44");
            level1 = bxGame.sceneManager.scenes[sceneID].AddRenderable(new bxLevel()) as bxLevel;           
        }

        /// <summary>
        /// Only isActive is set here; the stop flags set in Initialize are not touched.
        /// </summary>
        public void Activate()
        {
            isActive = true;
        }

        /// <summary>
        /// Hides every bike, then loads a level file chosen by mode, difficulty set and level
        /// number. Only Maze mode with set 0, 1 or 2 loads anything; any other combination leaves
        /// level1 as it was. Example: Maze, set 1, level 4 loads "levels\maze\tough\4".
        /// </summary>
        public void LoadLevel(gameMode mode, int set, int level)
        {
            for (int b = 0; b < bikes.Length; b++)
            {
                bikes[b].visible = false;
            }
            switch (mode)
            {
                case gameMode.Maze:
                    switch (set)
                    {
                        case 0:
                            // The five numeric arguments decrease from quick to tough to extreme
                            // (170 to 130 to 100, 50 to 40 to 30, and so on); only the second
                            // stays at 15.
                            level1.LoadLevel("levels\\maze\\quick\\" + level.ToString(), 170, 15, 50, 400, 800);
                            break;
                        case 1:
                            level1.LoadLevel("levels\\maze\\tough\\" + level.ToString(), 130, 15, 40, 300, 600);
                            break;
                        case 2:
                            level1.LoadLevel("levels\\maze\\extreme\\" + level.ToString(), 100, 15, 30, 200, 400);
                            break;      
                    }
                    break;
                default:
                    break;
            }
        }

        public override void UnloadContent()
        {
        }

        /// <summary>
        /// Each call plays at half volume on an instance that is freed when it ends, so
        /// overlapping voice lines can play together.
        /// </summary>
        void PlaySFX(SoundEffect se)
        {
            se.Play(0.5f, 0f, 0f);
        }

        /// <summary>
        /// base.Update runs first. The selected bike's visibility is then forced, the scene
        /// updated, and only after that does the state-specific camera and game logic run.
        /// </summary>
        public override void Update()
        {
            base.Update();

            // Reapplied every frame, which overrides any hiding done in StartRun, Reset or
            // LoadLevel for the selected bike.
            for (int b = 0; b < 3; b++)
            {
                if (b == selectedBike)
                {
                    bikes[b].visible = true;
                }
                else
                {
                    bikes[b].visible = false;
                }
            }

            bxGame.sceneManager.scenes[sceneID].Update();

            switch (state)
            {
                case 1:
                    level1.Update();

                    // 0.0003926991 is about π/8000, so t sweeps from -π/2 at fTimer 0 to π/2 at
                    // 8000, and f eases from 0 to 1. The camera height 50 + 500·cos t goes 50,
                    // then 550 at fTimer 4000, then back to 50 at 8000, rising and falling above
                    // the exit.
                    float t = 0.0003926991f * fTimer - MathHelper.PiOver2;
                    float f = ((float)Math.Sin(t) + 1) / 2;
                    Vector3 v3CameraPosition = level1.exitPosition + Vector3.Up * (50 + 500 * (float)Math.Cos(t));
                    System.Console.WriteLine(level1.exitPosition + " -> " + v3CameraPosition);

                    Vector3 v3TargetPosition;
                    // For the first 2000 the fly-over looks straight at the exit. Over the next
                    // 6000 the target slides toward the bike; at fTimer 5000 the amount is
                    // 3000/6000 = 0.5, halfway.
                    if (fTimer < 2000)
                    {
                        v3TargetPosition = level1.exitPosition;
                    }
                    else
                    {
                        v3TargetPosition = Vector3.Lerp(level1.exitPosition, bikes[selectedBike].Position, (fTimer - 2000) / 6000);
                    }

                    // Rotates the bike-to-camera vector 90° about the Y axis and shifts the camera
                    // 1.5 grid cells along it, so the fly-over views the exit from one side.
                    Vector3 v3SideVector = Vector3.Transform(v3CameraPosition - bikes[selectedBike].Position, Matrix.CreateRotationY(MathHelper.PiOver2));
                    v3SideVector.Normalize();
                    v3CameraPosition += v3SideVector * level1.gridSize * 1.5f;

                    // Default follow-camera; while fTimer is below 8000 the blend below overrides
                    // it.
                    camera.Position = bikes[selectedBike].cameraPosition;
                    camera.LookAt(bikes[selectedBike].cameraPoint);

                    // Plays once, on the first frame of state 1.
                    if (firstFrame)
                    {
                        PlaySFX(sfxReachTheExit);
                    }

                    if (fTimer < 8000)
                    {
                        // Blends from the fly-over pose (f = 0) into the bike's own camera (f =
                        // 1), so the intro ends on the driving view.
                        camera.Position = Vector3.Lerp(v3CameraPosition, bikes[selectedBike].cameraPosition, f);
                        camera.LookAt(Vector3.Lerp(v3TargetPosition, bikes[selectedBike].cameraPoint, f));

                        // Brightness and saturation run from the max values at fTimer 0 down to
                        // the min values at 8000. At fTimer 0 the term (max - min) / 8000 * 8000
                        // gives max; at 8000 it is zero, giving min. Grid brightness follows the
                        // same curve as the level brightness.
                        float minB = (level1.fMaxB / level1.iPathMax) * (level1.iPathMax - level1.iPathStart) + level1.fMinB;
                        float minS = (level1.fMaxS / level1.iPathMax) * (level1.iPathMax - level1.iPathStart) + level1.fMinS;

                        float maxB = (level1.fMaxB / level1.iPathMax) * (level1.iPathMax - 1) + level1.fMinB;
                        float maxS = (level1.fMaxS / level1.iPathMax) * (level1.iPathMax - 1) + level1.fMinS;

                        level1.hsbColor.B = minB + (maxB - minB) / 8000 * (8000 - fTimer);
                        level1.hsbColor.S = minS + (maxS - minS) / 8000 * (8000 - fTimer);
                        level1.hsbGrid.B = minB + (maxB - minB) / 8000 * (8000 - fTimer);
                    }
                    else if (fTimer > 9000 && fTimer < 10000)
                    {
                        // Each countdown step plays once, then jumps fTimer ahead 1000 so the
                        // branch cannot fire again. Example: fTimer 9016 becomes 10016, inside the
                        // 10000 to 11000 window where Draw shows "3". The same applies to 2 and 1.
                        PlaySFX(sfxCountdown3);
                        fTimer += 1000;
                    }
                    else if (fTimer > 11000 && fTimer < 12000)
                    {
                        PlaySFX(sfxCountdown2);
                        fTimer += 1000;
                    }
                    else if (fTimer > 13000 && fTimer < 14000)
                    {
                        PlaySFX(sfxCountdown1);
                        fTimer += 1000;
                    }
                    else if (fTimer > 15000)
                    {
                        // Once past 15000 the race starts: state 2 begins the clock and the bike
                        // may drive.
                        PlaySFX(sfxCountdownGo);
                        SwitchState(2);
                        bikes[selectedBike].driving = true;
                    }
                    break;
                case 2:
                    {
                        level1.Update();

                        // After a crash the bike is put back only once its collisionScale falls
                        // below its collisionScaleRate.
                        if (bikes[selectedBike].collided)
                        {
                            if (bikes[selectedBike].collisionScale < bikes[selectedBike].collisionScaleRate)
                            {
                                Reset();
                            }
                        }

                        // The race time counts only in state 2 and keeps running through crash
                        // animations and resets. It is zeroed only by StartRun.
                        ms += bxGame.deltaTime;

                        // A crashed bike has driving false, so it is not tested again until Reset
                        // sets driving.
                        if (bikes[selectedBike].driving == true)
                        {
                            CheckCollisions();
                        }

                        // Finishing needs the bike within half a grid cell of the exit in full 3D
                        // distance; with gridSize 20 that is under 10 units.
                        Vector3 v3Dist = level1.exitPosition - bikes[selectedBike].Position;
                        if (v3Dist.Length() < level1.gridSize / 2)
                        {
                            bikes[selectedBike].Stop();
                            SwitchState(5);
                        }

                        camera.Position = bikes[selectedBike].cameraPosition;
                        camera.LookAt(bikes[selectedBike].cameraPoint);

                        // Gives the level the bike's position every frame of driving, after the
                        // exit test.
                        level1.UpdatePosition(bikes[selectedBike].Position);
                    }
                    break;
                // The finish screen keeps the follow-camera on the stopped bike.
                case 5:
                    camera.Position = bikes[selectedBike].cameraPosition;
                    camera.LookAt(bikes[selectedBike].cameraPoint);
                    break;
                case 3:
                case 4:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a segment across the bike's footprint, from 13.59 ahead and 2.75 left to 13.59
        /// behind and 2.75 right. It tests this segment in the ground (XZ) plane against the bike's
        /// own trail, then against the level walls.
        /// </summary>
        private void CheckCollisions()
        {
            Vector3 leftTrace = bikes[selectedBike].Position + (bikes[selectedBike].Forward * 13.59f + bikes[selectedBike].Left * 2.75f);
            Vector3 rightTrace = bikes[selectedBike].Position + (bikes[selectedBike].Forward * -13.59f - bikes[selectedBike].Left * 2.75f);

            // The bike's own trail is tested first. Level walls are tested only when the trail
            // gives no hit, so one crash never triggers both reactions.
            bool collision = bikes[selectedBike].CheckCollision(new Vector2(leftTrace.X, leftTrace.Z), new Vector2(rightTrace.X, rightTrace.Z), 3);
            if (collision)
            {
                // Either kind of crash stops steering and collision checks until Update calls
                // Reset.
                bikes[selectedBike].driving = false;
                bikes[selectedBike].CollidedWithTrail();
                // Truncates to 0 to 4, one of the five loaded crash clips.
                int vox = (int)(bxGame.random.NextFloat() * 5);
                PlaySFX(sfxReset[vox]);
            }
            else
            {
                collision = level1.CheckCollision(new Vector2(leftTrace.X, leftTrace.Z), new Vector2(rightTrace.X, rightTrace.Z));
                if (collision)
                {
                    bikes[selectedBike].driving = false;
                    bikes[selectedBike].CollidedWithWall();
                    int vox = (int)(bxGame.random.NextFloat() * 5);
                    PlaySFX(sfxReset[vox]);
                }
            }
        }


        /// <summary>
        /// Handles input only in states 2, 5 and 6. Exits from the game open a web page through the
        /// shell before calling Exit; UseShellExecute set to true lets the system open the address
        /// in its default handler.
        /// </summary>
        public override void Input()
        {
            switch (state)
            {
                case 2:
                    if (bikes[selectedBike].driving)
                    {
                        // Screen regions are given in normalised coordinates: pressing the left
                        // half turns 90° one way, the right half the other way. The left half is
                        // checked first, so it wins when both are held.
                        if (bxGame.inputManager.IsPressed(0f, 0f, 0.5f, 1f))
                        {
                            bikes[selectedBike].Turn(MathHelper.PiOver2);
                        }
                        else if (bxGame.inputManager.IsPressed(0.5f, 0f, 1f, 1f))
                        {
                            bikes[selectedBike].Turn(-MathHelper.PiOver2);
                        }
                    }

                    // Back stops the bike and sets screen 20 to state 1.
                    if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                    {
                        IsActive = false;
                        bikes[selectedBike].Stop();
                        bxGame.screenManager.screens[20].SwitchState(1);
                    }
                    // The camera can be changed even during a crash, since this check does not
                    // depend on driving.
                    if (bxGame.inputManager.IsNewKeyPress(Keys.C, null, out playerIndex) || bxGame.inputManager.IsNewButtonPress(Buttons.Y, null, out playerIndex))
                    {
                        bikes[selectedBike].NextCamera();
                    }

                    if (bikes[selectedBike].driving)
                    {
                        // Shoulder buttons and arrow keys read only player one, and each new press
                        // gives exactly one 90° turn.
                        if (bxGame.inputManager.IsNewButtonPress(Buttons.LeftShoulder, PlayerIndex.One, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Left, PlayerIndex.One, out playerIndex))
                        {
                            bikes[selectedBike].Turn(MathHelper.PiOver2);
                        }
                        if (bxGame.inputManager.IsNewButtonPress(Buttons.RightShoulder, PlayerIndex.One, out playerIndex) || bxGame.inputManager.IsNewKeyPress(Keys.Right, PlayerIndex.One, out playerIndex))
                        {
                            bikes[selectedBike].Turn(-MathHelper.PiOver2);
                        }
                    }

                    // Escape during driving leaves the game directly.
                    if (bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex))
                    {
                        Process.Start(new ProcessStartInfo("http://steamcommunity.com/sharedfiles/filedetails/comments/93056424") { UseShellExecute = true });
                        bxGame.core.Exit();
                    }
                    if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                    {
                        Process.Start(new ProcessStartInfo("http://steamcommunity.com/sharedfiles/filedetails/comments/93056424") { UseShellExecute = true });
                        bxGame.core.Exit();
                    }
                    break;
                case 3:
                case 4:
                    break;
                case 5:
                    // In the finish state a press anywhere on the screen (the whole 0 to 1 region)
                    // exits.
                    if (bxGame.inputManager.IsPressed(0f, 0f, 1f, 1f))
                    {
                        IsActive = false;
                        Process.Start(new ProcessStartInfo("http://steamcommunity.com/sharedfiles/filedetails/comments/93056424") { UseShellExecute = true });
                        bxGame.core.Exit();
                    }
                    if (bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                    {
                        IsActive = false;
                        Process.Start(new ProcessStartInfo("http://steamcommunity.com/sharedfiles/filedetails/comments/93056424") { UseShellExecute = true });
                        bxGame.core.Exit();
                    }
                    if (bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex))
                    {
                        Process.Start(new ProcessStartInfo("http://steamcommunity.com/sharedfiles/filedetails/comments/93056424") { UseShellExecute = true });
                        bxGame.core.Exit();
                    }
                    // Any of these confirm inputs stops the bike and exits, matching the prompt
                    // drawn in state 5.
                    if (bxGame.inputManager.IsNewKeyPress(Keys.Enter, null, out playerIndex) || 
                        bxGame.inputManager.IsNewKeyPress(Keys.Space, null, out playerIndex) || 
                        bxGame.inputManager.IsNewButtonPress(Buttons.A, null, out playerIndex) || 
                        bxGame.inputManager.IsNewButtonPress(Buttons.Start, null, out playerIndex) || 
                        bxGame.inputManager.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                    {
                        IsActive = false;
                        bikes[selectedBike].Stop();
                        Process.Start(new ProcessStartInfo("http://steamcommunity.com/sharedfiles/filedetails/comments/93056424") { UseShellExecute = true });
                        bxGame.core.Exit();
                    }
                    break;
                case 6:
                    // State 6 reacts only to Escape.
                    if (bxGame.inputManager.IsNewKeyPress(Keys.Escape, null, out playerIndex))
                    {
                        Process.Start(new ProcessStartInfo("http://steamcommunity.com/sharedfiles/filedetails/comments/93056424") { UseShellExecute = true });
                        bxGame.core.Exit();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each frame updates and clears to the sky colour whatever the state; states 3 and 4 show
        /// only that colour. Drawing states render the scene, ground and particles between
        /// renderManager.Start and End, add HUD sprites, then post-process and copy to the screen.
        /// </summary>
        public override void Draw()
        {
            Positron.UpdateSky();
            bxGame.device.Clear(Positron.SkyColour);

            int Minutes;
            int Seconds;
            int Milliseconds;
            float scale;

            switch (state)
            {
                case 1:
                    bxGame.renderManager.Start();
                    bxGame.renderManager.RenderScene(sceneID, camera);
                    level1.RenderGround(ref camera);
                    bxGame.renderManager.RenderParticles(camera);

                    bxGame.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                    // From fTimer 8000 a zeroed clock fades and grows in over one second; at 8500
                    // both alpha and scale are 0.5, and from 9000 on it is full.
                    if (fTimer > 8000)
                    {
                        float alpha;
                        if(fTimer<9000)
                        {
                            alpha = (fTimer - 8000) / 1000;
                        }
                        else
                        {
                            alpha = 1;
                        }

                        Color col;

                        // A black copy offset by 2 pixels is drawn first as a shadow under the
                        // coloured text.
                        col = new Color(0, 0, 0, alpha);
                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "00:00:000", v2TimePos + Vector2.One + Vector2.One,
                            col, 0, sfMicrogamma44.MeasureString("00:00:000") / 2,
                            1f * alpha, SpriteEffects.None, 0);
                        // The bike colour dimmed to 60%. The Vector3 constructor gives an opaque
                        // colour, so alpha is set separately.
                        col = new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * .6f);
                        col.A = (byte)(alpha * 255);
                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "00:00:000", v2TimePos,
                            col, 0, sfMicrogamma44.MeasureString("00:00:000") / 2,
                            1f * alpha, SpriteEffects.None, 0);
                    }

                    // Each countdown digit shrinks from scale 5 to 0 over its 1000 window; at
                    // fTimer 10250 alpha is 0.75 and the scale 3.75. These windows are the gaps
                    // that Update jumps fTimer into.
                    if (fTimer > 10000 && fTimer < 11000)
                    {
                        float alpha;

                        alpha = 1 - ((fTimer - 10000) / 1000);
                        scale = 5 * alpha;

                        Color col;

                        col = new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * .6f);

                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "3", v2MessagePos,
                            col, 0, sfMicrogamma44.MeasureString("3") / 2,
                            scale, SpriteEffects.None, 0);
                    }
                    else if (fTimer > 12000 && fTimer < 13000)
                    {
                        float alpha;

                        alpha = 1 - ((fTimer - 12000) / 1000);
                        scale = 5 * alpha;

                        Color col;


                        col = new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * .6f);

                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "2", v2MessagePos,
                            col, 0, sfMicrogamma44.MeasureString("2") / 2,
                            scale, SpriteEffects.None, 0);
                    }
                    else if (fTimer > 14000 && fTimer < 15000)
                    {
                        float alpha;

                        alpha = 1 - ((fTimer - 14000) / 1000);
                        scale = 5 * alpha;

                        Color col;

                        col = new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * .6f);

                        bxGame.spriteBatch.DrawString(sfMicrogamma44, "1", v2MessagePos,
                            col, 0, sfMicrogamma44.MeasureString("1") / 2,
                            scale, SpriteEffects.None, 0);
                    }

                    bxGame.spriteBatch.End();

                    // The logo is drawn additively at a fixed pixel position and 0.33 scale, not
                    // relative to the back-buffer size.
                    bxGame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                    bxGame.spriteBatch.Draw(txLogo, new Vector2(900, 640), null, Color.White,
                        0, Vector2.Zero, 0.33f, SpriteEffects.None, 0);
                    bxGame.spriteBatch.End();

                    bxGame.renderManager.End();
                    bxGame.renderManager.PostProcess();
                    bxGame.renderManager.DrawToScreen();
                    break;
                case 2:

                    bxGame.renderManager.Start();
                    bxGame.renderManager.RenderScene(sceneID, camera);
                    level1.RenderGround(ref camera);
                    bxGame.renderManager.RenderParticles(camera);

                    // Example: ms = 83456.7 gives Minutes (int)1.39 = 1 → "01:", Seconds
                    // (int)(83.4567 % 60) = 23 → "23:", Milliseconds 83456 % 1000 = 456 → "456",
                    // so "01:23:456". Minutes of 100 or more print with three digits.
                    Minutes = (int)(ms / 1000 / 60);
                    if (Minutes < 10)
                        time = "0" + Minutes.ToString() + ":";
                    else
                        time = Minutes.ToString() + ":";

                    Seconds = (int)((ms / 1000) % 60);
                    if (Seconds < 10)
                        time += "0" + Seconds.ToString() + ":";
                    else
                        time += Seconds.ToString() + ":";

                    Milliseconds = (int)(ms) % 1000;
                    if (Milliseconds < 10)
                        time += "00" + Milliseconds.ToString();
                    else if(Milliseconds < 100)
                        time += "0" + Milliseconds.ToString();
                    else
                        time += Milliseconds.ToString();


                    bxGame.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                    // The origin comes from the template "00:00:000", not the live string, so the
                    // clock stays put as digit widths change.
                    bxGame.spriteBatch.DrawString(sfMicrogamma44, time, v2TimePos + Vector2.One * 2,
                        Color.Black, 0, sfMicrogamma44.MeasureString("00:00:000") / 2,
                        1, SpriteEffects.None, 0);

                    bxGame.spriteBatch.DrawString(sfMicrogamma44, time, v2TimePos,
                    new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * .6f), 0, sfMicrogamma44.MeasureString("00:00:000") / 2,
                    1, SpriteEffects.None, 0);
                    bxGame.spriteBatch.End();

                    bxGame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                    bxGame.spriteBatch.Draw(txLogo, new Vector2(900, 640), null, Color.White,
                        0, Vector2.Zero, 0.33f, SpriteEffects.None, 0);
                    bxGame.spriteBatch.End();

                    bxGame.renderManager.End();
                    bxGame.renderManager.PostProcess();
                    bxGame.renderManager.DrawToScreen();
                    break;
                case 3:
                case 4:
                    break;
                case 5:
                    bxGame.renderManager.Start();
                    bxGame.renderManager.RenderScene(sceneID, camera);
                    level1.RenderGround(ref camera);
                    bxGame.renderManager.RenderParticles(camera);

                    // Formatted as in state 2. ms no longer advances in state 5, so this shows the
                    // final race time.
                    Minutes = (int)(ms / 1000 / 60);
                    if (Minutes < 10)
                        time = "0" + Minutes.ToString() + ":";
                    else
                        time = Minutes.ToString() + ":";

                    Seconds = (int)((ms / 1000) % 60);
                    if (Seconds < 10)
                        time += "0" + Seconds.ToString() + ":";
                    else
                        time += Seconds.ToString() + ":";

                    Milliseconds = (int)(ms) % 1000;
                    if (Milliseconds < 10)
                        time += "00" + Milliseconds.ToString();
                    else if (Milliseconds < 100)
                        time += "0" + Milliseconds.ToString();
                    else
                        time += Milliseconds.ToString();

                    bxGame.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                    scale = 1;
                    bxGame.spriteBatch.DrawString(sfMicrogamma44, "Congratulations,", v2MessagePos + Vector2.One * 2,
                        Color.Black, 0, sfMicrogamma44.MeasureString("Congratulations,") / 2,
                        scale, SpriteEffects.None, 0);
                    bxGame.spriteBatch.DrawString(sfMicrogamma44, "you completed this maze in", v2MessagePos + Vector2.UnitY * 40+ Vector2.One * 2,
                        Color.Black, 0,
                        sfMicrogamma44.MeasureString("you completed this maze in") / 2,
                        scale, SpriteEffects.None, 0);
                    bxGame.spriteBatch.DrawString(sfMicrogamma44, time, v2MessagePos + Vector2.UnitY * 80 + Vector2.One * 2,
                        Color.Black, 0, sfMicrogamma44.MeasureString("00:00:000") / 2,
                        scale, SpriteEffects.None, 0);
                    bxGame.spriteBatch.DrawString(sfMicrogamma44, "Press A or Enter to return to exit", v2MessagePos + Vector2.UnitY * 120 + Vector2.One * 2,
                        Color.Black, 0, sfMicrogamma44.MeasureString("Press A or Enter to return to exit") / 2,
                        scale, SpriteEffects.None, 0);

                    bxGame.spriteBatch.DrawString(sfMicrogamma44, "Congratulations,", v2MessagePos,
                    new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * .8f), 0, sfMicrogamma44.MeasureString("Congratulations,") / 2,
                        scale, SpriteEffects.None, 0);
                    bxGame.spriteBatch.DrawString(sfMicrogamma44, "you completed this maze in", v2MessagePos + Vector2.UnitY * 40,
                    new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * .8f), 0,
                        sfMicrogamma44.MeasureString("you completed this maze in") / 2,
                        scale, SpriteEffects.None, 0);
                    bxGame.spriteBatch.DrawString(sfMicrogamma44, time, v2MessagePos + Vector2.UnitY*80,
                    new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * .8f), 0, sfMicrogamma44.MeasureString("00:00:000") / 2,
                        scale, SpriteEffects.None, 0);
                    bxGame.spriteBatch.DrawString(sfMicrogamma44, "Press A or Enter to return to exit", v2MessagePos + Vector2.UnitY * 120,
                    new Color(bikes[selectedBike].hsbColor.Color.ToVector3() * .8f), 0, sfMicrogamma44.MeasureString("Press A or Enter to return to exit") / 2,
                        scale, SpriteEffects.None, 0);
                    bxGame.spriteBatch.End();

                    bxGame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                    bxGame.spriteBatch.Draw(txLogo, new Vector2(900, 640), null, Color.White,
                        0, Vector2.Zero, 0.33f, SpriteEffects.None, 0);

                    bxGame.spriteBatch.End();

                    bxGame.renderManager.End();
                    bxGame.renderManager.PostProcess();
                    bxGame.renderManager.DrawToScreen();
                    break;
                default:
                    break;
            }
        }
    }
}
