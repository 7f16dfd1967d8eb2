/*
 * Wraps an XNA Model as a drawable component whose Enabled and Visible flags start false. The
 * constructor stores each BasicEffect's original diffuse color and alpha in its Tag and sets up
 * lighting; for the shadow modes that draw, it also snapshots every mesh part's effect so Draw can
 * put them back. Draw renders only in the draw pass that matches the shadow mode, once per
 * selected camera viewport, scaling the stored color and alpha each time. Placement is a world
 * matrix plus separate pitch, yaw and roll angles that getWorld combines.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace AvatarGrandPrix2
{
    public class GameModel : DrawableGameComponent
    {
        Game game;
        public Model model;
        public Matrix world = Matrix.Identity;
        public float pitch = 0, yaw = 0, roll = 0;
        Lights lighting;
        public ShadowMode shadowMode;
        /// <summary>
        /// Indexed [mesh][part]; filled only for CastAndDraw, CastDrawAndRender and AfterShadows,
        /// otherwise left null.
        /// </summary>
        public Effect[][] originalMeshBasicEffects;
        object[] currentEffectTag;
        public bool disableRenderingShadowsForNextDrawCall = false;
        /// <summary>
        /// Multiplies every effect's stored alpha on the next drawing pass, then Draw resets it to
        /// 1.
        /// </summary>
        public float alphaForNextDrawCall = 1;
        /// <summary>
        /// -1 draws through every active camera; any other value draws through that camera index
        /// only.
        /// </summary>
        public int camera = -1;

        public GameModel(Game game, Model model, Lights lighting, ShadowMode shadowMode)
            : base(game)
        {
            this.game = game;
            this.model = model;
            this.lighting = lighting;
            this.shadowMode = shadowMode;

            Enabled = false;
            Visible = false;

            for (int mesh = 0; mesh < model.Meshes.Count; mesh++)
            {
                foreach (BasicEffect effect in model.Meshes[mesh].Effects)
                {
                    // Draw scales from these saved values each frame, so the multipliers never
                    // compound on already-scaled colors.
                    effect.Tag = new object[] { effect.DiffuseColor, effect.Alpha };

                    if (lighting == Lights.Off)
                    {
                        effect.LightingEnabled = false;
                        effect.DirectionalLight0.Enabled = false;
                        effect.DirectionalLight1.Enabled = false;
                        effect.DirectionalLight2.Enabled = false;
                    }
                    else
                    {
                        effect.EnableDefaultLighting();

                        // EnableDefaultLighting turns on all three directional lights, so One
                        // keeps only DirectionalLight0.
                        if (lighting == Lights.One)
                        {
                            effect.DirectionalLight1.Enabled = false;
                            effect.DirectionalLight2.Enabled = false;
                        }
                    }
                }
            }

            if (shadowMode == ShadowMode.CastAndDraw || shadowMode == ShadowMode.CastDrawAndRender || shadowMode == ShadowMode.AfterShadows)
            {
                originalMeshBasicEffects = new Effect[model.Meshes.Count][];
                for (int mesh = 0; mesh < model.Meshes.Count; mesh++)
                {
                    originalMeshBasicEffects[mesh] = new Effect[model.Meshes[mesh].MeshParts.Count];
                    for (int part = 0; part < originalMeshBasicEffects[mesh].Length; part++)
                        originalMeshBasicEffects[mesh][part] = model.Meshes[mesh].MeshParts[part].Effect;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // While content is loading, only the base component draw runs.
            if (Game1.gameState == Game1.GameState.LoadingContent)
            {
                base.Draw(gameTime);
                return;
            }

            if (shadowMode != ShadowMode.CastOnly)
            {
                // AfterShadows models draw in the Final3D pass; the other drawing modes draw in
                // the 3D pass.
                if ((shadowMode != ShadowMode.AfterShadows && Game1.drawPass == Game1.DrawPasses._3DPass) ||
                    (shadowMode == ShadowMode.AfterShadows && Game1.drawPass == Game1.DrawPasses.Final3D))
                {
                    Matrix worldTransform = getWorld();
                    Matrix projection = Camera.getProjection(Camera.ProjectionMode.Normal, GameModelManager.mirrorMode);

                    // For example, camera = 2 gives s = 2 only, while camera = -1 loops s from 0
                    // to activeCameras - 1.
                    for (int s = camera == -1 ? 0 : camera; s < (camera == -1 ? Camera.activeCameras : camera + 1); s++)
                    {
                        game.GraphicsDevice.Viewport = Camera.getViewport(s);
                        for (int mesh = 0; mesh < model.Meshes.Count; mesh++)
                        {
                            // Only Off needs skipping here: CastOnly never reaches this point, and
                            // every remaining mode filled originalMeshBasicEffects.
                            if (shadowMode != ShadowMode.Off)
                                for (int part = 0; part < model.Meshes[mesh].MeshParts.Count; part++)
                                    model.Meshes[mesh].MeshParts[part].Effect = originalMeshBasicEffects[mesh][part];

                            foreach (BasicEffect effect in model.Meshes[mesh].Effects)
                            {
                                currentEffectTag = (object[])effect.Tag;
                                // For example, a stored alpha of 0.8 with alphaForNextDrawCall at
                                // 0.5 draws at 0.4.
                                effect.DiffuseColor = ((Vector3)currentEffectTag[0]) * GameModelManager.diffuseLightingMultiplier;
                                effect.Alpha = ((float)currentEffectTag[1]) * alphaForNextDrawCall;

                                effect.Projection = projection;
                                effect.View = Game1.cameras[s].view;
                                effect.World = worldTransform;
                            }

                            model.Meshes[mesh].Draw();
                        }
                    }

                    // Reset only after drawing through all viewports, so a reduced alpha lasts for
                    // exactly one call.
                    alphaForNextDrawCall = 1;
                }
            }

            base.Draw(gameTime);
        }

        public Matrix getWorld()
        {
            // The angle rotation is applied before world, so it turns the model about its own
            // origin ahead of world's rotation and translation.
            return Matrix.CreateFromYawPitchRoll(yaw, pitch, roll) * world;
        }

        /// <summary>
        /// A null axis keeps its current translation value.
        /// </summary>
        public void position(float? X, float? Y, float? Z)
        {
            world.Translation = new Vector3(
                (X.HasValue ? (float)X : world.Translation.X),
                (Y.HasValue ? (float)Y : world.Translation.Y),
                (Z.HasValue ? (float)Z : world.Translation.Z));
        }

        public void position(Vector3 newPosition)
        {
            world.Translation = newPosition;
        }

        public void move(float X, float Y, float Z)
        {
            // The offset is turned by the pitch, yaw and roll angles only, not by any rotation
            // inside world; move(0, 0, -1) with yaw = π/2 shifts the translation by (-1, 0, 0).
            world.Translation += (Matrix.CreateTranslation(X, Y, Z) * Matrix.CreateFromYawPitchRoll(yaw, pitch, roll)).Translation;
        }

        public void translate(float X, float Y, float Z)
        {
            // Post-multiplying makes this a world-space shift that also carries any rotation
            // already in world, unaffected by the angle fields.
            world *= Matrix.CreateTranslation(X, Y, Z);
        }

        /// <summary>
        /// Sets absolute angles, with a null keeping that angle as is, unlike turn, which adds.
        /// </summary>
        public void rotate(float? pitch, float? yaw, float? roll)
        {
            if (pitch.HasValue)
                this.pitch = (float)pitch;
            if (yaw.HasValue)
                this.yaw = (float)yaw;
            if (roll.HasValue)
                this.roll = (float)roll;

            checkRotationsInRange();
        }

        public void turn(float pitch, float yaw, float roll)
        {
            this.pitch += pitch;
            this.yaw += yaw;
            this.roll += roll;

            checkRotationsInRange();
        }

        public Vector3 getRelativePosition(float xDiff, float yDiff, float zDiff)
        {
            // The offset is given in the model's local frame and goes through the full getWorld
            // transform.
            return (Matrix.CreateTranslation(xDiff, yDiff, zDiff) * getWorld()).Translation;
        }

        private void checkRotationsInRange()
        {
            // WrapAngle keeps each angle in the range -π to π so repeated turns cannot grow
            // without bound.
            pitch = MathHelper.WrapAngle(pitch);
            yaw = MathHelper.WrapAngle(yaw);
            roll = MathHelper.WrapAngle(roll);
        }



        public enum Lights
        {
            Off,
            One,
            Three
        }

        /// <summary>
        /// CastOnly never draws in Draw; Off draws without restoring snapshotted effects.
        /// </summary>
        public enum ShadowMode
        {
            Off,
            CastOnly,
            CastAndDraw,
            CastDrawAndRender,
            AfterShadows
        };

    }
}
