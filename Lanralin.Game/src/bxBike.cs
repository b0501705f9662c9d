/*
 * Moves one bike forward at its settings speed, turns it gradually, lays a wall-shaped trail
 * behind it and runs its chase camera, sounds and crash particles. Each frame Update calls Drive
 * (which steers off any pending turn, advances Position and rewrites the trail's open end) and
 * then UpdateCamera, while RenderGeometry draws the bike parts and then RenderTrail. The trail is
 * held twice: as a triangle-strip vertex array for drawing and as a 2D polyline in v2TrailLines
 * that CheckCollision tests against. Steer is what closes a trail corner, so each steering step
 * adds a vertex pair and a line point. CollidedWithTrail or CollidedWithWall freezes the camera
 * start for an eased move to the crash view, and Update then shrinks the trail's height through
 * collisionScale.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using Lanralin.Engine;
using Range = ProjectMercury.Range;

namespace Lanralin.Game
{
    public class bxBike : bxRenderable
    {
        /// <summary>
        /// Set by the two collision methods and cleared by Reset. While true, only the trail is
        /// drawn and the camera is forced to the crashed view.
        /// </summary>
        public bool collided = false;
        /// <summary>
        /// Vertical scale of the trail after a crash. It starts at 1 and falls by
        /// collisionScaleRate per deltaTime unit, so at 0.001 it reaches 0 after 1000 units, and
        /// then RenderTrail stops drawing the trail.
        /// </summary>
        public float collisionScale = 0;
        public float collisionScaleRate = 0.001f;

        /// <summary>
        /// hsbColor tints the bike parts and the particles, hsbColorR tints the upside-down copies
        /// of the parts, and hsbTrail is the trail's shader tint.
        /// </summary>
        public bxHSB hsbColor, hsbColorR, hsbTrail;

        /// <summary>
        /// The "R" models are second copies of the same meshes. UpdateMatrices turns them half a
        /// turn about Z, so they are drawn upside down below the bike.
        /// </summary>
        private bxObjModel objBody, objFrontWheel, objRearWheel, objBodyR, objFrontWheelR, objRearWheelR;

        #region Properties

        public Vector3 v3Position = Vector3.Zero;
        /// <summary>
        /// Setting Position rebuilds every part matrix. Adding to Position, as Drive does,
        /// therefore also refreshes the wheel spin.
        /// </summary>
        public Vector3 Position { get { return v3Position; } set { v3Position = value; UpdateMatrices(); } }
        public Vector3 Forward = Vector3.Forward;
        public Vector3 Left = Vector3.Left;
        /// <summary>
        /// Sets the heading absolutely and derives Forward and Left on the XZ plane. At 0 this
        /// gives Forward (0,0,1) and Left (1,0,0), which replaces the field initialisers. Unlike
        /// Steer, it never touches the trail.
        /// </summary>
        public float Rotation { get { return fRotation; } set { fRotation = value; Forward.X = (float)Math.Sin(fRotation); Forward.Z = (float)Math.Cos(fRotation); Left.X = (float)Math.Sin(fRotation + MathHelper.PiOver2); Left.Z = (float)Math.Cos(fRotation + MathHelper.PiOver2); UpdateMatrices(); } }
        #endregion

        public bool ai = false;

        public bool bTrailEnabled = false;
        /// <summary>
        /// Triangle-strip vertices for the trail, two per point (bottom at v=1, top at v=0).
        /// Entries from iTrailIndex to iTrailIndex+3 form the open end and are rewritten every
        /// frame.
        /// </summary>
        private VertexPositionNormalTexture[] vpntTrail;
        /// <summary>
        /// Ground-plane (X,Z) trail points. Segment t runs from point t to point t+1, and the point
        /// at index iTrailLines is the live one that follows the bike.
        /// </summary>
        private Vector2[] v2TrailLines;
        /// <summary>
        /// iTrailIndex and iTrailTriangles both start at 2 on the first UpdateTrail and both rise
        /// by 2 per Steer, so they stay equal. iTrailLines counts committed polyline points.
        /// </summary>
        private int iTrailLines = 0, iTrailTriangles = 0, iTrailIndex = 0;
        public bxTexture txTrail, txTrailClouds;
        private float wheelRotation = 0, fRotation = 0;
        /// <summary>
        /// Highest point, before collisionScale, at which crash particles are spawned above the
        /// bike.
        /// </summary>
        private float fTrailMax = 9;
        /// <summary>
        /// Last open-end trail point written by UpdateTrail. Steer pins the closing corner there.
        /// </summary>
        private Vector2 v2Last = Vector2.Zero;

        positronBike.State state = positronBike.State.Stopped;

        SoundEffect sfxDrive;
        SoundEffectInstance sfxiDrive;
        SoundEffect sfxCrashWall;
        SoundEffectInstance sfxiCrashWall;
        SoundEffect sfxCrashTrail;
        SoundEffectInstance sfxiCrashTrail;
        SoundEffect sfxTurn;
        public bool driving = false;

        private ParticleEffect peExplosion, peTrail;

        /// <summary>
        /// Radians still to be steered, with the sign giving the direction. null means no turn is
        /// pending. Any non-null value, including the 0 set by Reset, makes Drive spawn front
        /// sparks.
        /// </summary>
        private float? turning = 0;

        public bool visible = true;

        public Vector3 cameraTargetPoint, cameraPoint, cameraTargetPosition, cameraPosition;
        /// <summary>
        /// cameraLerp is the blend from the frozen start point to the live target. It is recomputed
        /// from cameraLerpMult as an ease-out curve in UpdateCamera, and a value of 1 for both
        /// means the camera sits on its target.
        /// </summary>
        float cameraLerp = 1, cameraLerpMult = 1;
        Vector3 cameraLerpPosition = Vector3.Zero, cameraLerpTarget = Vector3.Zero;
        /// <summary>
        /// selectedCamera is the player's choice. currentCamera is what UpdateCamera uses, and
        /// Update sets it to Crashed while collided.
        /// </summary>
        public positronCameras selectedCamera = positronCameras.Default;
        public positronCameras currentCamera = positronCameras.Default;

        public positronBike settings;
        /// <summary>
        /// When true, Drive never starts the engine loop. Crash and turn sounds still play.
        /// </summary>
        public bool silent;

        public bxBike(int bike, int colour)
        {
            settings = positronBike.Bikes[bike];
            float hue = positronBike.Colors[colour];

            hsbColor = new bxHSB(hue, 1, 1);
            hsbColorR = new bxHSB(hue, 0.5f, 0.5f);
            hsbTrail = new bxHSB(hue, 1, 1);

            // Fixed capacity: each steering step uses two vertices and one line point, and nothing
            // here resizes these arrays.
            vpntTrail = new VertexPositionNormalTexture[30000];
            v2TrailLines = new Vector2[30000];

            txTrail = new bxTexture("textures\\bikes\\trail", null, "textures\\bikes\\trail");

            // The models must exist before the Position and Rotation setters below run, because
            // those setters call UpdateMatrices, which writes to every model.
            objBody = new bxObjModel("models\\bikes\\body"+settings.Filename+"_5_high", "models\\bikes\\bike", null, "models\\bikes\\bike_hires", hsbColor.Color);
            objRearWheel = new bxObjModel("models\\bikes\\wheel_5_high", "models\\bikes\\bike", null, "models\\bikes\\bike_hires", hsbColor.Color);
            objFrontWheel = new bxObjModel("models\\bikes\\wheel_5_high", "models\\bikes\\bike", null, "models\\bikes\\bike_hires", hsbColor.Color);
            objBodyR = new bxObjModel("models\\bikes\\body" + settings.Filename + "_5_high", "models\\bikes\\bike", null, "models\\bikes\\bike_hires", hsbColorR.Color);
            objRearWheelR = new bxObjModel("models\\bikes\\wheel_5_high", "models\\bikes\\bike", null, "models\\bikes\\bike_hires", hsbColorR.Color);
            objFrontWheelR = new bxObjModel("models\\bikes\\wheel_5_high", "models\\bikes\\bike", null, "models\\bikes\\bike_hires", hsbColorR.Color);
            Position = Vector3.Zero;
            Rotation = 0;
            // bTrailEnabled is still false here, so this only recomputes Forward and Left and adds
            // no trail corner.
            Steer(0);
            iTrailLines = 0;
            iTrailTriangles = 0;
            iTrailIndex = 0;

            sfxDrive = bxGame.content.Load<SoundEffect>("audio\\sfx\\SFX_BikeDriving_Loop");
            sfxiDrive = sfxDrive.CreateInstance();
            sfxiDrive.Volume = 0.2f;
            sfxiDrive.IsLooped = true;

            sfxTurn = bxGame.content.Load<SoundEffect>("audio\\sfx\\SFX_BikeTurning");

            sfxCrashWall = bxGame.content.Load<SoundEffect>("audio\\sfx\\SFX_BikeCrashWall");
            sfxiCrashWall = sfxCrashWall.CreateInstance();
            sfxiCrashWall.Volume = 0.4f;

            sfxCrashTrail = bxGame.content.Load<SoundEffect>("audio\\sfx\\SFX_BikeCrashTrail");
            sfxiCrashTrail = sfxCrashTrail.CreateInstance();
            sfxiCrashTrail.Volume = 0.4f;

            peExplosion = bxGame.particleManager.Add("bike_crash1");
            // The sparks take the bike colour through the first modifier of the first emitter. The
            // division by 255 suggests the HSB Vector3 is on a 0–255 scale while the particle
            // colours use 0–1.
            peTrail = bxGame.particleManager.Add("bike_sparks1");
            (peTrail.Emitters[0].Modifiers[0] as ColourInterpolator2).InitialColour = hsbColor.Vector3 / 255f;
            (peTrail.Emitters[0].Modifiers[0] as ColourInterpolator2).FinalColour = hsbColor.Vector3 / 255f;

            // Starting camera: one unit behind the bike's forward direction and 35 up, looking at
            // a point 80 ahead. UpdateCamera replaces this from the camera tables.
            cameraTargetPosition = Position - Forward + (Vector3.Up * 35.0f);
            cameraTargetPoint = Position + (Forward * 80.0f);

            cameraPosition = cameraTargetPosition;
            cameraPoint = cameraTargetPoint;

            state = positronBike.State.Stopped;
        }

        public void SetHue(float hue)
        {
            // C# % keeps the sign, so -30 stays -30 and 370 becomes 10.
            hue = hue % 360;
            hsbColor = new bxHSB(hue, 1, 1);
            hsbColorR = new bxHSB(hue, 0.75f, 0.1f);
            hsbTrail = new bxHSB(hue, 1, 1);

            objBody.tint = hsbColor.Color;
            objRearWheel.tint = hsbColor.Color;
            objFrontWheel.tint = hsbColor.Color;

            objBodyR.tint = hsbColorR.Color;
            objRearWheelR.tint = hsbColorR.Color;
            objFrontWheelR.tint = hsbColorR.Color;

            (peTrail.Emitters[0].Modifiers[0] as ColourInterpolator2).InitialColour = hsbColor.Vector3 / 255f;
            (peTrail.Emitters[0].Modifiers[0] as ColourInterpolator2).FinalColour = hsbColor.Vector3 / 255f;

            // Min and max are equal, so every explosion particle is released in exactly the bike
            // colour.
            ColourRange cr = new ColourRange();
            cr.Red = new Range(hsbColor.Vector3.X / 255f, hsbColor.Vector3.X / 255f);
            cr.Green = new Range(hsbColor.Vector3.Y / 255f, hsbColor.Vector3.Y / 255f);
            cr.Blue = new Range(hsbColor.Vector3.Z / 255f, hsbColor.Vector3.Z / 255f);

            peExplosion.Emitters[0].ReleaseColour = cr;
            peExplosion.Emitters[1].ReleaseColour = cr;
        }

        public void SetHSB(float h, float s, float b)
        {
            // Unlike SetHue, this leaves the spark and explosion particle colours as they were.
            h = h % 360;
            hsbColor = new bxHSB(h, s, b);
            hsbColorR = new bxHSB(h, s * 0.75f, b * 0.2f);
            hsbTrail = hsbColor;

            objBody.tint = hsbColor.Color;
            objRearWheel.tint = hsbColor.Color;
            objFrontWheel.tint = hsbColor.Color;

            objBodyR.tint = hsbColorR.Color;
            objRearWheelR.tint = hsbColorR.Color;
            objFrontWheelR.tint = hsbColorR.Color;
        }

        public void Reset(int colour)
        {
            // The trail arrays are not cleared: resetting the counters makes the next UpdateTrail
            // start a new strip at index 0, overwriting the old data.
            SetHue(positronBike.Colors[colour]);
            iTrailLines = 0;
            iTrailTriangles = 0;
            iTrailIndex = 0;

            cameraTargetPosition = Position - Forward + (Vector3.Up * 35.0f);
            cameraTargetPoint = Position + (Forward * 80.0f);

            cameraPosition = cameraTargetPosition;
            cameraPoint = cameraTargetPoint;

            // With both at 1, the next UpdateCamera gives sin(pi/2) = 1, so the camera snaps to
            // its target with no easing.
            cameraLerp = 1;
            cameraLerpMult = 1;
            collided = false;
            bTrailEnabled = true;
            turning = 0;
        }

        public bool CheckCollision(Vector2 p1, Vector2 p2, int ignore)
        {
            bool collision = false;

            // Each trail line, leaving out the last ignore lines
            if (iTrailLines > ignore)
            {
                // Tests segments 0→1 up to (n−ignore−1)→(n−ignore). For example, with 5 lines and
                // ignore 2 it tests segments 0–1, 1–2 and 2–3. With ignore 0 the last segment
                // tested ends at the live point that UpdateTrail keeps at index iTrailLines. If
                // ignore is at least iTrailLines, nothing is tested and the result is false.
                for (int t1 = 0; t1 < (iTrailLines - ignore); t1++)
                {
                    // Stops at the first segment Positron.Intersects reports, so the result only
                    // says whether some segment hit.
                    collision = Positron.Intersects(ref p1, ref p2, ref v2TrailLines[t1], ref v2TrailLines[t1 + 1]);
                    if (collision == true) break;
                }
            }
            return collision;
        }

        public void CollidedWithTrail()
        {
            collided = true;
            collisionScale = 1;
            sfxiDrive.Stop();
            sfxiCrashTrail.Play();
            // speed up change to new camera

            cameraLerp = 0.025f;
            // UpdateCamera overwrites cameraLerp straight away with sin(0.00025 · pi/2), about
            // 0.0004, so the crash camera begins almost exactly at the frozen position below and
            // eases away from it.
            cameraLerpMult = 0.00025f;
            // Crashed
            this.currentCamera = positronCameras.Crashed;

            // Freezes the current camera as the start point of the blend toward the crashed
            // camera's target.
            cameraLerpPosition = cameraPosition;
            cameraLerpTarget = cameraPoint;
        }

        /// <summary>
        /// Same as CollidedWithTrail, but plays the wall crash sound.
        /// </summary>
        public void CollidedWithWall()
        {
            collided = true;
            collisionScale = 1;
            sfxiDrive.Stop();
            sfxiCrashWall.Play();
            // speed up change to new camera

            cameraLerp = 0.025f;
            // Same easing setup as CollidedWithTrail: the near-zero multiplier makes the move to
            // the crash view start from the frozen camera.
            cameraLerpMult = 0.00025f;
            // Crashed
            this.currentCamera = positronCameras.Crashed;

            // Without this freeze the blend would start from whatever start point was stored by an
            // earlier turn or crash.
            cameraLerpPosition = cameraPosition;
            cameraLerpTarget = cameraPoint;
        }

        private void UpdateMatrices()
        {
            // Update parts
            objBody.WorldMatrix = Matrix.Identity * Matrix.CreateRotationY(fRotation) * Matrix.CreateTranslation(v3Position);
            // XNA matrices apply left to right: spin about the axle, shift 3.76 up and 9.78 along
            // local +Z (the Forward direction at rotation 0), then yaw, then move to the bike
            // position. The rear wheel uses −9.78.
            objFrontWheel.WorldMatrix = Matrix.Identity * Matrix.CreateRotationX(wheelRotation) * Matrix.CreateTranslation(new Vector3(0, 3.764341f, 9.775189f)) * Matrix.CreateRotationY(fRotation) * Matrix.CreateTranslation(v3Position);
            objRearWheel.WorldMatrix = Matrix.Identity * Matrix.CreateRotationX(wheelRotation) * Matrix.CreateTranslation(new Vector3(0, 3.764341f, -9.775189f)) * Matrix.CreateRotationY(fRotation) * Matrix.CreateTranslation(v3Position);

            // The half turn about Z flips Y and X before the yaw, so the tinted copy hangs upside
            // down beneath the bike. The wheel copies are offset first, so they end up 3.76 below
            // rather than above.
            objBodyR.WorldMatrix = Matrix.Identity * Matrix.CreateRotationZ(MathHelper.Pi) * Matrix.CreateRotationY(fRotation) * Matrix.CreateTranslation(v3Position);
            objFrontWheelR.WorldMatrix = Matrix.Identity * Matrix.CreateRotationX(wheelRotation) * Matrix.CreateTranslation(new Vector3(0, 3.764341f, 9.775189f)) * Matrix.CreateRotationZ(MathHelper.Pi) * Matrix.CreateRotationY(fRotation) * Matrix.CreateTranslation(v3Position);
            objRearWheelR.WorldMatrix = Matrix.Identity * Matrix.CreateRotationX(wheelRotation) * Matrix.CreateTranslation(new Vector3(0, 3.764341f, -9.775189f)) * Matrix.CreateRotationZ(MathHelper.Pi) * Matrix.CreateRotationY(fRotation) * Matrix.CreateTranslation(v3Position);
        }

        public override void RenderGeometry(ref bxFPSCamera inCamera)
        {
            if (!visible) return;
            if (collided == false)
            {
                // The first-person view hides both body meshes but keeps the wheels.
                if (currentCamera != positronCameras.FirstPerson) objBody.RenderGeometry(ref inCamera);
                objFrontWheel.RenderGeometry(ref inCamera);
                objRearWheel.RenderGeometry(ref inCamera);

                if (currentCamera != positronCameras.FirstPerson) objBodyR.RenderGeometry(ref inCamera);
                objFrontWheelR.RenderGeometry(ref inCamera);
                objRearWheelR.RenderGeometry(ref inCamera);
            }
            // Drawn even after a crash, so the trail can collapse; RenderTrail itself stops once
            // collisionScale is 0.
            RenderTrail(ref inCamera);
        }

        public override void Update()
        {
            if (collided)
            {
                // No clamp here: the value goes negative, and RenderTrail treats anything at or
                // below zero as gone.
                collisionScale -= collisionScaleRate * bxGame.deltaTime;
                this.currentCamera = positronCameras.Crashed;
            }
            else this.currentCamera = selectedCamera;

            // Drive returns at once unless driving is set. The camera still updates, so a stopped
            // or crashed bike keeps easing its view.
            Drive();
            UpdateCamera();
        }

        public void SwitchCamera(positronCameras inCamera)
        {
            // Max is the count sentinel of positronCameras, not a real camera, so it is ignored.
            if (inCamera != positronCameras.Max)
            {
                selectedCamera = inCamera;
            }
        }

        public void NextCamera()
        {
            // Relies on the enum values running in order up to Max. It then wraps to Default.
            selectedCamera += 1;
            if (selectedCamera == positronCameras.Max) selectedCamera = positronCameras.Default;
        }

        public void UpdateCamera()
        {
            // Each camera's lerpMultAdd sets how fast the blend advances. The sine makes the move
            // ease out: a multiplier of 0.5 gives a blend of about 0.71.
            cameraLerpMult += positronCamera.cameras[(int)currentCamera].lerpMultAdd * bxGame.deltaTime;
            if (cameraLerpMult > 1) cameraLerpMult = 1;
            cameraLerp = (float)Math.Sin(cameraLerpMult * MathHelper.PiOver2);

            // The target is built in the bike's frame from the current camera's table entry:
            // distance along Forward, height along Up and offset along Left. The look-at point is
            // built the same way from the target values.
            cameraTargetPosition = Position + (Forward * positronCamera.cameras[(int)currentCamera].distance) + (Vector3.Up * positronCamera.cameras[(int)currentCamera].height) + (Left * positronCamera.cameras[(int)currentCamera].offset);
            cameraTargetPoint = Position + (Forward * positronCamera.cameras[(int)currentCamera].targetDistance) + (Vector3.Up * positronCamera.cameras[(int)currentCamera].targetHeight) + (Left * positronCamera.cameras[(int)currentCamera].targetOffset);

            // The start point stays fixed while the target follows the bike, so the camera blends
            // from where it was at the last turn or crash.
            cameraPosition = Vector3.Lerp(cameraLerpPosition, cameraTargetPosition, cameraLerp);
            cameraPoint = Vector3.Lerp(cameraLerpTarget, cameraTargetPoint, cameraLerp);
        }

        public void RenderTrail(ref bxFPSCamera inCamera)
        {
            // These states are set on every call, even when no trail is drawn. CullNone lets the
            // single-sided strip be seen from either side.
            bxGame.device.RasterizerState = RasterizerState.CullNone;
            bxGame.device.DepthStencilState = DepthStencilState.Default;
            bxGame.device.BlendState = BlendState.Opaque;
            if (bTrailEnabled && iTrailTriangles > 0)
            {
                Matrix worldScale = Matrix.Identity;
                if (collided == true)
                {
                    // Returns before drawing, so a fully collapsed trail also stops spawning crash
                    // particles.
                    if (collisionScale <= 0) return;
                    // Squashes the whole trail toward Y = 0; X and Z are left unchanged.
                    worldScale *= Matrix.CreateScale(new Vector3(1, collisionScale, 1));

                    // A random point within 13.5 units ahead of or behind the bike, at a height up
                    // to the shrinking trail top. The particles are triggered once per drawn
                    // frame.
                    Vector3 triggerPos = Position + (Forward * ((bxGame.random.NextFloat() * 27) - 13.5f)) + (Vector3.Up * bxGame.random.NextFloat() * fTrailMax * collisionScale);
                    peExplosion.Trigger(ref triggerPos);
                    triggerPos = new Vector3(Position.X, bxGame.random.NextFloat() * fTrailMax * collisionScale, Position.Z);
                    
                    peTrail.Trigger(ref triggerPos);
                }

                // Deferred Renderer
                if (bxGame.renderManager.type == bxRendererType.deferred)
                {
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_World"].SetValue(worldScale);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldView"].SetValue(worldScale * inCamera.viewMatrix);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_mtx_WorldViewProjection"].SetValue(worldScale * inCamera.viewMatrix * inCamera.projectionMatrix);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_f3_Tint"].SetValue(hsbTrail.Vector3 / 255f);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Diffuse"].SetValue(txTrail.diffuse);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Normal"].SetValue(txTrail.normal);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Parameters["p_tx_Material"].SetValue(txTrail.material);
                    bxDeferredRenderer.fxDeferredRenderBuffers.Techniques[0].Passes[0].Apply();
                }
                // Forward Renderer
                else if (bxGame.renderManager.type == bxRendererType.forward)
                {
                    bxForwardRenderer.fxRender.Parameters["p_mtx_World"].SetValue(worldScale);
                    bxForwardRenderer.fxRender.Parameters["p_mtx_WorldView"].SetValue(worldScale * inCamera.viewMatrix);
                    bxForwardRenderer.fxRender.Parameters["p_mtx_WorldViewProjection"].SetValue(worldScale * inCamera.viewMatrix * inCamera.projectionMatrix);
                    // The inverse-transpose keeps normals correct under the non-uniform Y scale
                    // used after a crash.
                    bxForwardRenderer.fxRender.Parameters["p_mtx_InverseTransposeWorld"].SetValue(Matrix.Transpose(Matrix.Invert(worldScale)));
                    bxForwardRenderer.fxRender.Parameters["p_f3_Tint"].SetValue(hsbTrail.Vector3 / 255f);
                    bxForwardRenderer.fxRender.Parameters["p_tx_Diffuse"].SetValue(txTrail.diffuse);
                    bxForwardRenderer.fxRender.Parameters["p_tx_Material"].SetValue(txTrail.material);
                    bxForwardRenderer.fxRender.Techniques[0].Passes[0].Apply();
                }

                // A strip of N primitives needs N+2 vertices. With iTrailTriangles equal to
                // iTrailIndex, that is iTrailIndex+4, exactly the vertices UpdateTrail writes,
                // including the open end.
                bxGame.device.DrawUserPrimitives(
                    PrimitiveType.TriangleStrip,
                    vpntTrail, 0, iTrailTriangles + 2);
            }
        }

        public void UpdateTrail()
        {
            if (bTrailEnabled)
            {
                // FORWARD
                float xFront = Position.X - (Forward.X * 13.59f);
                // Despite its name, this point is 13.59 units behind the bike, since it subtracts
                // Forward.
                float zFront = Position.Z - (Forward.Z * 13.59f);
                // REAR
                float xRear = Position.X + (Forward.X * 8);
                // This point is 8 units ahead of the bike along Forward, so the strip's leading
                // edge runs ahead of Position.
                float zRear = Position.Z + (Forward.Z * 8);
                // LAST
                float xLast = Position.X - (Forward.X * 13.59f);
                // Same point as xFront/zFront. It becomes the strip's open-end pair and the live
                // polyline point.
                float zLast = Position.Z - (Forward.Z * 13.59f);

                // Fixed half-height for the leading pair only; the other pairs use settings.Top,
                // so the leading edge tapers when the two differ.
                float height = 4;

                // The first call after a reset seeds a closed start pair and the first polyline
                // point, so the strip and the line both begin behind the bike.
                if (iTrailIndex == 0)
                {
                    vpntTrail[0] = new VertexPositionNormalTexture(
                        new Vector3(xFront, -settings.Top, zFront), Vector3.Up, new Vector2(0, 1));
                    vpntTrail[1] = new VertexPositionNormalTexture(
                        new Vector3(xFront, settings.Top, zFront), Vector3.Up, new Vector2(0, 0));
                    iTrailTriangles = 2;
                    iTrailIndex+=2;

                    v2TrailLines[0] = new Vector2(xFront, zFront);
                    iTrailLines++;
                    v2Last = new Vector2(xFront, zFront);
                }

                // The open end is rewritten every frame. Only Steer moves iTrailIndex forward and
                // so keeps this pair as a fixed corner.
                vpntTrail[iTrailIndex] = new VertexPositionNormalTexture(
                    new Vector3(xLast, -settings.Top, zLast), Vector3.Up, new Vector2(0, 1));
                vpntTrail[iTrailIndex + 1] = new VertexPositionNormalTexture(
                    new Vector3(xLast, settings.Top, zLast), Vector3.Up, new Vector2(0, 0));

                // Texture u of 0.95 at the leading edge against 0 for all earlier pairs, so the
                // texture stretches across the newest section.
                vpntTrail[iTrailIndex+2] = new VertexPositionNormalTexture(
                    new Vector3(xRear, -height, zRear), Vector3.Up, new Vector2(0.95f, 1));
                vpntTrail[iTrailIndex+3] = new VertexPositionNormalTexture(
                    new Vector3(xRear, height, zRear), Vector3.Up, new Vector2(0.95f, 0));

                v2Last.X = xLast;
                v2Last.Y = zLast;
                // Writes the live point just past the committed ones. CheckCollision reaches it as
                // the end of its last segment.
                v2TrailLines[iTrailLines] = new Vector2(xFront, zFront);
            }
        }

        public void Stop()
        {
            sfxiDrive.Stop();
            driving = false;
        }

        public void Drive()
        {
            // When not driving there is no movement, no trail growth and no spark spawning.
            if (!driving) return;
            
            // Checked every frame, so the loop restarts after a crash or Stop once driving is set
            // again.
            if(sfxiDrive.State != SoundState.Playing && !silent) sfxiDrive.Play();
            
            Vector3 triggerPos;
            if (turning != null)
            {
                if (turning < 0)
                {
                    // Steers at most settings.Turning·deltaTime per frame and lands exactly on the
                    // remainder. For example, with −1.57 pending and a step of 0.5, it steers −0.5
                    // three times and then −0.07, and turning becomes null.
                    if ((turning + (settings.Turning * bxGame.deltaTime)) >= 0)
                    {
                        Steer((float)turning);
                        turning = null;
                    }
                    else
                    {
                        turning += settings.Turning * bxGame.deltaTime;
                        // Each Steer call here also commits a trail corner, so a gradual turn adds
                        // one vertex pair per frame and the curve is made of short straight
                        // pieces.
                        Steer(-settings.Turning * bxGame.deltaTime);
                    }
                }
                else if (turning > 0)
                {
                    if ((turning - (settings.Turning * bxGame.deltaTime)) <= 0)
                    {
                        Steer((float) turning);
                        turning = null;
                    }
                    else
                    {
                        turning -= settings.Turning * bxGame.deltaTime;
                        Steer(settings.Turning * bxGame.deltaTime);
                    }
                }
                
                // Sparks at the front while a turn is pending, in addition to the rear sparks
                // every frame.
                triggerPos = Position + Forward * 9.13f;
                peTrail.Trigger(ref triggerPos);
            }

            // Set before the Position change, because the Position setter rebuilds the wheel
            // matrices with this new spin.
            wheelRotation += 0.012f * bxGame.deltaTime;
            Position += Forward * settings.Speed * bxGame.deltaTime;

            // Runs after the move, so the open end of the trail matches this frame's position.
            UpdateTrail();

            triggerPos = Position + Forward * -9.13f;
            peTrail.Trigger(ref triggerPos);
        }

        public void Steer(float inAngle)
        {
            // Relative, unlike the Rotation setter. It does not call UpdateMatrices, so the model
            // yaw catches up on the next Position change.
            fRotation += inAngle;
            Forward.X = (float)Math.Sin(fRotation);
            Forward.Z = (float)Math.Cos(fRotation);
            Left.X = (float)Math.Sin(fRotation + MathHelper.PiOver2);
            Left.Z = (float)Math.Cos(fRotation + MathHelper.PiOver2);

            if (bTrailEnabled && iTrailIndex > 0)
            {
                // Pins the current open pair to the last recorded point, then moves the indices
                // past it, closing a corner there. The next UpdateTrail writes a new open pair
                // after it.
                if (iTrailIndex > 2)
                {
                    vpntTrail[iTrailIndex].Position.X = v2Last.X;
                    vpntTrail[iTrailIndex].Position.Z = v2Last.Y;

                    vpntTrail[iTrailIndex+1].Position.X = v2Last.X;
                    vpntTrail[iTrailIndex+1].Position.Z = v2Last.Y;
                }

                iTrailTriangles += 2;
                iTrailIndex += 2;
                // Keeps the live polyline point that UpdateTrail wrote as a committed corner,
                // matching the pair just closed in the strip.
                iTrailLines++;
            }
        }

        public void Turn(float inRadians)
        {
            // A new sound instance is created for each call, so quick turns overlap instead of
            // restarting one sound.
            SoundEffectInstance sf = sfxTurn.CreateInstance();
            sf.Volume = 0.4f;
            sf.Play();

            // If not already turning
            if (turning == null)
            {
                this.turning = inRadians;
            }
            else
            {
                // Turns made before the previous one finishes add up. For example, −pi/2 pending
                // plus another −pi/2 gives −pi still to steer.
                this.turning += inRadians;
            }
            

            // Turn Camera
            cameraLerpTarget = cameraPoint;
            // Freezes the current camera as the blend start. The small multiplier then makes
            // UpdateCamera ease from here toward the new heading's target instead of snapping to
            // it.
            cameraLerpPosition = cameraPosition;
            cameraLerp = 0.1f;
            cameraLerpMult = 0.00125f;
        }
    }
}
