/*
 * Keeps a static list of GameModel components and drives two-pass shadow mapping through one
 * shared shadow Effect. Every sixth tick of the global animation counter, Update jitters the
 * light's view-projection and the point light's position and colour, but only where their
 * randomness values are nonzero. Draw acts on Game1.drawPass. In CreateShadows it moves qualifying
 * mesh parts onto the shadow effect and renders them from the light into the current camera's
 * shadow target. In _3DPass it restores the back buffer, and in RenderShadows it binds the shadow
 * map and draws shadow-receiving models from that camera's view. All state is static, and the
 * constructor must run before addModel or the point-light methods, because they use the stored
 * game and the loaded effect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AvatarGrandPrix2;

namespace AvatarGrandPrix2
{
    /// <summary>
    /// Lower DrawOrder values draw earlier, so every pass handled here runs before components that
    /// keep the default order of 0.
    /// </summary>
    public class GameModelManager : DrawableGameComponent
    {
        /// <summary>
        /// Held statically so the static addModel can construct and register GameModel components.
        /// </summary>
        private static Game game;

        /// <summary>
        /// Every model's mesh parts are switched onto this one effect in both shadow passes, and
        /// they keep it afterwards.
        /// </summary>
        public static Effect shadowEffect;
        public static readonly Vector3 sunDirection = new Vector3(-0.5265408f, -0.5735765f, -0.6275069f);
        private static Vector3 lightPosition;
        private static Vector3 lightTarget;
        /// <summary>
        /// Half-width of the uniform jitter applied to both light position and target. For example,
        /// 2 gives NextDouble()*4-2, an offset in [-2, 2) on each axis, and 0 turns the jitter off.
        /// </summary>
        private static float lightPositionRandomness;
        private static Vector3 pointLightPosition;
        private static Vector4 pointLightColour;
        private static float pointLightPositionRandomness;
        private static float pointLightRedRandomness;
        private static float pointLightGreenRandomness;
        private static float pointLightBlueRandomness;
        /// <summary>
        /// With One, Draw throws if any enabled model is tied to a specific camera, and
        /// RenderShadows binds the shadow map only while camera 0 is being drawn.
        /// </summary>
        public enum ShadowRenderTargetType
        {
            One,
            OnePerCamera
        }
        public static ShadowRenderTargetType shadowRenderTargetType = ShadowRenderTargetType.OnePerCamera;

        /// <summary>
        /// addModel returns a model's position in this list, and activateModel and deactivateModel
        /// take that position as their index.
        /// </summary>
        public static IList<GameModel> models = new List<GameModel>();

        /// <summary>
        /// One shadow map per camera index 0 to 3, selected by Game1.currentCameraShadow.
        /// </summary>
        private static RenderTarget2D[] shadowRenderTarget = new RenderTarget2D[4];
        /// <summary>
        /// Light look-at matrix times the shadow projection. It is set by turnShadowsOn and
        /// replaced by jittered versions in Update.
        /// </summary>
        public static Matrix lightViewProjection = Matrix.Identity;
		private static Camera.ProjectionMode shadowCameraProjectionMode;

        /// <summary>
        /// Gates both shadow passes but not the _3DPass branch, which resets the render target
        /// either way.
        /// </summary>
        public static bool shadows = false;
        public static bool mirrorMode = false;
        public static float diffuseLightingMultiplier = 1;

        /// <summary>
        /// width and height set the resolution of all four shadow maps, each with a 24-bit depth
        /// buffer.
        /// </summary>
        public GameModelManager(Game game, int width, int height)
            : base(game)
        {
            GameModelManager.game = game;

            DrawOrder = -100;

            for (int a = 0; a < 4; ++a)
            {
                shadowRenderTarget[a] = new RenderTarget2D(game.GraphicsDevice,
                    width, height, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.DiscardContents);
            }

            shadowEffect = game.Content.Load<Effect>(@"effects\fixed\shadow");
        }

        public override void Update(GameTime gameTime)
        {
            // While content loads, no jitter or parameter updates happen.
            if (Game1.gameState == Game1.GameState.LoadingContent) // Optimises loading.
            {
                base.Update(gameTime);

                return;
            }

            // Jitter changes only every sixth counter value, so the effect keeps its last jittered
            // values in between.
            if (Game1.globalAnimationLoopCounter % 6 == 0)
            {
                if (lightPositionRandomness != 0)
                {
                    // Position and target each get three independent random draws, and the
                    // projection is always the non-mirrored one for the stored shadow mode.
                    lightViewProjection = Matrix.CreateLookAt(lightPosition + new Vector3((float)UsefulStuff.random.NextDouble() * lightPositionRandomness * 2 - lightPositionRandomness,
                                                                                          (float)UsefulStuff.random.NextDouble() * lightPositionRandomness * 2 - lightPositionRandomness,
                                                                                          (float)UsefulStuff.random.NextDouble() * lightPositionRandomness * 2 - lightPositionRandomness),
                                                              lightTarget + new Vector3((float)UsefulStuff.random.NextDouble() * lightPositionRandomness * 2 - lightPositionRandomness,
                                                                                        (float)UsefulStuff.random.NextDouble() * lightPositionRandomness * 2 - lightPositionRandomness,
                                                                                        (float)UsefulStuff.random.NextDouble() * lightPositionRandomness * 2 - lightPositionRandomness),
                                                              Vector3.Up) * Camera.getProjection(shadowCameraProjectionMode, false);
                }

                if (pointLightPositionRandomness != 0)
                {
                    shadowEffect.Parameters["pointLightPosition"].SetValue(pointLightPosition +
                        new Vector3((float)UsefulStuff.random.NextDouble() * pointLightPositionRandomness * 2 - pointLightPositionRandomness,
                                    (float)UsefulStuff.random.NextDouble() * pointLightPositionRandomness * 2 - pointLightPositionRandomness,
                                    (float)UsefulStuff.random.NextDouble() * pointLightPositionRandomness * 2 - pointLightPositionRandomness));
                }

                // Each channel offset is clamped to [-1, 1]; red randomness 3 gives [-3, 3),
                // clamped to [-1, 1], while 0.5 stays within [-0.5, 0.5). The fourth component is
                // offset by 0, so it stays at 0.1.
                if (pointLightRedRandomness != 0 || pointLightGreenRandomness != 0 || pointLightBlueRandomness != 0)
                {
                    shadowEffect.Parameters["pointLightColour"].SetValue(pointLightColour + new Vector4
                    (
                        MathHelper.Clamp((float)UsefulStuff.random.NextDouble() * pointLightRedRandomness * 2 - pointLightRedRandomness, -1, 1),
                        MathHelper.Clamp((float)UsefulStuff.random.NextDouble() * pointLightGreenRandomness * 2 - pointLightGreenRandomness, -1, 1),
                        MathHelper.Clamp((float)UsefulStuff.random.NextDouble() * pointLightBlueRandomness * 2 - pointLightBlueRandomness, -1, 1),
                        0
                    ));
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent) // Optimises loading.
            {
                base.Draw(gameTime);

                return;
            }

            if (shadows && Game1.drawPass == Game1.DrawPasses.CreateShadows)
            {
                for (int a = 0; a < models.Count; ++a)
                {
                    // Checked per model before any effect swap, so a mismatch aborts the whole
                    // pass.
                    if(models[a].Enabled && models[a].camera != -1 && shadowRenderTargetType == ShadowRenderTargetType.One)
                        throw new Exception("BS: Specific camera specified for model, but shadow render target set to one for the whole scene.");
                    // A model qualifies if it is enabled, its shadow mode is not Off, and its
                    // camera is -1 (every camera) or the one whose shadows are being built.
                    if (models[a].Enabled && models[a].shadowMode != GameModel.ShadowMode.Off && (models[a].camera == -1 || models[a].camera == Game1.currentCameraShadow))
                    {
                        for (int b = 0; b < models[a].model.Meshes.Count; ++b)
                            for (int d = 0; d < models[a].model.Meshes[b].MeshParts.Count; ++d)
                                models[a].model.Meshes[b].MeshParts[d].Effect = shadowEffect;
                    }
                }

                // Technique 0 is used for filling the shadow map and technique 1 for drawing with
                // it.
                shadowEffect.CurrentTechnique = shadowEffect.Techniques[0];

                game.GraphicsDevice.SetRenderTarget(shadowRenderTarget[Game1.currentCameraShadow]);

                for (int a = 0; a < models.Count; ++a)
                {
                    if (models[a].Enabled && models[a].shadowMode != GameModel.ShadowMode.Off && (models[a].camera == -1 || models[a].camera == Game1.currentCameraShadow))
                    {
                        // Each model's world matrix is combined with the light's view-projection
                        // so depth is written in light space.
                        shadowEffect.Parameters["xLightsWorldViewProjection"].SetValue(models[a].getWorld() * lightViewProjection);

                        for (int b = 0; b < models[a].model.Meshes.Count; ++b)
                            models[a].model.Meshes[b].Draw();
                    }
                }
            }
            else if (Game1.drawPass == Game1.DrawPasses._3DPass)
            {
                game.GraphicsDevice.SetRenderTarget(null);
            }
            else if (shadows && Game1.drawPass == Game1.DrawPasses.RenderShadows)
            {
                // The technique is switched only when camera 0 is processed, so later cameras keep
                // technique 1 unless something resets it between them.
                if (Game1.currentCameraShadow == 0)
                    shadowEffect.CurrentTechnique = shadowEffect.Techniques[1];

                // Under One, map 0 is bound at camera 0 and stays bound for the other cameras.
                if (shadowRenderTargetType == ShadowRenderTargetType.OnePerCamera || Game1.currentCameraShadow == 0)
                    shadowEffect.Parameters["shadowMap"].SetValue(shadowRenderTarget[Game1.currentCameraShadow]);
                shadowEffect.Parameters["cameraPosition"].SetValue(Game1.cameras[Game1.currentCameraShadow].position);
                shadowEffect.Parameters["lightPosition"].SetValue(lightPosition);
                shadowEffect.Parameters["orthographicWidth"].SetValue(Camera.orthographicWidth);
                // Limits drawing to the current camera's region of the screen, as given by
                // Camera.getViewport.
                game.GraphicsDevice.Viewport = Camera.getViewport(Game1.currentCameraShadow);

                for (int a = 0; a < models.Count; ++a)
                {
                    // Only CastDrawAndRender models are drawn here, and a model flagged to skip is
                    // left out of this call only.
                    if (models[a].Enabled && models[a].shadowMode == GameModel.ShadowMode.CastDrawAndRender && !models[a].disableRenderingShadowsForNextDrawCall &&
                        (models[a].camera == -1 || models[a].camera == Game1.currentCameraShadow))
                    {
                        Matrix world = models[a].getWorld();
                        shadowEffect.Parameters["xLightsWorldViewProjection"].SetValue(world * lightViewProjection);
                        // The camera projection honours mirrorMode, unlike the light projection,
                        // which is never mirrored.
                        shadowEffect.Parameters["xWorldViewProjection"].SetValue(world * Game1.cameras[Game1.currentCameraShadow].view * Camera.getProjection(Camera.ProjectionMode.Normal, mirrorMode));
                        shadowEffect.Parameters["xWorld"].SetValue(world);

                        for (int b = 0; b < models[a].model.Meshes.Count; ++b)
                        {
                            for (int d = 0; d < models[a].model.Meshes[b].MeshParts.Count; ++d)
                                models[a].model.Meshes[b].MeshParts[d].Effect = shadowEffect;
                            models[a].model.Meshes[b].Draw();
                        }
                    }

                    // Cleared for every model on every RenderShadows call, drawn or not, so
                    // setting the flag skips exactly one call.
                    models[a].disableRenderingShadowsForNextDrawCall = false;
                }
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// The new model is appended and registered as a game component; it returns its list index,
        /// which activateModel needs before the model is positioned.
        /// </summary>
        public static int addModel(Model model, GameModel.Lights lighting, GameModel.ShadowMode shadowMode)
        {
            models.Add(new GameModel(game, model, lighting, shadowMode));

            Game1.addComponent(game, models[models.Count - 1]);

            return models.Count - 1;
        }

        /// <summary>
        /// Resets the world transform and rotation. The default camera of -1 lets the model draw
        /// and cast shadows for every camera.
        /// </summary>
        public static void activateModel(int index, int camera = -1)
        {
            models[index].world = Matrix.Identity;
            models[index].pitch = 0;
            models[index].yaw = 0;
            models[index].roll = 0;
            models[index].camera = camera;
            models[index].Enabled = true;
            models[index].Visible = true;
        }

        public static void deactivateModel(int index)
        {
            models[index].Enabled = false;
            models[index].Visible = false;
        }

        /// <summary>
        /// Only disables and hides models; the list and the indices handed out stay unchanged.
        /// </summary>
        public static void deactivateAllModels()
        {
            for (int a = 0; a < models.Count; ++a)
            {
                models[a].Enabled = false;
                models[a].Visible = false;
            }
        }

        /// <summary>
        /// The shorter overloads pass 0 for position randomness and orthographic width.
        /// </summary>
        public static void turnShadowsOn(Vector3 lightPosition, Vector3 lightTarget, Camera.ProjectionMode cameraProjectionMode)
        {
            turnShadowsOn(lightPosition, 0, lightTarget, cameraProjectionMode, 0);
        }
        public static void turnShadowsOn(Vector3 lightPosition, Vector3 lightTarget, Camera.ProjectionMode cameraProjectionMode, float orthographicWidth)
        {
            turnShadowsOn(lightPosition, 0, lightTarget, cameraProjectionMode, orthographicWidth);
        }
        public static void turnShadowsOn(Vector3 lightPosition, float positionRandomness, Vector3 lightTarget, Camera.ProjectionMode cameraProjectionMode)
        {
            turnShadowsOn(lightPosition, positionRandomness, lightTarget, cameraProjectionMode, 0);
        }
        public static void turnShadowsOn(Vector3 lightPosition, float positionRandomness, Vector3 lightTarget, Camera.ProjectionMode cameraProjectionMode, float orthographicWidth)
        {
            shadows = true;

            GameModelManager.lightPosition = lightPosition;
            GameModelManager.lightTarget = lightTarget;
            lightPositionRandomness = positionRandomness;
            shadowCameraProjectionMode = cameraProjectionMode;
            // Called even when the width is 0, as it is from the overloads that omit it.
            Camera.setOrthographicProjectionMatrices(orthographicWidth);
            // Un-jittered starting matrix; Update replaces it only when positionRandomness is
            // nonzero.
            lightViewProjection = Matrix.CreateLookAt(lightPosition, lightTarget, Vector3.Up) * Camera.getProjection(cameraProjectionMode, false);
        }

        /// <summary>
        /// Only the flag changes, so the light settings and matrix remain for the next
        /// turnShadowsOn.
        /// </summary>
        public static void turnShadowsOff()
        {
            shadows = false;
        }

        public static void turnPointLightOn(Vector3 position, float range, Vector3 colour)
        {
            turnPointLightOn(position, range, colour, 0, 0, 0, 0);
        }
        public static void turnPointLightOn(Vector3 position, float range, Vector3 colour, float positionRandomness, float redRandomness, float greenRandomness, float blueRandomness)
        {
            pointLightPosition = position;
            // The colour's fourth component is fixed at 0.1 regardless of the given colour.
            pointLightColour = new Vector4(colour, 0.1f);
            pointLightPositionRandomness = positionRandomness;
            pointLightRedRandomness = redRandomness;
            pointLightGreenRandomness = greenRandomness;
            pointLightBlueRandomness = blueRandomness;
            // Writes the effect parameters now, so a light with no randomness needs no help from
            // Update.
            shadowEffect.Parameters["pointLightPosition"].SetValue(position);
            shadowEffect.Parameters["pointLightColour"].SetValue(pointLightColour);
            shadowEffect.Parameters["pointLightRange"].SetValue(range);
        }

        public static void turnPointLightOff()
        {
            // Only the range is zeroed, so Update keeps jittering position and colour if their
            // randomness is nonzero.
            shadowEffect.Parameters["pointLightRange"].SetValue(0);
        }
    }
}
