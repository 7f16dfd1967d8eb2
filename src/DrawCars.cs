#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace AvatarGrandPrix2 {
    /// <summary>
    /// Draws up to 8 cars, their 32 wheels and 8 steering wheels, each as one batched draw per
    /// viewport. Each piece is placed by per-copy matrices in the effects.
    /// </summary>
    public class DrawCars : DrawableGameComponent  {
        private static readonly Matrix[] wheelTranslationMatrices = new Matrix[] { Matrix.CreateTranslation( 0.069f,  0.051f,  0.13922586f),
                                                                                  Matrix.CreateTranslation(-0.069f,  0.051f,  0.13922586f),
                                                                                  Matrix.CreateTranslation( 0.0828f, 0.051f, -0.22877415f),
                                                                                  Matrix.CreateTranslation(-0.0828f, 0.051f, -0.22877415f) };

        private static readonly Matrix[] wheelTranslationBackwardsMatrices = new Matrix[] { Matrix.CreateTranslation(-0.069f,  -0.051f, -0.13922586f),
                                                                                            Matrix.CreateTranslation( 0.069f,  -0.051f, -0.13922586f),
                                                                                            Matrix.CreateTranslation(-0.0828f, -0.051f,  0.22877415f),
                                                                                            Matrix.CreateTranslation( 0.0828f, -0.051f,  0.22877415f) };

        private static readonly Matrix[] playerSelectCarPositions = new Matrix[] { Matrix.CreateTranslation(-1.59f,     -1.1f,  -3),
                                                                                   Matrix.CreateTranslation(-0.387f,    -2.05f, -3),
                                                                                   Matrix.CreateTranslation( 0.817f,    -1.1f,  -3),
                                                                                   Matrix.CreateTranslation( 2.02f,     -2.05f, -3) };

        private static readonly VertexDeclaration carVertexDeclaration = new VertexDeclaration(new VertexElement[] { new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                                                                                                                     new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                                                                                                                     new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                                                                                                                     new VertexElement(32, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1) });

        private static readonly VertexDeclaration steeringWheelVertexDeclaration = new VertexDeclaration(new VertexElement[] { new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                                                                                                                               new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                                                                                                                               new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0) });

        private static Game game;

        private static VertexBuffer carsVertexBuffer, wheelsVertexBuffer, steeringWheelsVertexBuffer;
        private static IndexBuffer carsIndexBuffer, wheelsIndexBuffer, steeringWheelsIndexBuffer;

        private static int singleCarVertices, singleWheelVertices, singleSteeringWheelVertices;
        private static int singleCarPrimitives, singleWheelPrimitives, singleSteeringWheelPrimitives;

        private static Effect carEffect, wheelEffect, steeringWheelEffect;

        private static Matrix playerSelectViewProjection;
        private static Matrix[] carScale = new Matrix[] { Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity };
        
        private static Texture2D carTexture;
        private static RenderTarget2D carTextureRenderTarget;

        private static Texture2D starsImages;

        private static bool setCarTextureImagesNextUpdate = false;

        private static Matrix[] cameraViewProjection = new Matrix[] { Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity};

        public static Texture2D CPUChipImage;

        /// <summary>
        /// Builds one vertex buffer and one index buffer per part, holding every copy. Each source
        /// model must be a single mesh part.
        /// </summary>
        public DrawCars(Game game)
            : base(game) {
            DrawCars.game = game;

            Model carModel = game.Content.Load<Model>("models\\car");
            Model wheelModel = game.Content.Load<Model>("models\\wheel");
            Model steeringWheelModel = game.Content.Load<Model>("models\\steeringwheel");

            Game1.loadProgress = 0.4605f;

            starsImages = game.Content.Load<Texture2D>("images\\stars");
            CPUChipImage = game.Content.Load<Texture2D>("images\\cpuchip");

            Game1.loadProgress = 0.4631f;

            Camera.setOrthographicProjectionMatrices(6);
            playerSelectViewProjection = Matrix.CreateLookAt(Vector3.Up / 2, Vector3.Forward, Vector3.Up) * Camera.getProjection(Camera.ProjectionMode.Orthographic, false);

            // Car vertex buffer
            singleCarVertices = carModel.Meshes[0].MeshParts[0].NumVertices;
            float[] carVertices = new float[singleCarVertices * 8];
            carModel.Meshes[0].MeshParts[0].VertexBuffer.GetData(carVertices);

            float[] newCarVertices = new float[singleCarVertices * 80];

            // Each car copy gets its own cell in a 4 x 2 grid of the 2048 x 2048 car texture: copy
            // i sits in column i % 4 and row i / 4, and each cell is a quarter of the texture in
            // each direction. This matches the 512-pixel cells drawn in
            // setCarTextureImagesFromUpdate.
            for (int i = 0; i < 8; i++) {
                float u = (i % 4) * (1.0f / 4.0f);
                float v = (i / 4) * (1.0f / 4.0f);

                int index = 0;

                for (int j = 0; j < singleCarVertices * 10; j++) {
                    if (j % 10 < 8) {
                        // Source vertices are 8 floats (position, normal, UV) and output vertices
                        // are 10 floats. Floats 6 and 7 are the UV, shifted into this copy's cell.
                        // For example, copy 5 adds u = 0.25 and v = 0.25.
                        newCarVertices[i * singleCarVertices * 10 + j] = carVertices[index] + ((j % 10 == 6) ? u : 0) + ((j % 10 == 7) ? v : 0);
                        ++index;
                    } else if (j % 10 == 8) {
                        // The second texture coordinate carries the copy index. The half offset
                        // keeps the value away from integer boundaries. carEffect reads per-car
                        // matrices by this index, so copy i is drawn with Parameters[i] and
                        // Parameters[i + 8].
                        newCarVertices[i * singleCarVertices * 10 + j] = i + 0.5f;
                    } else {
                        newCarVertices[i * singleCarVertices * 10 + j] = 0;
                    }
                }
            }

            // 8 copies of 10 floats each, which is the 40-byte stride of carVertexDeclaration
            // (texcoord 1 starts at byte 32).
            carsVertexBuffer = new VertexBuffer(game.GraphicsDevice, carVertexDeclaration, singleCarVertices * 8, BufferUsage.WriteOnly);
            carsVertexBuffer.SetData<float>(newCarVertices);

            singleCarPrimitives = carModel.Meshes[0].MeshParts[0].PrimitiveCount;
            short[] carIndices = new short[singleCarPrimitives * 3];
            carModel.Meshes[0].MeshParts[0].IndexBuffer.GetData(carIndices);

            short[] carsIndicesToSet = new short[singleCarPrimitives * 24];

            for (int i = 0; i < 8; i++) {
                for (int j = 0; j < singleCarPrimitives * 3; j++) {
                    // Each copy's indices are shifted past the earlier copies' vertices. Indices
                    // are 16-bit, so the total vertex count across all copies must stay below
                    // 65536. The short cast keeps the bit pattern for values above 32767.
                    carsIndicesToSet[i * singleCarPrimitives * 3 + j] = (short)(carIndices[j] + (singleCarVertices * i));
                }
            }

            carsIndexBuffer = new IndexBuffer(game.GraphicsDevice, IndexElementSize.SixteenBits, singleCarPrimitives * 24, BufferUsage.WriteOnly);
            carsIndexBuffer.SetData<short>(carsIndicesToSet);

            Game1.loadProgress = 0.4678f;

            carEffect = game.Content.Load<Effect>("effects\\cars");  
            carTexture = game.Content.Load<Texture2D>("models\\cartexture");
 
            Game1.loadProgress = 0.496f;

            // With DiscardContents, the target's old contents cannot be relied on, so every
            // rebuild draws the whole atlas again, starting from the base texture.
            carTextureRenderTarget = new RenderTarget2D(game.GraphicsDevice, 2048, 2048, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);

            Game1.loadProgress = 0.4965f;

            // Wheel vertex buffer
            singleWheelVertices = wheelModel.Meshes[0].MeshParts[0].NumVertices;
            float[] wheelVertices = new float[singleWheelVertices * 8];
            wheelModel.Meshes[0].MeshParts[0].VertexBuffer.GetData(wheelVertices);

            float[] newWheelVertices = new float[singleWheelVertices * 320];

            // 32 copies, one per wheel for up to 8 cars with 4 wheels each. Copy i is driven by
            // wheelEffect.Parameters[i], which is filled as (car * 4) + wheel in Draw. The wheel
            // UVs are not offset because all wheels share one texture.
            for (int i = 0; i < 32; i++) {
                int index = 0;

                for (int j = 0; j < singleWheelVertices * 10; j++) {
                    if(j % 10 < 8) {
                        newWheelVertices[i * singleWheelVertices * 10 + j] = wheelVertices[index];
                        ++index;
                    } else if(j % 10 == 8) {
                        newWheelVertices[i * singleWheelVertices * 10 + j] = i + 0.5f;
                    } else {
                        newWheelVertices[i * singleWheelVertices * 10 + j] = 0;
                    }
                }
            }

            wheelsVertexBuffer = new VertexBuffer(game.GraphicsDevice, carVertexDeclaration, singleWheelVertices * 32, BufferUsage.WriteOnly);
            wheelsVertexBuffer.SetData<float>(newWheelVertices);

            singleWheelPrimitives = wheelModel.Meshes[0].MeshParts[0].PrimitiveCount;
            short[] wheelIndices = new short[singleWheelPrimitives * 3];
            wheelModel.Meshes[0].MeshParts[0].IndexBuffer.GetData(wheelIndices);

            short[] wheelsIndicesToSet = new short[singleWheelPrimitives * 96];

            for (int i = 0; i < 32; i++) {
                for (int j = 0; j < singleWheelPrimitives * 3; j++) {
                    wheelsIndicesToSet[i * singleWheelPrimitives * 3 + j] = (short)(wheelIndices[j] + (singleWheelVertices * i));
                }
            }

            wheelsIndexBuffer = new IndexBuffer(game.GraphicsDevice, IndexElementSize.SixteenBits, singleWheelPrimitives * 96, BufferUsage.WriteOnly);
            wheelsIndexBuffer.SetData<short>(wheelsIndicesToSet);
            
            wheelEffect = game.Content.Load<Effect>("effects\\wheels");
            wheelEffect.Parameters["wheelTexture"].SetValue(game.Content.Load<Texture2D>("models\\wheeltexture"));
       
            // Steering wheel vertex buffer
            singleSteeringWheelVertices = steeringWheelModel.Meshes[0].MeshParts[0].NumVertices;
            float[] steeringWheelVertices = new float[singleSteeringWheelVertices * 8];
            steeringWheelModel.Meshes[0].MeshParts[0].VertexBuffer.GetData(steeringWheelVertices);
            float[] steeringWheelVerticesToSet = new float[singleSteeringWheelVertices * 64];

            for (int i = 0; i < 8; i++) {
                int index = 0;

                // Steering wheel vertices keep their 8-float size. Position and normal are copied,
                // and the source UV is overwritten: float 6 becomes the copy index and float 7
                // becomes zero. That is why index advances on every float, including the ones that
                // are replaced.
                for (int j = 0; j < singleSteeringWheelVertices * 8; j++) {
                    if (j % 8 < 6) {
                        steeringWheelVerticesToSet[i * singleSteeringWheelVertices * 8 + j] = steeringWheelVertices[index];
                    } else if (j % 8 == 6) {
                        steeringWheelVerticesToSet[i * singleSteeringWheelVertices * 8 + j] = i + 0.5f;
                    } else {
                        steeringWheelVerticesToSet[i * singleSteeringWheelVertices * 8 + j] = 0;
                    }

                    ++index;
                }
            }

            steeringWheelsVertexBuffer = new VertexBuffer(game.GraphicsDevice, steeringWheelVertexDeclaration, singleSteeringWheelVertices * 32, BufferUsage.WriteOnly);
            steeringWheelsVertexBuffer.SetData<float>(steeringWheelVerticesToSet);

            singleSteeringWheelPrimitives = steeringWheelModel.Meshes[0].MeshParts[0].PrimitiveCount;
            short[] steeringWheelIndices = new short[singleSteeringWheelPrimitives * 3];
            steeringWheelModel.Meshes[0].MeshParts[0].IndexBuffer.GetData(steeringWheelIndices);

            short[] steeringWheelsIndicesToSet = new short[singleSteeringWheelPrimitives * 24];

            for (int i = 0; i < 8; i++) {
                for (int j = 0; j < singleSteeringWheelPrimitives * 3; j++) {
                    steeringWheelsIndicesToSet[i * singleSteeringWheelPrimitives * 3 + j] = (short)(steeringWheelIndices[j] + (singleSteeringWheelVertices * i));
                }
            }

            steeringWheelsIndexBuffer = new IndexBuffer(game.GraphicsDevice, IndexElementSize.SixteenBits, singleSteeringWheelPrimitives * 24, BufferUsage.WriteOnly);
            steeringWheelsIndexBuffer.SetData<short>(steeringWheelsIndicesToSet);

            steeringWheelEffect = game.Content.Load<Effect>("effects\\steeringwheels");

            Game1.loadProgress = 0.5044f;
        }

        /// <summary>
        /// Runs the pending atlas rebuild before the base update.
        /// </summary>
        public override void Update(GameTime gameTime) {
            // The car atlas is drawn from Update, which keeps the render-target switch out of the
            // middle of a frame's draw passes.
            if (setCarTextureImagesNextUpdate) {
                setCarTextureImagesFromUpdate();
                setCarTextureImagesNextUpdate = false;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime) {
            if ((Game1.gameState == Game1.GameState.InGame && Race.carsInThisRace > 0 && Race.allHumanCarsFinishedCounter != -1)
                    || Intro.playingIntro || (Game1.gameState == Game1.GameState.TitleScreen && TitleScreen.playerSelection > 0)) {
                if (Game1.drawPass == Game1.DrawPasses._3DPass) {
                    bool playerSelect = (Game1.gameState == Game1.GameState.TitleScreen) && !(Intro.playingIntro);
                    // In player select, the whole car turns about its vertical axis by one degree
                    // per animation step, wrapping every 360 steps. In a race this matrix is the
                    // identity.
                    Matrix wheelSpinMatrix = (playerSelect) ? Matrix.CreateRotationY((Game1.globalAnimationLoopCounter % 360) * (float)(Math.PI / 180)) : Matrix.Identity;

                    if (playerSelect) {
                        for (int i = 0; i < 4; i++) {
                            float zoomScale;

                            // A slot is shrunk to nothing during the first half of its zoom (30 of
                            // 60 steps) if it had no controller before the change. It is also
                            // shrunk during the second half if it has no controller now. This
                            // hides a car for whichever half of the zoom the slot was empty.
                            if ((TitleScreen.playerChangeZoom[i] <= 30 && TitleScreen.playerChangePrevious[i] == -1)
                                    || (TitleScreen.playerChangeZoom[i] > 30 && Input.playerControllers[i] == -1)) {
                                zoomScale = 0;
                            } else {
                                zoomScale = 1 - UsefulStuff.doubleTransition(0, 60, TitleScreen.playerChangeZoom[i], true, 1);
                            }

                            // The smaller of the slot zoom and the title-screen fade-in is used,
                            // so no car appears larger than the player-select screen has grown.
                            carScale[i] = Matrix.CreateScale(Math.Min(zoomScale, UsefulStuff.doubleTransition(0, 60, TitleScreen.playerSelection, true, 1)));
                        }

                        // In mirror mode, culling is flipped for the player-select cars, whose
                        // projection is built with mirroring off. This state is restored once all
                        // three parts have been drawn.
                        if (GameModelManager.mirrorMode) {
                            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                        }
                    } else {
                        // carScale is only recomputed during the first 40 and last 40 steps of the
                        // invisibility effect, which are the only ranges that read it. Outside
                        // those ranges it keeps its last value.
                        for (int i = 0; i < Race.carsInThisRace; i++) {
                            if (Race.cars[i].invisibilityEffect < 40) {
                                carScale[i] = Matrix.CreateScale(1.25f - Math.Abs(UsefulStuff.transition(0, 40, Race.cars[i].invisibilityEffect, true, true, 1.5f) - 0.25f));
                            } else if (Race.cars[i].invisibilityEffect > 320) {
                                carScale[i] = Matrix.CreateScale(1.25f - Math.Abs(UsefulStuff.transition(320, 360, Race.cars[i].invisibilityEffect, true, true, 1.5f) - 1.25f));
                            }
                        }
                    }

                    for (int i = 0; i < Camera.activeCameras; i++) {
                        cameraViewProjection[i] = (playerSelect) ? playerSelectViewProjection : ((Game1.cameras[i].view * Camera.getProjection(Camera.ProjectionMode.Normal, Race.mirrorMode)));
                    }

                    // Draw cars
                    game.GraphicsDevice.SetVertexBuffer(carsVertexBuffer);
                    game.GraphicsDevice.Indices = carsIndexBuffer;

                    for (int i = 0; i < Camera.activeCameras; i++) {
                        game.GraphicsDevice.Viewport = Camera.getViewport(i);

                        for (int j = 0; j < ((playerSelect) ? 4 : Race.carsInThisRace); j++) {
                            if (playerSelect) {
                                // Parameters are looked up by position, not by name. In the
                                // effect, slots 0 to 7 must be the per-car world-view-projection
                                // matrices and slots 8 to 15 the world matrices.
                                carEffect.Parameters[j].SetValue(carScale[j] * wheelSpinMatrix * playerSelectCarPositions[j] * cameraViewProjection[i]);
                                carEffect.Parameters[j + 8].SetValue(wheelSpinMatrix * playerSelectCarPositions[j]);
                            } else {
                                if (Race.cars[j].invisibilityEffect == 0) {
                                    carEffect.Parameters[j].SetValue(Race.cars[j].world * cameraViewProjection[i]);
                                    carEffect.Parameters[j + 8].SetValue(Race.cars[j].world);
                                } else if (Race.cars[j].invisibilityEffect < 40 || Race.cars[j].invisibilityEffect > 320) {
                                    carEffect.Parameters[j].SetValue(carScale[j] * Race.cars[j].world * cameraViewProjection[i]);
                                    carEffect.Parameters[j + 8].SetValue(Race.cars[j].world);
                                } else {
                                    // While the invisibility effect is between 40 and 320, the car
                                    // is moved off screen rather than left out of the draw. The
                                    // shared index buffer still draws every copy up to
                                    // carsInThisRace.
                                    carEffect.Parameters[j].SetValue(Car.offScreenMatrix);
                                }
                            }

                            
                        }

                        carEffect.Techniques[0].Passes[0].Apply();

                        if (playerSelect) {
                            // Player select always draws the first 4 copies.
                            game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, singleCarVertices * 4, 0, singleCarPrimitives * 4);
                        } else {
                            if (Race.qualifyingLap) {
                                // In a qualifying lap, camera i draws only copy i. The start index
                                // is i * primitives * 3 because each triangle uses 3 indices, and
                                // the vertex range covers only that copy.
                                game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, i * singleCarVertices, singleCarVertices, i * singleCarPrimitives * 3, singleCarPrimitives);
                            } else {
                                game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, singleCarVertices * Race.carsInThisRace, 0, singleCarPrimitives * Race.carsInThisRace);
                            }
                        }
                    }

                    // Draw wheels
                    game.GraphicsDevice.SetVertexBuffer(wheelsVertexBuffer);
                    game.GraphicsDevice.Indices = wheelsIndexBuffer;

                    for (int i = 0; i < Camera.activeCameras; i++) {
                        game.GraphicsDevice.Viewport = Camera.getViewport(i);

                        for (int j = 0; j < ((playerSelect) ? 4 : Race.carsInThisRace); j++) {
                            for (int k = 0; k < 4; k++) {
                                if (playerSelect) {
                                    wheelEffect.Parameters[(j * 4) + k].SetValue(wheelTranslationMatrices[k] * carScale[j] * wheelSpinMatrix * playerSelectCarPositions[j] * cameraViewProjection[i]);
                                } else {
                                    if (Race.cars[j].invisibilityEffect == 0) {
                                        wheelEffect.Parameters[(j * 4) + k].SetValue(Race.cars[j].wheelWorlds[k] * cameraViewProjection[i]);
                                    } else if (Race.cars[j].invisibilityEffect < 40 || Race.cars[j].invisibilityEffect > 320) {
                                        // Translating by the wheel's mounting offset, scaling,
                                        // then translating back moves each wheel by (scale - 1)
                                        // times its offset. The wheel therefore stays attached to
                                        // a body that is scaled about the car origin. Each
                                        // backwards matrix is the inverse of the forward matrix at
                                        // the same index.
                                        wheelEffect.Parameters[(j * 4) + k].SetValue(wheelTranslationMatrices[k] * carScale[j] * wheelTranslationBackwardsMatrices[k] * Race.cars[j].wheelWorldsWithoutRotation[k] * cameraViewProjection[i]);
                                    } else {
                                        wheelEffect.Parameters[(j * 4) + k].SetValue(Car.offScreenMatrix);
                                    }
                                }

                            }

                            if (playerSelect) {
                                // Slots 32 and up hold one matrix per car, taken from the third
                                // wheel. No value is set while the car is hidden.
                                wheelEffect.Parameters[j + 32].SetValue(wheelSpinMatrix * playerSelectCarPositions[j]);
                            } else {
                                if (Race.cars[j].invisibilityEffect == 0) {
                                    wheelEffect.Parameters[j + 32].SetValue(Race.cars[j].wheelWorlds[2]);
                                } else if (Race.cars[j].invisibilityEffect < 40 || Race.cars[j].invisibilityEffect > 320) {
                                    wheelEffect.Parameters[j + 32].SetValue(Race.cars[j].wheelWorldsWithoutRotation[2]);
                                }
                            }
                        }

                        wheelEffect.Techniques[0].Passes[0].Apply();
                        
                        if (playerSelect) {
                            game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, singleWheelVertices * 16, 0, singleWheelPrimitives * 16);
                        } else {
                            if (Race.qualifyingLap) {
                                // Wheels come in groups of 4 per car, so car i's wheels start at
                                // copy i * 4.
                                game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, i * singleWheelVertices * 4, singleWheelVertices * 4, i * singleWheelPrimitives * 4 * 3, singleWheelPrimitives * 4);
                            } else {
                                game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, singleWheelVertices * Race.carsInThisRace * 4, 0, singleWheelPrimitives * Race.carsInThisRace * 4);
                            }
                        }
                    }

                    // Draw steering wheels
                    game.GraphicsDevice.SetVertexBuffer(steeringWheelsVertexBuffer);
                    game.GraphicsDevice.Indices = steeringWheelsIndexBuffer;

                    for (int i = 0; i < Camera.activeCameras; i++) {
                        game.GraphicsDevice.Viewport = Camera.getViewport(i);

                        for (int j = 0; j < ((playerSelect) ? 4 : Race.carsInThisRace); j++) {
                            if (playerSelect) {
                                steeringWheelEffect.Parameters[j].SetValue(carScale[j] * Car.steeringWheelOffset * wheelSpinMatrix * playerSelectCarPositions[j] * cameraViewProjection[i]);
                                steeringWheelEffect.Parameters[j + 8].SetValue(wheelSpinMatrix * playerSelectCarPositions[j]);
                            } else {
                                if (Race.cars[j].invisibilityEffect == 0) {
                                    steeringWheelEffect.Parameters[j].SetValue(Race.cars[j].steeringWheelWorldMatrix * cameraViewProjection[i]);
                                    steeringWheelEffect.Parameters[j + 8].SetValue(Race.cars[j].steeringWheelWorldMatrix);
                                } else if (Race.cars[j].invisibilityEffect < 40 || Race.cars[j].invisibilityEffect > 320) {
                                    steeringWheelEffect.Parameters[j].SetValue(Car.steeringWheelOffset * carScale[j] * Race.cars[j].world * cameraViewProjection[i]);
                                    steeringWheelEffect.Parameters[j + 8].SetValue(Race.cars[j].world);
                                } else {
                                    steeringWheelEffect.Parameters[j].SetValue(Car.offScreenMatrix);
                                }
                            }       
                        }

                        steeringWheelEffect.Techniques[0].Passes[0].Apply();
                        
                        if (playerSelect) {
                            game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, singleSteeringWheelVertices * 4, 0, singleSteeringWheelPrimitives * 4);
                        } else {
                            if (Race.qualifyingLap) {
                                game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, i * singleSteeringWheelVertices, singleSteeringWheelVertices, i * singleSteeringWheelPrimitives * 3, singleSteeringWheelPrimitives);
                            } else {
                                game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, singleSteeringWheelVertices * Race.carsInThisRace, 0, singleSteeringWheelPrimitives * Race.carsInThisRace);
                            }
                        }
                    }

                    // Restores the cull mode that was changed before the car, wheel and steering
                    // wheel draws.
                    if (playerSelect && GameModelManager.mirrorMode) {
                        GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
                    }
                }
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// This only sets a flag. The atlas is rebuilt on the next Update, so several calls within
        /// one frame cause a single redraw.
        /// </summary>
        public static void setCarTextureImages() {
            setCarTextureImagesNextUpdate = true;
        }

        private void setCarTextureImagesFromUpdate() {
            game.GraphicsDevice.SetRenderTarget(carTextureRenderTarget);

            Game1.spriteBatch.Begin();
            // The base texture's top 2048 x 1024 area fills both rows of cells before the per-car
            // details are drawn over it.
            Game1.spriteBatch.Draw(carTexture, Vector2.Zero, new Rectangle(0, 0, 2048, 1024), Color.White);

            for (int i = 0; i < 8; i++) {
                int xOffset = (i % 4) * 512;
                int yOffset = (i / 4) * 512;

                // Slots 4 to 7 are always CPU cars. Slots 0 to 3 are CPU cars when no controller
                // is assigned to them.
                bool selectCPU = i >= 4 || Input.playerControllers[i] == -1;

                int gamerScore;

                if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive) {
                    gamerScore = Network.getGamerscore(i, false);
                } else {
                    gamerScore = (i >= 4 || selectCPU) ? -1 : Input.getGamerScorePlayerIndex(i);
                }

                if (gamerScore != -1) {
                    // Scores of one million or more have 7 digits and use a smaller scale so they
                    // fit the same space.
                    Text.drawText(gamerScore.ToString(), 0, xOffset - 1000214, yOffset - 999858, Color.White, Color.Transparent, (gamerScore >= 1000000) ? 0.45f : 0.55f, 1, SpriteEffects.FlipVertically);
                }

                string gamerTag;

                if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive) {
                    gamerTag = Network.getGamerTag(i, false);
                } else {
                    gamerTag = (selectCPU) ? TitleScreen.storageStructure.CPUCarNames[i] : Input.getGamerTagPlayerIndex(i);
                }

                // Name fitting uses, in order: font 1 at full size, then font 0, then one word
                // squeezed to 146 pixels, then two lines.
                if (Text.fonts[1].MeasureString(gamerTag).X < 147) {
                    Text.drawText(gamerTag, 1, xOffset - 1000469, yOffset - 1000161, Color.White, Color.Black, 1, 1, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically);
                } else if (Text.fonts[0].MeasureString(gamerTag).X < 147) {
                    Text.drawText(gamerTag, 0, xOffset - 1000469, yOffset - 1000161, Color.White, Color.Black, 1, 1, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically);
                } else if (gamerTag.IndexOf(' ') == -1) {
                    Text.drawText(gamerTag, 0, xOffset - 1000469, yOffset - 1000161, Color.White, Color.Black, 146.0f / Text.fonts[0].MeasureString(gamerTag).X, 1, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically);
                } else {
                    float scale = 1;

                    string[] splitText;

                    // The split scale shrinks by 10% on each pass until the name breaks into at
                    // most two lines.
                    do {
                        splitText = Text.splitText(gamerTag, 0, 146, scale);
                        scale *= 0.9f;
                    } while (splitText.Length > 2);

                    // Each of the two lines is narrowed further if it is still wider than 146
                    // pixels at the chosen scale.
                    for (int j = 0; j < 2; j++) {
                        float scale2 = 146 / Text.fonts[0].MeasureString(splitText[j]).X;
                        
                        if (scale2 < scale) {
                            scale = scale2;
                        }
                    }

                    // The two lines are placed 17 pixels apart: the first at +9 and the second at
                    // -8.
                    int yAdjust = 9;

                    for (int j = 0; j < 2; j++) {
                        Text.drawText(splitText[j], 0, xOffset - 1000469, yOffset + yAdjust - 1000161, Color.White, Color.Black, scale, 1, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically);
                        yAdjust -= 17;
                    }
                }

                Texture2D gamerPic;

                if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive) {
                    gamerPic = Network.getGamerPicture(i, false);
                } else {
                    gamerPic = (selectCPU) ? CPUChipImage : Input.getGamerPicturePlayerIndex(i);
                }

                Game1.spriteBatch.Draw(gamerPic, new Vector2(xOffset + 66, 246 + yOffset), null, Color.White, (float)Math.PI, new Vector2(32, 32), 0.5f, SpriteEffects.None, 0);
                Game1.spriteBatch.Draw(gamerPic, new Vector2(xOffset + 64, 382 + yOffset), null, Color.White, 0, new Vector2(32, 32), 0.5f, SpriteEffects.None, 0);
                Game1.spriteBatch.Draw(gamerPic, new Vector2(xOffset + 249, 355 + yOffset), null, Color.White, (float)Math.PI, new Vector2(32, 32), 0.5f, SpriteEffects.None, 0);

                // Frame 0 is used for network and CPU cars. A local controller n uses frame n + 1,
                // for example controller 2 uses the 80-pixel frame starting at x = 240.
                int spriteFrame = (Tournament.tournamentType == Tournament.TournamentType.XBoxLive || selectCPU) ? 0 : (Input.playerControllers[i] + 1);

                Game1.spriteBatch.Draw(Input.buttonGuideImage, new Vector2(xOffset + 158, 27 + yOffset), new Rectangle(spriteFrame * 80, 0, 80, 80), Color.White, (float)Math.PI / 2, new Vector2(40, 40), 0.25f, SpriteEffects.None, 0);
                Game1.spriteBatch.Draw(Input.buttonGuideImage, new Vector2(xOffset + 198, 27 + yOffset), new Rectangle(spriteFrame * 80, 0, 80, 80), Color.White, -(float)Math.PI / 2, new Vector2(40, 40), 0.25f, SpriteEffects.None, 0);

                if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive) {
                    Game1.spriteBatch.Draw(starsImages, new Vector2(xOffset + 409, 387 + yOffset), getNetworkStarRectangle(i), Color.White);
                } else {
                    Game1.spriteBatch.Draw(starsImages, new Vector2(xOffset + 409, 387 + yOffset), getStarRectangle(i), Color.White);
                }               
            }

            Game1.spriteBatch.End();
            game.GraphicsDevice.SetRenderTarget(null);

            carEffect.Parameters["carTexture"].SetValue(carTextureRenderTarget);
        }

        private static Rectangle getStarRectangle(int carIndex) {
            if (carIndex < 4 && Input.playerControllers[carIndex] != -1 && Input.playerSignedIn(carIndex)) {
                for (int i = 0; i < TitleScreen.storageStructure.gamerTags.Count; i++) {
                    if (TitleScreen.storageStructure.gamerTags[i] == Input.getGamerTagPlayerIndex(carIndex)) {
                        // Star images are 34-pixel cells, three per row. For example, a stars
                        // value of 4 gives column 1, row 1, which is (34, 34).
                        return new Rectangle((TitleScreen.storageStructure.stars[i] % 3) * 34, (TitleScreen.storageStructure.stars[i] / 3) * 34, 34, 34);
                    }
                }
            }

            // The first star cell is used for CPU slots, slots with no controller or no signed-in
            // player, and gamer tags not found in storage.
            return new Rectangle(0, 0, 34, 34);
        }

        private static Rectangle getNetworkStarRectangle(int carIndex) {
            // Network star values use the same 3-per-row layout of 34-pixel cells.
            return new Rectangle((Race.networkCarStars[carIndex] % 3) * 34, (Race.networkCarStars[carIndex] / 3) * 34, 34, 34);
        }
    }
}
