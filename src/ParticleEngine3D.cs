/*
 * Keeps one shared, fixed pool of 3D particles that can be spawned from anywhere through static
 * calls, advances the active ones each update and draws them as camera-facing quads with a custom
 * effect. In the all-cameras mode the whole pool feeds one vertex array that is drawn in every
 * active camera's viewport. In the separate mode the pool is split into four equal quarters, one
 * per camera, each with its own vertex array and spawn cursor. Switching modes clears every
 * particle, because the slot layout means something different in each mode.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarGrandPrix2 {
    public class ParticleEngine3D : DrawableGameComponent {
        /// <summary>
        /// All state is static and shared by every instance; 500 slots means 125 slots per camera
        /// in the separate mode.
        /// </summary>
        private static Particle3D[] particles = new Particle3D[500];
        private static int nextFreeParticle = 0;
        private static int[] nextFreeParticleSingleCamera = new int[4];
        /// <summary>
        /// Sized for six vertices per pooled particle (500 × 6 = 3000), so copying every active
        /// particle never overruns it.
        /// </summary>
        private static Particle3D.ParticleVertexDeclaration[] particleData = new Particle3D.ParticleVertexDeclaration[3000];
        private static Particle3D.ParticleVertexDeclaration[][] particleDataSeparateCameras = new Particle3D.ParticleVertexDeclaration[4][];
        /// <summary>
        /// Vertex count written per camera; the all-cameras mode uses only element 0.
        /// </summary>
        private static int[] index = new int[4];
        private Game game;
        private static Effect particleEffect;
        private static bool paused = false;
        private static bool drawOnAllCameras = true;

        /// <summary>
        /// Rebuilds every pooled particle and each per-camera vertex array (3000 / 4 = 750
        /// vertices, matching 125 slots × 6), so constructing a second instance resets the shared
        /// pool.
        /// </summary>
        public ParticleEngine3D(Game game, Texture2D particleTexture)
            : base(game) {

            this.game = game;

            for (int i = 0; i < particles.Length; i++) {
                particles[i] = new Particle3D();
            }

            for (int i = 0; i < particleDataSeparateCameras.Length; i++) {
                particleDataSeparateCameras[i] = new Particle3D.ParticleVertexDeclaration[particleData.Length / 4];
            }


            DrawOrder = 100;


            particleEffect = game.Content.Load<Effect>(@"effects\fixed\particles");
            particleEffect.CurrentTechnique = particleEffect.Techniques[0];

            particleEffect.Parameters["particleTexture"].SetValue(particleTexture);
        }

        public override void Update(GameTime gameTime) {

            // While paused or loading, particles keep their state and are neither advanced nor
            // expired.
            if (paused || Game1.gameState == Game1.GameState.LoadingContent) {
                base.Update(gameTime);
                return;
            }

            for (int i = 0; i < particles.Length; i++) {
                if (particles[i].active) {
                    particles[i].update();
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime) {

            // Particles are only drawn during the final 3D pass, so other passes skip the vertex
            // copy entirely.
            if (Game1.drawPass != Game1.DrawPasses.Final3D || Game1.gameState == Game1.GameState.LoadingContent) {
                base.Draw(gameTime);
                return;
            }

            if (drawOnAllCameras) {
                // Collect active particles
                index[0] = 0;
                // Active vertices are packed contiguously, so inactive slots leave no gaps in the
                // array handed to the device.
                for (int i = 0; i < particles.Length; i++) {
                    if (particles[i].active) {
                        particles[i].vertices.CopyTo(particleData, index[0]);
                        index[0] += 6; // 6 vertices per particle
                    }
                }

                // Don't draw if there are no active particles
                if (index[0] == 0) {
                    base.Draw(gameTime);
                    return;
                }
            } else {
                // Reset index
                for (int i = 0; i < index.Length; i++) {
                    index[i] = 0;
                }

                // Collect active particles
                for (int i = 0; i < particles.Length; i++) {
                    if (particles[i].active) {
                        // Maps a slot to the camera that owns its quarter; for example slot 130
                        // gives 130 × 4 / 500 = 1.
                        int camera = i*4 / particles.Length;
                        particles[i].vertices.CopyTo(particleDataSeparateCameras[camera], index[camera]);
                        index[camera] += 6; // 6 vertices per particle
                    }
                }
            }

            particleEffect.Parameters["diffuseMultiplier"].SetValue(GameModelManager.diffuseLightingMultiplier);

            for (int camera = 0; camera < Camera.activeCameras; camera++) {
                // In the all-cameras mode the single shared count decides for every camera;
                // otherwise each camera draws only its own quarter.
                if (index[drawOnAllCameras ? 0 : camera] > 0) {

                    game.GraphicsDevice.Viewport = Camera.getViewport(camera);

                    particleEffect.Parameters["xViewProjection"].SetValue(Game1.cameras[camera].view * Camera.getProjection(Camera.ProjectionMode.Normal, GameModelManager.mirrorMode));
                    particleEffect.Parameters["cameraPosition"].SetValue(Game1.cameras[camera].position);

                    particleEffect.CurrentTechnique.Passes[0].Apply();

                    game.GraphicsDevice.DrawUserPrimitives<Particle3D.ParticleVertexDeclaration>(
                        PrimitiveType.TriangleList, drawOnAllCameras ? particleData : particleDataSeparateCameras[camera], 0, index[drawOnAllCameras ? 0 : camera] / 3, Particle3D.particleVertexDeclaration);
                }
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Offsets each axis by a uniform value in [-random, random), then claims a slot. The
        /// camera argument is only used in the separate mode and must be 0 to 3 to stay inside its
        /// quarter.
        /// </summary>
        public static void addParticle(int particleType, Vector3 position, float randomX, float randomY, float randomZ, float scale, int camera, Vector3 movement) {

            if (paused) return;

            // Add some randomness
            if (randomX != 0) {
                position.X += (float)(UsefulStuff.random.NextDouble() * randomX * 2) - (randomX);
            }
            if (randomY != 0) {
                position.Y += (float)(UsefulStuff.random.NextDouble() * randomY * 2) - (randomY);
            }
            if (randomZ != 0) {
                position.Z += (float)(UsefulStuff.random.NextDouble() * randomZ * 2) - (randomZ);
            }



            if (drawOnAllCameras) {
                //If ther is no free particle, use next particle which is in use, place it somewhere else
                for (int i = 0; particles[nextFreeParticle].active && i < particles.Length; i++) {
                    nextFreeParticle = (nextFreeParticle + 1) % particles.Length;
                }

                particles[nextFreeParticle].resetParticle(particleType, position, scale, movement);

                // Moving the cursor past the slot just used lets the next search start at a slot
                // that is likely to be free.
                nextFreeParticle = (nextFreeParticle + 1) % particles.Length;
            } else {
                //If ther is no free particle, use next particle which is in use, place it somewhere else
                for (int i = 0; particles[(camera * (particles.Length / 4)) + nextFreeParticleSingleCamera[camera]].active && i < particles.Length / 4; i++) {
                    nextFreeParticleSingleCamera[camera] = (nextFreeParticleSingleCamera[camera] + 1) % (particles.Length / 4);
                }

                particles[(camera * (particles.Length / 4)) + nextFreeParticleSingleCamera[camera]].resetParticle(particleType, position, scale, movement);

                nextFreeParticleSingleCamera[camera] = (nextFreeParticleSingleCamera[camera] + 1) % (particles.Length / 4);
            }
        }

        /// <summary>
        /// Also rewinds every spawn cursor, so new particles fill the pool again from slot 0.
        /// </summary>
        public static void deactivateAllParticles() {
            for (int i = 0; i < particles.Length; i++) {
                particles[i].active = false;
            }

            nextFreeParticle = 0;
            for (int i = 0; i < nextFreeParticleSingleCamera.Length; i++) {
                nextFreeParticleSingleCamera[i] = 0;
            }
        }

        /// <summary>
        /// Only clears the active flag on matching particles and leaves the cursors where they are;
        /// the freed slots are found by the next scans.
        /// </summary>
        public static void deactivateAllParticles(int particleType) {
            for (int i = 0; i < particles.Length; i++) {
                if (particles[i].type == particleType) {
                    particles[i].active = false;
                }
            }
        }

        public static void pause() {
            paused = true;
        }

        public static void unpause() {
            paused = false;
        }

        public static void drawParticlesOnAllCameras() {
            drawOnAllCameras = true;
            deactivateAllParticles();
        }

        /// <summary>
        /// Clearing here stops particles spawned in the shared layout from being drawn by whichever
        /// camera happens to own their quarter.
        /// </summary>
        public static void drawParticlesOnSeparateCameras() {
            drawOnAllCameras = false;
            deactivateAllParticles();
        }
    }
}
