/*
 * Runs the race powerups: the track item boxes cars drive through, the ten powerup kinds handed
 * out from them, and all of their drawing. Each box and each powerup slot owns a fixed range of
 * vertices in one of two CPU arrays built once in the constructor. Update moves, scales and fades
 * objects by rewriting per-vertex centre, rotation/scale and attribute fields, and Draw uploads
 * those arrays to alternating dynamic buffers and draws them once per camera with a custom effect.
 * Integer state counters drive the life of every box and slot. A box sets a car's powerup field to
 * 1, assignPowerup turns that into type + 100 and parks a model above the car, and deployPowerup
 * fires, drops or applies it. In network play the same steps are replayed from
 * CarPowerupChangeState packets so every machine hands out the same type.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarGrandPrix2
{
    /// <summary>
    /// Every field is static, so this component instance only supplies the Update and Draw hooks;
    /// everything else is reached through the static methods.
    /// </summary>
    public class Powerups : DrawableGameComponent
    {
        /// <summary>
        /// Each slot's state counts from 1 to powerupLifeFrames while the item is live, then from
        /// powerupLifeFrames + 1 to powerupLifeFrames + 30 while it fades, after which Update
        /// returns it to -1 (free). maxPowerupsOfOneType sizes every per-slot array and the
        /// control-car and bomb-sound arrays.
        /// </summary>
        public const int powerupTypes = 10, maxPowerupsOfOneType = 3, powerupLifeFrames = 900;
        /// <summary>
        /// Box slots are 0 to 17; addPowerupBox places a box by slot index and the box vertex
        /// arrays hold exactly this many copies.
        /// </summary>
        const int maxPowerupBoxes = 18;
        /// <summary>
        /// Serves as the box pickup distance, the hit distance between cars and items and between
        /// rockets or bombs and items, and the height a held item floats above its car.
        /// </summary>
        public const float collisionRadius = 0.35f;
        /// <summary>
        /// Update calls loseShield when a deployed shield's state reaches this count. The count is
        /// below powerupLifeFrames, so a shield ends before the normal fade point.
        /// </summary>
        const int shieldLife = 600;

        /// <summary>
        /// The numeric order is the index into every per-type table below, into the
        /// "models\\powerup" + index asset names and into the type byte sent over the network, so
        /// reordering the members changes all of them at once.
        /// </summary>
        public enum PowerupType
        {
            SpeedBoost,
            Mine,
            QuestionMark,
            Rocket,
            Lightning,
            Magnet,
            Bomb,
            Invisibility,
            Forcefield,
            Shield,
        }

        /// <summary>
        /// Used to bypass the model class for faster drawing.
        /// </summary>
        struct PowerupsVertexDeclaration
        {
            /// <summary>
            /// Fifteen floats per vertex, in the same order and offsets (0, 3, 5, 8, 11, 13) as
            /// powerupsVertexDecalaration; changing the field order or sizes needs the same change
            /// there.
            /// </summary>
            public Vector3 position;
            public Vector2 textureCoordinates;
            /// <summary>
            /// The world position of the whole box or item. Every vertex of one object carries the
            /// same value, so moving an object means rewriting it across that object's whole vertex
            /// range.
            /// </summary>
            public Vector3 centrePosition;
            /// <summary>
            /// Set once in the constructor, one normalized direction per triangle, shared by that
            /// triangle's three vertices.
            /// </summary>
            public Vector3 explosionDirection;
            public Vector2 attributes;//x: UV scroll and rotation flags, y: alpha
            /// <summary>
            /// Update writes a rotation angle into X and a scale into Y for some types;
            /// noRotationOrScale is written when vertices are built, on reset and when a bomb is
            /// assigned.
            /// </summary>
            public Vector2 rotationAndScale;
        }

        /// <summary>
        /// Per-type flags indexed by PowerupType. Types with no model (SpeedBoost, Lightning,
        /// Invisibility, Forcefield) get no vertices and need no slot. scrollingUV, rotateY and
        /// rotateAll become bits 1, 2 and 4 of each vertex's attributes.X in
        /// convertModelToFloatData.
        /// </summary>
        readonly static bool[] powerupHasModel = new bool[] {false, true, true, true, false, true, true, false, false, true},
            scrollingUV = new bool[] {false, false, true, false, false, false, false, false, false, true},
            rotateY = new bool[powerupTypes] { false, false, true, false, false, false, false, false, false, false },
            rotateAll = new bool[powerupTypes] { false, false, false, false, false, false, false, false, false, true };

        /// <summary>
        /// Offsets are in floats: position at 0, UV at 3, centre at 5, explosion direction at 8,
        /// attributes at 11 and rotation/scale at 13, giving the 15-float stride of the struct. The
        /// extra vectors reach the shader as POSITION1, POSITION2, TEXCOORD1 and TEXCOORD2.
        /// </summary>
        readonly static VertexDeclaration powerupsVertexDecalaration = new VertexDeclaration(
            new VertexElement(sizeof(float) * 0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(sizeof(float) * 5, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(sizeof(float) * 8, VertexElementFormat.Vector3, VertexElementUsage.Position, 2),
            new VertexElement(sizeof(float) * 11, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(sizeof(float) * 13, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 2)
        );
        /// <summary>
        /// Centre given to every unused box and slot. The draw call always covers every vertex, so
        /// hiding an object means moving it here rather than leaving it out of the buffer.
        /// </summary>
        readonly static Vector3 offScreen = new Vector3(9999);
        public readonly static Vector3 hoveringPowerupYOffset = new Vector3(0, collisionRadius, 0);
        /// <summary>
        /// Resting height above the ground per type; deployPowerup uses it as the end point of the
        /// drop or launch height easing.
        /// </summary>
        readonly static float[] powerupHeightOffGround = new float[] { 0, 0.1f, 0.1f, 0.1f, 0, 0, 0.1f, 0, 0, 0 };
        /// <summary>
        /// Only Mine, QuestionMark, Rocket and Bomb slots are tested against cars.
        /// rotatesWithCarwhenHovering makes a held item's rotation follow its car's yaw.
        /// </summary>
        readonly static bool[] canCollideWithPowerup = new bool[] { false, true, true, true, false, false, true, false, false, false },
            rotatesWithCarwhenHovering = new bool[] { false, false, false, true, false, true, false, false, false, false };
        /// <summary>
        /// Value written into rotationAndScale whenever no explicit rotation or scale is set.
        /// </summary>
        readonly static Vector2 noRotationOrScale = new Vector2(9999);

        /// <summary>
        /// Display names split into two parts per type; the second part is empty for one-word
        /// names.
        /// </summary>
        public readonly static string[] powerupNames = new string[] { "Speed", "Mine", "Question", "Rocket", "Lightning", "Magnet", "Bomb", "Invisibility", "Forcefield", "Shield" },
            powerupNames2 = new string[] { "Boost", "", "Mark", "", "", "", "", "", "", "" };
        /// <summary>
        /// Only Shield is false, so its vertices live in powerupVerticesNoZBuffer and are drawn in
        /// the second pass with technique 1.
        /// </summary>
        readonly static bool[] ZBufferArray = new bool[] { true, true, true, true, true, true, true, true, true, false };

        static Game game;
        static Effect powerupsEffect;
        /// <summary>
        /// One entry more than the number of boxes so that powerupBoxVertexOffset[i + 1] is always
        /// the end of box i's range, including for the last box.
        /// </summary>
        static int[] powerupBoxVertexOffset = new int[19];
        /// <summary>
        /// The same layout per type: entries 0 to 2 are slot starts and entry 3 is the end of slot
        /// 2, so [type, slot + 1] always closes a slot's range. The offsets index whichever of the
        /// two vertex arrays ZBufferArray picks for the type.
        /// </summary>
        static int[,] powerupVertexOffsets = new int[powerupTypes, 4];
        /// <summary>
        /// Box states: -1 hidden (after reset), 0 available, 1 to 179 taken and counting up, back
        /// to 0 when the count reaches 180.
        /// </summary>
        static int[] powerupBoxesState = new int[maxPowerupBoxes];
        /// <summary>
        /// Slot states: -1 free, 0 held above the parent car, 1 to powerupLifeFrames deployed, then
        /// fading until powerupLifeFrames + 30.
        /// </summary>
        public static int[,] powerupsState = new int[powerupTypes, maxPowerupsOfOneType];
        /// <summary>
        /// Start and end heights for the drop or launch easing. Rocket and bomb values are offsets
        /// added to the track height; Mine, QuestionMark and Shield store absolute Y.
        /// </summary>
        static float[,] powerupInitialHeight = new float[powerupTypes, maxPowerupsOfOneType], powerupTargetHeight = new float[powerupTypes, maxPowerupsOfOneType];
        /// <summary>
        /// Index into Race.cars of the car that holds or deployed each slot; -1 while the slot is
        /// free.
        /// </summary>
        static int[,] powerupsParentCars = new int[powerupTypes, maxPowerupsOfOneType];

        /// <summary>
        /// Stores vertex information for the powerups.  Powerup boxes first, then the powerups drawn with a z-buffer;
        /// the powerups drawn without a z-buffer are stored separately.
        /// </summary>
        static PowerupsVertexDeclaration[] powerupVerticesZBuffer, powerupVerticesNoZBuffer;
        /// <summary>
        /// Triangle counts for the two draw calls, one third of each array's vertex count.
        /// </summary>
        static int totalPrimitivesZBuffer, totalPrimitivesNoZBuffer;
        /// <summary>
        /// Grows by 0.01 per update and wraps back below 1, so the UV scroll repeats every 100
        /// updates.
        /// </summary>
        static float UVScrollAmount = 0;
        static SoundEffect powerupSound, powerupAssignedSound;
        static Vector3[] powerupBoxPositions = new Vector3[maxPowerupBoxes];
        public static Vector3[,] powerupPositions = new Vector3[powerupTypes, maxPowerupsOfOneType];
        /// <summary>
        /// Only Y is used: a small bob shared by all held items, passed to the effect as
        /// hoverHeight. deployPowerup also adds its current value to launch heights so a launched
        /// item starts where it was drawn.
        /// </summary>
        static Vector3 hoverHeight = Vector3.Zero;
        public static SoundEffect explosionSound;
        public static SoundEffect questionMarkSound;
        /// <summary>
        /// Particle type handles returned by Particle3D.addParticleType in the constructor.
        /// </summary>
        static int explosionParticle, blueSparkParticle;
        static SoundEffect magnetSound, magnetExplodeSound;
        /// <summary>
        /// Car objects created with index -1 and used only to steer a launched rocket or bomb along
        /// the track; entry i belongs to slot i of that type.
        /// </summary>
        static Car[] rocketControlCars = new Car[maxPowerupsOfOneType], bombControlCars = new Car[maxPowerupsOfOneType];
        static SoundEffect fireRocketSound;
        public static SoundEffect thunderSound;
        static SoundEffect shieldOnSound, shieldOffSound, dropItemSound, rollingBombSound;
        /// <summary>
        /// One looping sound per bomb slot. reset starts each at volume 0, and after that Update
        /// changes only its Volume.
        /// </summary>
        static SoundEffectInstance[] rollingBombSoundEffectInstance = new SoundEffectInstance[maxPowerupsOfOneType];
        /// <summary>
        /// Filled for dropped items from the dropping car's side of the track and left public for
        /// code outside this class.
        /// </summary>
        public static bool[,] powerupOnRightSideOfTrack = new bool[powerupTypes, maxPowerupsOfOneType];
        //two buffers of each kind, alternated every frame.
        static DynamicVertexBuffer dynamicVertexBufferZBuffer1, dynamicVertexBufferZBuffer2,
            dynamicVertexBufferNoZBuffer1, dynamicVertexBufferNoZBuffer2;
        /// <summary>
        /// Picks which buffer pair Draw fills and draws this frame; Draw flips it at the end of
        /// every call.
        /// </summary>
        static bool useBuffer1 = true;
        /// <summary>
        /// In network play, picks made on this machine use only the first two slots of a type,
        /// while assignments forced by a received packet may use all three.
        /// </summary>
        const int maxPowerupsOfOneTypeForNetworkPlay = 2;

        //Network variables
        /// <summary>
        /// When someone else gets a powerup, all other players lock the powerup for a short time so the randomly selected powerup
        /// is the same for all players.
        /// </summary>
        static int[] lockedNetworkPowerups = new int[powerupTypes];

        /// <summary>
        /// Type chosen by this machine when it announces a box pickup; assignPowerup uses it later
        /// if it is still unlocked and has a free slot.
        /// </summary>
        static int networkPreassignedPowerup = 0;

        /// <summary>
        /// Loads the powerup content and builds the vertex data.
        /// </summary>
        /// <param name="game">The game.</param>
        public Powerups(Game game)
            : base(game)
        {
            // The constructor loads content, registers two particle types, then builds the vertex
            // data in a fixed order: box data, per-type data and slot offsets, array allocation,
            // vertex filling, explosion directions and finally buffers sized to the final counts.
            // Each step reads values the earlier steps produced.
            Powerups.game = game;

            powerupsEffect = game.Content.Load<Effect>("effects\\powerups");
            powerupsEffect.Parameters["powerupTexture"].SetValue(game.Content.Load<Texture2D>("models\\powerups"));

            Game1.loadProgress = 0.5118f;
            powerupSound = game.Content.Load<SoundEffect>("audio\\powerup");
            powerupAssignedSound = game.Content.Load<SoundEffect>("audio\\assignpowerup");
            explosionSound = game.Content.Load<SoundEffect>("audio\\explosion");
            questionMarkSound = game.Content.Load<SoundEffect>("audio\\questionmark");
            magnetSound = game.Content.Load<SoundEffect>("audio\\magnet");
            fireRocketSound = game.Content.Load<SoundEffect>("audio\\firerocket");
            thunderSound = game.Content.Load<SoundEffect>("audio\\thunder");
            shieldOnSound = game.Content.Load<SoundEffect>("audio\\shieldon");
            shieldOffSound = game.Content.Load<SoundEffect>("audio\\shieldoff");
            dropItemSound = game.Content.Load<SoundEffect>("audio\\dropitem");
            rollingBombSound = game.Content.Load<SoundEffect>("audio\\rollingbomb");
            // The bomb loop instances are created once and reused for every race; reset starts
            // them silently.
            for (int i = 0; i < maxPowerupsOfOneType; i++)
            {
                rollingBombSoundEffectInstance[i] = Audio.getSoundEffectInstance(rollingBombSound);
                rollingBombSoundEffectInstance[i].IsLooped = true;
            }
            magnetExplodeSound = game.Content.Load<SoundEffect>("audio\\magnetexplode");

            Game1.loadProgress = 0.5187f;

            //particle types that can appear anywhere are set up here.
            {
                // The values go to Particle3D.addParticleType in its parameter order. With alpha
                // 0.5 and an alpha change of -0.02 the explosion smoke reaches zero alpha after 25
                // steps.
                float startingScale = 0.15f, scaleMultiplier = 1.075f, startingAlpha = 0.5f, alphaChange = -0.02f;
                Vector3 positionChange = new Vector3(0, 0.005f, 0), randomPositionChange = new Vector3(0.001f, 0.0002f, 0.001f);
                float textureScale = 0.125f;
                // The four UVs select one 0.125-wide cell of the particle texture as a quad's
                // corners.
                Vector2[] textureCoordinates = new Vector2[4] {
			        new Vector2(0.25f, 0), new Vector2(0.375f, 0), new Vector2(0.25f, 0.125f), new Vector2(0.375f, 0.125f) };
                explosionParticle = Particle3D.addParticleType(startingScale, scaleMultiplier, startingAlpha, alphaChange,
                    positionChange, randomPositionChange, textureScale, textureCoordinates);

                // Blue spark: with alpha 0.3 and an alpha change of -0.0075 it lasts 40 steps,
                // with no steady drift and a random jitter of 0.005 on each axis.
                startingScale = 0.15f;
                scaleMultiplier = 1.05f;
                startingAlpha = 0.3f;
                alphaChange = -0.0075f;
                positionChange = Vector3.Zero;
                randomPositionChange = new Vector3(0.005f);
                textureScale = 0.125f;
                textureCoordinates = new Vector2[4] {
			        new Vector2(0.25f, 0.25f), new Vector2(0.375f, 0.25f), new Vector2(0.25f, 0.375f), new Vector2(0.375f, 0.375f) };
                blueSparkParticle = Particle3D.addParticleType(startingScale, scaleMultiplier, startingAlpha, alphaChange,
                    positionChange, randomPositionChange, textureScale, textureCoordinates);
            }

            //Set up cars for controlling items
            for (int i = 0; i < maxPowerupsOfOneType; i++)
            {
                // One steering car per slot for each of rocket and bomb, so each launched item
                // moves independently.
                rocketControlCars[i] = new Car(game,-1);
                bombControlCars[i] = new Car(game,-1);
            }

            /*Set up vertexdeclaration for powerups*/
            Game1.loadProgress = 0.6307f;
            float[] powerupBox;
            // The box model is converted once and the same triangles are copied into each of the
            // 18 box slots.
            powerupBox = convertModelToFloatData(game.Content.Load<Model>("models\\powerup"), true, false, true);
            for (int j = 0; j < maxPowerupBoxes + 1; j++)
            {
                // powerupBox.Length / 13 is the box's vertex count, so box j starts at j times
                // that count. For example a 36-vertex box gives offsets 0, 36, 72 and so on,
                // ending at 648 in entry 18.
                powerupBoxVertexOffset[j] = powerupBox.Length * j / 13;
            }

            // Z-buffered item slots start right after the 18 boxes; the other array starts at 0.
            int powerupVerticesCounterZBuffer = powerupBox.Length * maxPowerupBoxes / 13, powerupVerticesCounterNoZBuffer = 0;
            float[][] powerupBuffers = new float[powerupTypes][];
            for (int j = 0; j < powerupTypes; j++)
            {
                // Model-less types get an empty array, so all four of their offsets are equal and
                // every loop over their vertex range runs zero times.
                powerupBuffers[j] = powerupHasModel[j] ? convertModelToFloatData(game.Content.Load<Model>("models\\powerup" + j),
                    scrollingUV[j], rotateY[j], rotateAll[j]) : new float[0];
                if (ZBufferArray[j])
                {
                    for (int k = 0; k < 4; k++)
                    {
                        // k runs to 3 so the fourth entry marks the end of the third slot.
                        powerupVertexOffsets[j, k] = powerupVerticesCounterZBuffer + powerupBuffers[j].Length * k / 13;
                    }
                    // Advances the running count by three copies of this type's model, one per
                    // slot.
                    powerupVerticesCounterZBuffer += powerupBuffers[j].Length * maxPowerupsOfOneType / 13;
                }
                else
                {
                    for (int k = 0; k < 4; k++)
                    {
                        powerupVertexOffsets[j, k] = powerupVerticesCounterNoZBuffer + powerupBuffers[j].Length * k / 13;
                    }
                    powerupVerticesCounterNoZBuffer += powerupBuffers[j].Length * maxPowerupsOfOneType / 13;
                }
            }

            Game1.loadProgress = 0.6746f;
            // Both arrays are sized from the counts just accumulated, so they hold the boxes plus
            // every slot of every modelled type.
            powerupVerticesZBuffer = new PowerupsVertexDeclaration[powerupVerticesCounterZBuffer];
            powerupVerticesNoZBuffer = new PowerupsVertexDeclaration[powerupVerticesCounterNoZBuffer];

            // Boxes start off screen with the rotation/scale sentinel. Attributes come from the
            // converted data: the flag bits at float 11 and zero at float 12.
            for (int j = 0; j < maxPowerupBoxes; j++)
            {
                for (int k = 0; k < powerupBox.Length; k += 13)
                {
                    powerupVerticesZBuffer[powerupBoxVertexOffset[j] + k / 13].position = new Vector3(powerupBox[k], powerupBox[k + 1], powerupBox[k + 2]);
                    powerupVerticesZBuffer[powerupBoxVertexOffset[j] + k / 13].textureCoordinates = new Vector2(powerupBox[k + 3], powerupBox[k + 4]);
                    powerupVerticesZBuffer[powerupBoxVertexOffset[j] + k / 13].centrePosition = offScreen;
                    powerupVerticesZBuffer[powerupBoxVertexOffset[j] + k / 13].explosionDirection = Vector3.Zero;
                    powerupVerticesZBuffer[powerupBoxVertexOffset[j] + k / 13].attributes = new Vector2(powerupBox[k + 11], powerupBox[k + 12]);
                    powerupVerticesZBuffer[powerupBoxVertexOffset[j] + k / 13].rotationAndScale = noRotationOrScale;
                }
            }
            for (int j = 0; j < powerupTypes; j++)
            {
                for (int k = 0; k < maxPowerupsOfOneType; k++)
                {
                    // Every slot of a type gets its own copy of the type's triangles, written into
                    // the array ZBufferArray selects.
                    for (int l = 0; l < powerupBuffers[j].Length; l += 13)
                    {
                        if (ZBufferArray[j])
                        {
                            powerupVerticesZBuffer[powerupVertexOffsets[j, k] + l / 13].position = new Vector3(powerupBuffers[j][l], powerupBuffers[j][l + 1], powerupBuffers[j][l + 2]);
                            powerupVerticesZBuffer[powerupVertexOffsets[j, k] + l / 13].textureCoordinates = new Vector2(powerupBuffers[j][l + 3], powerupBuffers[j][l + 4]);
                            powerupVerticesZBuffer[powerupVertexOffsets[j, k] + l / 13].centrePosition = offScreen;
                            powerupVerticesZBuffer[powerupVertexOffsets[j, k] + l / 13].explosionDirection = Vector3.Zero;
                            powerupVerticesZBuffer[powerupVertexOffsets[j, k] + l / 13].attributes = new Vector2(powerupBuffers[j][l + 11], powerupBuffers[j][l + 12]);
                            powerupVerticesZBuffer[powerupVertexOffsets[j, k] + l / 13].rotationAndScale = noRotationOrScale;
                        }
                        else
                        {
                            powerupVerticesNoZBuffer[powerupVertexOffsets[j, k] + l / 13].position = new Vector3(powerupBuffers[j][l], powerupBuffers[j][l + 1], powerupBuffers[j][l + 2]);
                            powerupVerticesNoZBuffer[powerupVertexOffsets[j, k] + l / 13].textureCoordinates = new Vector2(powerupBuffers[j][l + 3], powerupBuffers[j][l + 4]);
                            powerupVerticesNoZBuffer[powerupVertexOffsets[j, k] + l / 13].centrePosition = offScreen;
                            powerupVerticesNoZBuffer[powerupVertexOffsets[j, k] + l / 13].explosionDirection = Vector3.Zero;
                            powerupVerticesNoZBuffer[powerupVertexOffsets[j, k] + l / 13].attributes = new Vector2(powerupBuffers[j][l + 11], powerupBuffers[j][l + 12]);
                            powerupVerticesNoZBuffer[powerupVertexOffsets[j, k] + l / 13].rotationAndScale = noRotationOrScale;
                        }
                    }
                }
            }

            Game1.loadProgress = 0.6753f;
            // Vertices come in triangle triples because convertModelToFloatData emits one vertex
            // per index of a triangle list. The sum of a triangle's three positions points from
            // the model origin toward that triangle's centre, which gives each triangle its own
            // outward direction.
            for (int i = 0; i < powerupVerticesZBuffer.Length; i += 3)
            {
                Vector3 explosionDirection = (powerupVerticesZBuffer[i].position +
                    powerupVerticesZBuffer[i + 1].position + powerupVerticesZBuffer[i + 2].position);
                explosionDirection.Normalize();
                for (int j = 0; j < 3; j++)
                {
                    powerupVerticesZBuffer[i + j].explosionDirection = explosionDirection;
                }
            }
            for (int i = 0; i < powerupVerticesNoZBuffer.Length; i += 3)
            {
                Vector3 explosionDirection = (powerupVerticesNoZBuffer[i].position +
                    powerupVerticesNoZBuffer[i + 1].position + powerupVerticesNoZBuffer[i + 2].position);
                explosionDirection.Normalize();
                for (int j = 0; j < 3; j++)
                {
                    powerupVerticesNoZBuffer[i + j].explosionDirection = explosionDirection;
                }
            }

            // Both arrays hold whole triangles, so dividing by 3 gives the primitive count for
            // DrawPrimitives.
            totalPrimitivesZBuffer = powerupVerticesCounterZBuffer / 3;
            totalPrimitivesNoZBuffer = powerupVerticesCounterNoZBuffer / 3;

            // Two buffers per array, each sized to the full vertex count. Draw writes the whole
            // array into one of them and draws it, and uses the other one on the next frame.
            dynamicVertexBufferZBuffer1 = new DynamicVertexBuffer(game.GraphicsDevice,
                powerupsVertexDecalaration, powerupVerticesCounterZBuffer, BufferUsage.WriteOnly);
            dynamicVertexBufferZBuffer2 = new DynamicVertexBuffer(game.GraphicsDevice,
                powerupsVertexDecalaration, powerupVerticesCounterZBuffer, BufferUsage.WriteOnly);
            dynamicVertexBufferNoZBuffer1 = new DynamicVertexBuffer(game.GraphicsDevice,
                powerupsVertexDecalaration, powerupVerticesCounterNoZBuffer, BufferUsage.WriteOnly);
            dynamicVertexBufferNoZBuffer2 = new DynamicVertexBuffer(game.GraphicsDevice,
                powerupsVertexDecalaration, powerupVerticesCounterNoZBuffer, BufferUsage.WriteOnly);

            DrawOrder = 1;

            // Registers networkCarPowerupChangeState as the reader for CarPowerupChangeState
            // packets.
            Network.addReadDataDelegateFunction((byte)Network.PacketTypes.CarPowerupChangeState, networkCarPowerupChangeState, false, true);
        }

        /// <summary>
        /// Advances every box and slot by one update. It counts down network locks, hands out
        /// Insane-mode powerups, ticks the states, moves and deforms launched or held items, fades
        /// expired ones, and then tests box pickups and item hits. Movement runs before the hit
        /// tests, so collisions use this update's positions.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Nothing advances outside a race unless Intro.powerupsActive() is true, nor while
            // paused, with powerups off or when Race.allHumanCarsFinishedCounter is -1; all timers
            // keep their values until play continues.
            if (!(Game1.gameState == Game1.GameState.InGame || Intro.powerupsActive()) ||
                Race.allHumanCarsFinishedCounter == -1 || Race.powerups == Race.PowerupModes.Off || Race.paused != -1)
            {
                base.Update(gameTime);
                return;
            }

            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
            {
                // Locks set by remote box pickups run out after their frame count (120 when
                // networkCarPowerupChangeState sets them).
                for (int i = 0; i < powerupTypes; i++)
                {
                    if (lockedNetworkPowerups[i] > 0)
                    {
                        lockedNetworkPowerups[i]--;
                    }
                }
            }

            //cars in Insane mode continually try out powerup boxes!
            if (Race.powerups == Race.PowerupModes.Insane && Tournament.tournamentType != Tournament.TournamentType.TestDrive)
            {
                // Local cars on lap 1 or later that hold nothing count insanePowerupDelayCounter
                // up to 45; on the next update the counter resets and the car gets powerup 1. This
                // is one powerup per 46 updates of holding nothing.
                for (int i = 0; i < Race.carsInThisRace; i++)
                {
                    if (Race.cars[i].carType != Car.CarType.NetworkPlayer && !Race.cars[i].autoDriveAfterRace &&
                        Race.cars[i].lap > 0 && Race.cars[i].powerup == 0)
                    {
                        if (Race.cars[i].insanePowerupDelayCounter >= 45)
                        {
                            Race.cars[i].insanePowerupDelayCounter = 0;
                            Race.cars[i].powerup = 1;
                            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                            {
                                //send to other players the powerup that will be assigned when the player receives the data below
                                Network.packetWriter.Write((byte)Network.PacketTypes.CarPowerupChangeState);
                                // Action 0 with box 255 means no box was taken; receivers skip the
                                // box step but still read and lock the type.
                                Network.packetWriter.Write((byte)0);
                                Network.packetWriter.Write((byte)255);
                                // Retries random types until one has a free local slot (network
                                // limit of two), is not locked, and is not a Shield, Forcefield or
                                // Invisibility the car already has active. Model-less types are
                                // never locked and always report slot 0, so SpeedBoost and
                                // Lightning always pass and the loop ends.
                                while (true)
                                {
                                    networkPreassignedPowerup = UsefulStuff.random.Next(0, powerupTypes);
                                    if (getNextFreePowerupInstance(networkPreassignedPowerup, false) != -1 &&
                                        lockedNetworkPowerups[networkPreassignedPowerup] <= 0 &&
                                        (!Race.cars[i].shielded || networkPreassignedPowerup != (int)PowerupType.Shield) &&
                                        (Race.cars[i].forcefieldEffect <= 0 || networkPreassignedPowerup != (int)PowerupType.Forcefield) &&
                                        (Race.cars[i].invisibilityEffect <= 0 || networkPreassignedPowerup != (int)PowerupType.Invisibility))
                                    {
                                        break;
                                    }
                                }
                                Network.packetWriter.Write((byte)networkPreassignedPowerup);
                                Network.sendData(Microsoft.Xna.Framework.Net.SendDataOptions.InOrder);
                            }
                        }
                        else
                        {
                            Race.cars[i].insanePowerupDelayCounter++;
                        }
                    }
                }
            }

            UVScrollAmount += 0.01f;
            if (UVScrollAmount > 1)
            {
                UVScrollAmount--;
            }

            // One bob height for all held items this update, taken from the global animation
            // counter folded into 0 to 239.
            hoverHeight.Y = UsefulStuff.wave(120, (int)(Game1.globalAnimationLoopCounter % 240), 0.04f, 0);

            // A taken box counts up each update and becomes available again when it reaches 180,
            // that is 179 updates after pickup.
            for (int i = 0; i < maxPowerupBoxes; i++)
            {
                if (powerupBoxesState[i] > 0)
                {
                    powerupBoxesState[i]++;
                    if (powerupBoxesState[i] == 180)
                    {
                        powerupBoxesState[i] = 0;
                    }
                }
            }

            for (int i = 0; i < powerupTypes; i++)
            {
                for (int j = 0; j < maxPowerupsOfOneType; j++)
                {
                    // The end-of-fade check comes before the increment, so a slot is freed on the
                    // update after it reached powerupLifeFrames + 30. Held (0) and free (-1) slots
                    // do not advance here.
                    if (powerupsState[i, j] == powerupLifeFrames + 30)
                    {
                        powerupsState[i, j] = -1;
                        powerupsParentCars[i, j] = -1;
                    }
                    else if (powerupsState[i, j] > 0)
                    {
                        powerupsState[i, j]++;
                    }
                }
            }

            //scale power-up boxes
            if (Race.powerups != Race.PowerupModes.Insane)
            {
                for (int i = 0; i < maxPowerupBoxes; i++)
                {
                    // During states 1 to 29 and 151 to 179 the box's attributes.Y is eased by
                    // transition; the second call swaps the range ends so the curve runs the other
                    // way. Between 30 and 150 the value stays as last written.
                    if (powerupBoxesState[i] > 0 && powerupBoxesState[i] < 30)
                    {
                        float newSize = UsefulStuff.transition(0, 29, powerupBoxesState[i], true, true, 1);
                        for (int k = powerupBoxVertexOffset[i]; k < powerupBoxVertexOffset[i + 1]; k++)
                        {
                            powerupVerticesZBuffer[k].attributes.Y = newSize;
                        }
                    }
                    else if (powerupBoxesState[i] > 150 && powerupBoxesState[i] < 180)
                    {
                        float newSize = UsefulStuff.transition(179, 150, powerupBoxesState[i], true, true, 1);
                        for (int k = powerupBoxVertexOffset[i]; k < powerupBoxVertexOffset[i + 1]; k++)
                        {
                            powerupVerticesZBuffer[k].attributes.Y = newSize;
                        }
                    }
                }
            }

            for (int i = 0; i < powerupTypes; i++)
            {
                for (int j = 0; j < maxPowerupsOfOneType; j++)
                {
                    //move and deform controlled items
                    if (i == (int)PowerupType.Bomb && powerupsState[i, j] > 0 && powerupsState[i, j] <= powerupLifeFrames)
                    {
                        bombControlCars[j].lastPosition = bombControlCars[j].position;
                        bombControlCars[j].position.X += bombControlCars[j].sinYaw;
                        bombControlCars[j].position.Z += bombControlCars[j].cosYaw;
                        Vector2 carOnXZPlane = new Vector2(bombControlCars[j].position.X, bombControlCars[j].position.Z);
                        bombControlCars[j].getTrackCollisionIndex(carOnXZPlane, true);
                        bombControlCars[j].setHeightAndDistanceFromCentreAndTrackAngle(carOnXZPlane, true);
                        bombControlCars[j].position.Y = bombControlCars[j].height + UsefulStuff.transition(2,
                            20, powerupsState[i, j], true, false, powerupTargetHeight[i, j] - powerupInitialHeight[i, j]) +
                            powerupInitialHeight[i, j];
                        // frontWheelYaw drifts by 0.05 per update in a direction chosen by
                        // onRightSideOfTrack and is capped at ±0.2 radians; it is then added to
                        // the track's own heading at the current cell.
                        if (bombControlCars[j].onRightSideOfTrack)
                        {
                            bombControlCars[j].frontWheelYaw += 0.05f;
                        }
                        else
                        {
                            bombControlCars[j].frontWheelYaw -= 0.05f;
                        }
                        bombControlCars[j].frontWheelYaw = MathHelper.Clamp(bombControlCars[j].frontWheelYaw, -0.2f, 0.2f);
                        // trackCollisionIndex / collisionStride turns the collision index into an
                        // index of the per-segment angle table; reverse races read the reversed
                        // table.
                        bombControlCars[j].yaw = (Race.reverseMode ?
                            TrackConstants.trackAnglesActualReverse[Race.track][bombControlCars[j].trackCollisionIndex / TrackConstants.collisionStride] :
                            TrackConstants.trackAnglesActual[Race.track][bombControlCars[j].trackCollisionIndex / TrackConstants.collisionStride]) +
                            bombControlCars[j].frontWheelYaw;
                        // The speed multiplier starts at 0.3 and changes by 0.1 over states 0 to
                        // 30 through transition. It is folded into sinYaw and cosYaw and so takes
                        // effect on the next update's move.
                        float carSpeedMultiplier = 0.3f - UsefulStuff.transition(0, 30, powerupsState[i, j], false, false, 0.1f);
                        bombControlCars[j].sinYaw = (float)Math.Sin(bombControlCars[j].yaw) * carSpeedMultiplier;
                        bombControlCars[j].cosYaw = (float)Math.Cos(bombControlCars[j].yaw) * carSpeedMultiplier;

                        // One full roll every 24 updates. For example state 6 gives 6 % 24 / 24 =
                        // 0.25 of a turn, so 200 - 0.25 × 2π ≈ 198.43.
                        float rollRotation = 200 - (powerupsState[i, j] % 24 / 24f * ((float)Math.PI * 2));
                        if (ZBufferArray[i])
                        {
                            for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                            {
                                powerupVerticesZBuffer[k].centrePosition = bombControlCars[j].position;
                                powerupVerticesZBuffer[k].rotationAndScale.X = rollRotation;
                            }
                        }
                        else
                        {
                            for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                            {
                                powerupVerticesNoZBuffer[k].centrePosition = bombControlCars[j].position;
                                powerupVerticesNoZBuffer[k].rotationAndScale.X = rollRotation;
                            }
                        }
                        powerupPositions[i, j] = bombControlCars[j].position;

                        // At powerupLifeFrames the bomb's loop goes silent; before that its volume
                        // follows the distance to the local players.
                        if (powerupsState[i, j] == powerupLifeFrames)
                        {
                            rollingBombSoundEffectInstance[j].Volume = 0;
                        }
                        else{
                            rollingBombSoundEffectInstance[j].Volume = getRemoteVolume(bombControlCars[j].position, 2f);
                        }
                        // Types 1 and 2 are Mine and QuestionMark. Touching either one sends both
                        // it and the bomb into the fade, with a large explosion at the bomb.
                        for (int l = 1; l <= 2; l++)
                        {
                            for (int k = 0; k < maxPowerupsOfOneType; k++)
                            {
                                if (powerupsState[l, k] > 0 && powerupsState[l, k] <= powerupLifeFrames &&
                                    Vector3.Distance(bombControlCars[j].position, powerupPositions[l, k]) < collisionRadius)
                                {
                                    powerupsState[l, k] = powerupLifeFrames + 1;
                                    powerupsState[i, j] = powerupLifeFrames + 1;
                                    rollingBombSoundEffectInstance[j].Volume = 0;
                                    for (int m = 0; m < 10; m++)
                                    {
                                        ParticleEngine3D.addParticle(explosionParticle, bombControlCars[j].position, 0.2f, 0.1f, 0.2f, 1.75f, -1, Vector3.Zero);
                                    }
                                    playSoundEffectAtRemoteVolume(explosionSound, bombControlCars[j].position, 2f);
                                    break;
                                }
                            }
                        }
                    }
                    else if (i == (int)PowerupType.Rocket && powerupsState[i, j] > 0 && powerupsState[i, j] <= powerupLifeFrames)
                    {
                        // Rocket: the same control-car movement as the bomb, but straight along
                        // its launch yaw at a constant 0.25 per update with no steering.
                        rocketControlCars[j].lastPosition = rocketControlCars[j].position;
                        rocketControlCars[j].position.X += rocketControlCars[j].sinYaw;
                        rocketControlCars[j].position.Z += rocketControlCars[j].cosYaw;
                        Vector2 carOnXZPlane = new Vector2(rocketControlCars[j].position.X, rocketControlCars[j].position.Z);
                        rocketControlCars[j].getTrackCollisionIndex(carOnXZPlane, true);
                        // trackCollisionIndex -1 means the rocket has left the track. The height
                        // and vertex update are skipped, and the check below then explodes it.
                        if (rocketControlCars[j].trackCollisionIndex != -1)
                        {
                            rocketControlCars[j].setHeightAndDistanceFromCentreAndTrackAngle(carOnXZPlane, true);
                            rocketControlCars[j].position.Y = rocketControlCars[j].height + UsefulStuff.transition(1,
                                15, powerupsState[i, j], true, true, powerupTargetHeight[i, j] - powerupInitialHeight[i, j]) +
                                powerupInitialHeight[i, j];
                            if (ZBufferArray[i])
                            {
                                for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                                {
                                    powerupVerticesZBuffer[k].centrePosition = rocketControlCars[j].position;
                                }
                            }
                            else
                            {
                                for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                                {
                                    powerupVerticesNoZBuffer[k].centrePosition = rocketControlCars[j].position;
                                }
                            }
                        }

                        bool hitSomething = false;
                        for (int l = 1; l <= 2; l++)
                        {
                            for (int k = 0; k < maxPowerupsOfOneType; k++)
                            {
                                if (powerupsState[l, k] > 0 && powerupsState[l, k] <= powerupLifeFrames &&
                                    Vector3.Distance(rocketControlCars[j].position, powerupPositions[l, k]) < collisionRadius)
                                {
                                    powerupsState[l, k] = powerupLifeFrames + 1;
                                    hitSomething = true;
                                    break;
                                }
                            }
                        }
                        // A rocket explodes off the track, within 0.65 of the track edge, or after
                        // hitting a mine or question mark. Particles use lastPosition, the point
                        // before this update's move.
                        if (rocketControlCars[j].trackCollisionIndex == -1 || rocketControlCars[j].distanceFromEdge < 0.65f || hitSomething)
                        {
                            powerupsState[i, j] = powerupLifeFrames + 1;
                            for (int k = 0; k < 5; k++)
                            {
                                ParticleEngine3D.addParticle(explosionParticle, rocketControlCars[j].lastPosition,
                                    0.005f, 0.005f, 0.005f, 1f, -1, Vector3.Zero);
                            }
                            playSoundEffectAtRemoteVolume(explosionSound, rocketControlCars[j].position, 1);
                        }
                        // Stored even when the rocket has just exploded, so the fade step's smoke
                        // appears at its final position.
                        powerupPositions[i, j] = rocketControlCars[j].position;
                    }
                    //magnet uses different code as it has to target a car.
                    else if (i == (int)PowerupType.Magnet && powerupsState[i, j] >= 0)
                    {
                        // Magnet state 0 is matched here too, so this branch handles both holding
                        // and firing; the magnet always follows its parent car.
                        powerupPositions[i, j] = Race.cars[powerupsParentCars[i, j]].position + hoveringPowerupYOffset;
                        // A small Y wobble whose input stops growing once the state reaches 60.
                        powerupPositions[i, j].Y += UsefulStuff.wave(15, Math.Min(powerupsState[i, j], 60), 0.015f, 0);

                        float magnetAmount = UsefulStuff.wave(20, powerupsState[i, j], 0.25f, 0);
                        // The scale grows by up to 0.6 over the first 60 states and then holds.
                        float scaleAmount = UsefulStuff.transition(1, 60, Math.Min(powerupsState[i, j], 60), true, true, 0.6f) + 1;
                        if (ZBufferArray[i])
                        {
                            for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                            {
                                powerupVerticesZBuffer[k].centrePosition = powerupPositions[i, j];
                                powerupVerticesZBuffer[k].rotationAndScale.X = -Race.cars[powerupsParentCars[i, j]].yaw + magnetAmount;
                                powerupVerticesZBuffer[k].rotationAndScale.Y = scaleAmount;
                            }
                        }
                        else
                        {
                            for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                            {
                                powerupVerticesNoZBuffer[k].centrePosition = powerupPositions[i, j];
                                powerupVerticesNoZBuffer[k].rotationAndScale.X = -Race.cars[powerupsParentCars[i, j]].yaw + magnetAmount;
                                powerupVerticesNoZBuffer[k].rotationAndScale.Y = scaleAmount;
                            }
                        }

                        // At state 60 the magnet moves straight to fading before the effect step
                        // below runs, so magnetEffect and the sparks only run for states below 60.
                        // The explode sound uses the parent car's engine volume.
                        if (powerupsState[i, j] == 60)
                        {
                            powerupsState[i, j] = powerupLifeFrames + 1;
                            if (!Intro.playingIntro)
                            {
                                Audio.playSoundEffect(magnetExplodeSound, Race.cars[powerupsParentCars[i, j]].carEngineSoundEffectInstance.Volume);
                            }
                        }
                        if (powerupsState[i, j] > 0 && powerupsState[i, j] <= 60)
                        {
                            // Sparks alternate sides, one every two updates, each given the car's
                            // position change as its motion.
                            if (Game1.globalAnimationLoopCounter % 4 == 0)
                            {
                                ParticleEngine3D.addParticle(blueSparkParticle, Race.cars[powerupsParentCars[i, j]].magnetLeft(),
                                    0.005f, 0.005f, 0.005f, 1f, -1, Race.cars[powerupsParentCars[i, j]].carPositionChange());
                            }
                            else if (Game1.globalAnimationLoopCounter % 4 == 2)
                            {
                                ParticleEngine3D.addParticle(blueSparkParticle, Race.cars[powerupsParentCars[i, j]].magnetRight(),
                                    0.005f, 0.005f, 0.005f, 1f, -1, Race.cars[powerupsParentCars[i, j]].carPositionChange());
                            }
                            Race.cars[powerupsParentCars[i, j]].magnetEffect();
                        }
                    }
                    else if (i == (int)PowerupType.Shield && powerupsState[i, j] >= 0)
                    {
                        //different scaling than the other powerups
                        Vector3 powerupPosition = Race.cars[powerupsParentCars[i, j]].position;
                        // Held (0) sits above the car. In states 1 to 20 Y eases from the launch
                        // height toward car Y plus the resting offset, with the target refreshed
                        // every update so it keeps up with the car. At shieldLife loseShield
                        // starts the fade. In the states in between the shield sits at the car's
                        // position.
                        if (powerupsState[i, j] == 0)
                        {
                            powerupPosition.Y += hoveringPowerupYOffset.Y;
                        }
                        else if (powerupsState[i, j] <= 20)
                        {
                            powerupTargetHeight[i, j] = Race.cars[powerupsParentCars[i, j]].position.Y + powerupHeightOffGround[i];
                            powerupPosition.Y = UsefulStuff.transition(2, 20, powerupsState[i, j], true, false, powerupTargetHeight[i, j] - powerupInitialHeight[i, j]) +
                                powerupInitialHeight[i, j];
                        }
                        else if (powerupsState[i, j] == shieldLife)
                        {
                            loseShield(powerupsParentCars[i, j]);
                        }
                        // The scale is 1 plus an eased amount of up to 3 over states 2 to 20.
                        float scaleAmount = UsefulStuff.transition(2, 20, powerupsState[i, j], true, true, 3) + 1;
                        if (ZBufferArray[i])
                        {
                            for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                            {
                                powerupVerticesZBuffer[k].centrePosition = powerupPosition;
                                powerupVerticesZBuffer[k].rotationAndScale.Y = scaleAmount;
                            }
                        }
                        else
                        {
                            for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                            {
                                powerupVerticesNoZBuffer[k].centrePosition = powerupPosition;
                                powerupVerticesNoZBuffer[k].rotationAndScale.Y = scaleAmount;
                            }
                        }
                    }
                    //hovering powerup
                    else if (powerupsState[i, j] == 0)
                    {
                        // Any other held item floats hoveringPowerupYOffset above its car; the
                        // shared bob goes to the effect separately as hoverHeight.
                        Vector3 powerupPosition = Race.cars[powerupsParentCars[i, j]].position + hoveringPowerupYOffset;
                        if (ZBufferArray[i])
                        {
                            for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                            {
                                powerupVerticesZBuffer[k].centrePosition = powerupPosition;
                            }
                        }
                        else
                        {
                            for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                            {
                                powerupVerticesNoZBuffer[k].centrePosition = powerupPosition;
                            }
                        }

                        // Rotation copies the negated car yaw only for types whose flag is set.
                        if (rotatesWithCarwhenHovering[i])
                        {
                            if (ZBufferArray[i])
                            {
                                for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                                {
                                    powerupVerticesZBuffer[k].rotationAndScale.X = -Race.cars[powerupsParentCars[i, j]].yaw;
                                }
                            }
                            else
                            {
                                for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                                {
                                    powerupVerticesNoZBuffer[k].rotationAndScale.X = -Race.cars[powerupsParentCars[i, j]].yaw;
                                }
                            }
                        }
                    }
                    //dropped item
                    else if (powerupsState[i, j] >= 1 && powerupsState[i, j] <= 20)
                    {
                        // Dropped Mine or QuestionMark: only Y eases, from launch height to
                        // resting height over states 2 to 20. X and Z keep the values last written
                        // while the item was held.
                        float newHeight = UsefulStuff.transition(2, 20, powerupsState[i, j], true, false,
                            powerupTargetHeight[i, j] - powerupInitialHeight[i, j]) + powerupInitialHeight[i, j];
                        if (ZBufferArray[i])
                        {
                            for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                            {
                                powerupVerticesZBuffer[k].centrePosition.Y = newHeight;
                            }
                        }
                        else
                        {
                            for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                            {
                                powerupVerticesNoZBuffer[k].centrePosition.Y = newHeight;
                            }
                        }
                    }

                    // Fading: the y attribute eases over the 30 fade states. On the first fade
                    // state four smoke particles mark where the item ended.
                    if (powerupsState[i, j] > powerupLifeFrames)
                    {
                        float newAlpha = UsefulStuff.transition(powerupLifeFrames, powerupLifeFrames + 30, powerupsState[i, j],
                            false, false, 1);
                        if (ZBufferArray[i])
                        {
                            for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                            {
                                powerupVerticesZBuffer[k].attributes.Y = newAlpha;
                            }
                        }
                        else
                        {
                            for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                            {
                                powerupVerticesNoZBuffer[k].attributes.Y = newAlpha;
                            }
                        }

                        if (powerupsState[i, j] == powerupLifeFrames + 1)
                        {
                            for (int k = 0; k < 4; k++)
                            {
                                ParticleEngine3D.addParticle(Car.smokeParticle, powerupPositions[i, j],
                                    0.01f, 0.01f, 0.01f, 1, -1, Vector3.Zero);
                            }
                        }
                    }
                }
            }

            //Anyone drives into a box?
            if (Race.powerups != Race.PowerupModes.Insane)
            {
                // Box pickup for local cars only; other machines' pickups arrive as action-0
                // packets. A car can take an available box whose centre is within collisionRadius
                // on every axis and in straight-line distance.
                for (int i = 0; i < Race.carsInThisRace; i++)
                {
                    if (Race.cars[i].carType != Car.CarType.NetworkPlayer)
                    {
                        float leastDistance = float.MaxValue;
                        int powerupFound = -1;
                        for (int j = 0; j < maxPowerupBoxes; j++)
                        {
                            if (powerupBoxesState[j] == 0 && Math.Abs(Race.cars[i].position.X - powerupBoxPositions[j].X) < collisionRadius &&
                                Math.Abs(Race.cars[i].position.Y - powerupBoxPositions[j].Y) < collisionRadius &&
                                Math.Abs(Race.cars[i].position.Z - powerupBoxPositions[j].Z) < collisionRadius)
                            {
                                float distance = Vector3.Distance(Race.cars[i].position, powerupBoxPositions[j]);
                                if (distance < leastDistance)
                                {
                                    leastDistance = distance;
                                    powerupFound = j;
                                }
                            }
                        }
                        // When several boxes overlap the car, only the closest one is taken.
                        if (powerupFound != -1 && leastDistance < collisionRadius)
                        {
                            // In network play the type is chosen and announced before the box
                            // state changes, using the same retry rules as Insane mode.
                            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                            {
                                //send data telling other players of the new powerup selected.
                                Network.packetWriter.Write((byte)Network.PacketTypes.CarPowerupChangeState);
                                Network.packetWriter.Write((byte)0);
                                Network.packetWriter.Write((byte)powerupFound);
                                while (true)
                                {
                                    networkPreassignedPowerup = UsefulStuff.random.Next(0, powerupTypes);
                                    if (getNextFreePowerupInstance(networkPreassignedPowerup, false) != -1 &&
                                        lockedNetworkPowerups[networkPreassignedPowerup] <= 0 &&
                                        (!Race.cars[i].shielded || networkPreassignedPowerup != (int)PowerupType.Shield) &&
                                        (Race.cars[i].forcefieldEffect <= 0 || networkPreassignedPowerup != (int)PowerupType.Forcefield) &&
                                        (Race.cars[i].invisibilityEffect <= 0 || networkPreassignedPowerup != (int)PowerupType.Invisibility))
                                    {
                                        break;
                                    }
                                }
                                Network.packetWriter.Write((byte)networkPreassignedPowerup);
                                Network.sendData(Microsoft.Xna.Framework.Net.SendDataOptions.InOrder);
                            }
                            powerupBoxesState[powerupFound] = 1;

                            // The pickup sound plays only when the car's engine sound is audible.
                            if (Race.cars[i].carEngineSoundEffectInstance.Volume > 0)
                            {
                                Audio.playSoundEffect(powerupSound, Race.cars[i].carEngineSoundEffectInstance.Volume);
                            }
                            if (!Race.cars[i].autoDriveAfterRace)
                            {
                                // The car gets 1 only if it holds nothing (0) or its value is 1000
                                // or more. A car that already has a type (100 + type) or a pending
                                // 1 keeps it; the box is used up either way.
                                if (Race.cars[i].powerup == 0 || Race.cars[i].powerup >= 1000)
                                {
                                    Race.cars[i].powerup = 1;
                                }
                            }
                        }
                    }
                }
            }

            //Check powerup collisions
            for (int i = 0; i < Race.carsInThisRace; i++)
            {
                // Cars with invisibilityEffect above 30 pass through items; the same threshold
                // applies to lightning hits.
                if (Race.cars[i].invisibilityEffect <= 30)
                {
                    for (int j = 0; j < powerupTypes; j++)
                    {
                        if (canCollideWithPowerup[j])
                        {
                            for (int k = 0; k < maxPowerupsOfOneType; k++)
                            {
                                // Other cars can hit an item from its first deployed state, but
                                // its owner only after state 20, so a freshly dropped or fired
                                // item does not hit the car that released it. Held items (state 0)
                                // never hit anything.
                                if ((powerupsParentCars[j, k] != i && powerupsState[j, k] >= 1) || (powerupsParentCars[j, k] == i && powerupsState[j, k] > 20))
                                {
                                    // States at or above powerupLifeFrames are skipped, so fading
                                    // items cannot hit.
                                    if (powerupsState[j, k] < powerupLifeFrames &&
                                        Vector3.Distance(Race.cars[i].position, powerupPositions[j, k]) < collisionRadius)
                                    {
                                        // collideWithPowerup gets the state as the item's age
                                        // before the state is moved into the fade.
                                        collideWithPowerup(j, i, powerupPositions[j, k], powerupsParentCars[j, k], powerupsState[j, k]);
                                        powerupsState[j, k] = powerupLifeFrames + 1;
                                        if (j == (int)PowerupType.Bomb)
                                        {
                                            rollingBombSoundEffectInstance[k].Volume = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Uploads the CPU vertex arrays and draws them in two passes per active camera: boxes and
        /// z-buffered items with technique 0, then shields with technique 1. Animation shared by
        /// all vertices (UV scroll, spins, bob) goes in as effect parameters, so the arrays only
        /// change when objects change.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!(Game1.gameState == Game1.GameState.InGame || Intro.powerupsActive()) || Race.allHumanCarsFinishedCounter == -1 ||
                Game1.drawPass != Game1.DrawPasses._3DPass || Race.powerups == Race.PowerupModes.Off)
            {
                base.Draw(gameTime);
                return;
            }

            // Effect parameters are set once per frame, before either pass.
            powerupsEffect.Parameters["UVScrollAmount"].SetValue(UVScrollAmount);
            // Spin angle = (counter % 120) × 2π / 120, one turn per 120 frames; for example
            // counter 30 gives π/2.
            powerupsEffect.Parameters["xRotateY"].SetValue(Matrix.CreateRotationY((Game1.globalAnimationLoopCounter % 120) / (120 / (float)(Math.PI * 2))));
            // Yaw, pitch and roll turn once every 90, 120 and 150 frames, so the combined tumble
            // repeats only every 1800 frames, their lowest common multiple.
            powerupsEffect.Parameters["xRotateAll"].SetValue(Matrix.CreateFromYawPitchRoll((Game1.globalAnimationLoopCounter % 90) / (90 / (float)(Math.PI * 2)),
                (Game1.globalAnimationLoopCounter % 120) / (120 / (float)(Math.PI * 2)), (Game1.globalAnimationLoopCounter % 150) / (150 / (float)(Math.PI * 2))));
            powerupsEffect.Parameters["hoverHeight"].SetValue(hoverHeight);

            // The whole arrays are uploaded every frame, off-screen slots included.
            if (useBuffer1)
            {
                dynamicVertexBufferZBuffer1.SetData(powerupVerticesZBuffer);
                dynamicVertexBufferNoZBuffer1.SetData(powerupVerticesNoZBuffer);
            }
            else
            {
                dynamicVertexBufferZBuffer2.SetData(powerupVerticesZBuffer);
                dynamicVertexBufferNoZBuffer2.SetData(powerupVerticesNoZBuffer);
            }
            game.GraphicsDevice.SetVertexBuffer(useBuffer1 ? dynamicVertexBufferZBuffer1 : dynamicVertexBufferZBuffer2);

            // Split screen: each viewport draws the full buffer with its own camera view and
            // projection.
            for (int i = 0; i < Camera.activeCameras; i++)
            {
                game.GraphicsDevice.Viewport = Camera.getViewport(i);
                powerupsEffect.Parameters["xViewProjection"].SetValue(Game1.cameras[i].view *
                    Camera.getProjection(Camera.ProjectionMode.Normal, Race.mirrorMode));
                powerupsEffect.CurrentTechnique = powerupsEffect.Techniques[0];
                powerupsEffect.CurrentTechnique.Passes[0].Apply();
                game.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, totalPrimitivesZBuffer);
            }

            // The non-z-buffered pass runs after every camera has drawn the z-buffered objects.
            game.GraphicsDevice.SetVertexBuffer(useBuffer1 ? dynamicVertexBufferNoZBuffer1 : dynamicVertexBufferNoZBuffer2);

            for (int i = 0; i < Camera.activeCameras; i++)
            {
                game.GraphicsDevice.Viewport = Camera.getViewport(i);
                powerupsEffect.Parameters["xViewProjection"].SetValue(Game1.cameras[i].view *
                    Camera.getProjection(Camera.ProjectionMode.Normal, Race.mirrorMode));
                powerupsEffect.CurrentTechnique = powerupsEffect.Techniques[1];
                powerupsEffect.CurrentTechnique.Passes[0].Apply();
                game.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, totalPrimitivesNoZBuffer);
            }

            // The next frame writes into the other buffer pair.
            useBuffer1 = !useBuffer1;

            base.Draw(gameTime);
        }

        /// <summary>
        /// Reads the first mesh part's vertices as raw floats with an 8-float stride, then
        /// de-indexes them into a triangle list of 13 floats per vertex. Floats 0 to 2 are the
        /// position (source floats 0 to 2), 3 and 4 the UV (source floats 6 and 7), 11 the flag
        /// bits and all others 0. For example a UV-scrolling model that also rotates in full gets 1
        /// + 4 = 5 at float 11. The output holds index count × 13 floats.
        /// </summary>
        static float[] convertModelToFloatData(Model model, bool scrollingUV, bool rotateY, bool rotateAll)
        {
            //convert powerup to Vector3, Vector2 vertex data, and then flattened into a float[]
            float[] powerupArray = new float[model.Meshes[0].MeshParts[0].VertexBuffer.VertexCount * 8];
            model.Meshes[0].MeshParts[0].VertexBuffer.GetData<float>(powerupArray);
            // Indices are read as 16-bit values.
            short[] powerupIndices = new short[model.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
            model.Meshes[0].MeshParts[0].IndexBuffer.GetData<short>(powerupIndices);

            float[] finalPowerupArray = new float[powerupIndices.Length * 13];
            for (int i = 0; i < powerupIndices.Length; i++)
            {
                for (int j = 0; j < 13; j++)
                {
                    if (j == 11)
                    {
                        finalPowerupArray[i * 13 + j] = (scrollingUV ? 1 : 0) + (rotateY ? 2 : 0) + (rotateAll ? 4  : 0);
                    }
                    else if (j < 3)
                    {
                        finalPowerupArray[i * 13 + j] = powerupArray[powerupIndices[i] * 8 + j];
                    }
                    else if (j < 5)
                    {
                        finalPowerupArray[i * 13 + j] = powerupArray[powerupIndices[i] * 8 + j + 3];
                    }
                    else
                    {
                        finalPowerupArray[i * 13 + j] = 0;
                    }
                }
            }
            return (finalPowerupArray);
        }

        /// <summary>
        /// Returns everything to its start-of-race state. All boxes are hidden (state -1), every
        /// slot is freed, moved off screen and given y attribute 0, every bomb loop starts silently
        /// and network locks are cleared. Boxes stay hidden until addPowerupBox places them.
        /// </summary>
        public static void reset()
        {
            for (int i = 0; i < maxPowerupBoxes; i++)
            {
                for (int j = powerupBoxVertexOffset[i]; j < powerupBoxVertexOffset[i + 1]; j++)
                {
                    powerupVerticesZBuffer[j].centrePosition = offScreen;
                    powerupVerticesZBuffer[j].attributes.Y = 0;
                }
                powerupBoxesState[i] = -1;
            }
            for (int i = 0; i < powerupTypes; i++)
            {
                for (int j = 0; j < maxPowerupsOfOneType; j++)
                {
                    for (int k = powerupVertexOffsets[i, j]; k < powerupVertexOffsets[i, j + 1]; k++)
                    {
                        if (ZBufferArray[i])
                        {
                            powerupVerticesZBuffer[k].centrePosition = offScreen;
                            powerupVerticesZBuffer[k].attributes.Y = 0;
                            powerupVerticesZBuffer[k].rotationAndScale = noRotationOrScale;
                        }
                        else
                        {
                            powerupVerticesNoZBuffer[k].centrePosition = offScreen;
                            powerupVerticesNoZBuffer[k].attributes.Y = 0;
                            powerupVerticesNoZBuffer[k].rotationAndScale = noRotationOrScale;
                        }
                    }
                    powerupsState[i, j] = -1;
                    powerupsParentCars[i, j] = -1;
                }
            }
            // From here on the loops keep playing; Update changes only their Volume, and pause,
            // unpause and endRace pause, resume or stop them.
            for (int i = 0; i < rollingBombSoundEffectInstance.Length; i++)
            {
                rollingBombSoundEffectInstance[i].Volume = 0;
                rollingBombSoundEffectInstance[i].Play();
            }
            for (int i = 0; i < powerupTypes; i++)
            {
                lockedNetworkPowerups[i] = 0;
            }
        }

        /// <summary>
        /// Stops the bomb loops; reset starts them again for the next race.
        /// </summary>
        public static void endRace()
        {
            for (int i = 0; i < rollingBombSoundEffectInstance.Length; i++)
            {
                rollingBombSoundEffectInstance[i].Volume = 0;
                rollingBombSoundEffectInstance[i].Stop();
            }
        }

        /// <summary>
        /// Pause and unpause act only on the bomb loops; states freeze separately because Update
        /// returns early while Race.paused is not -1.
        /// </summary>
        public static void pause()
        {
            for (int i = 0; i < maxPowerupsOfOneType; i++)
            {
                rollingBombSoundEffectInstance[i].Pause();
            }
        }

        public static void unpause()
        {
            for (int i = 0; i < maxPowerupsOfOneType; i++)
            {
                rollingBombSoundEffectInstance[i].Resume();
            }
        }

        /// <summary>
        /// Makes box slot index available (state 0) at position. index must be below
        /// maxPowerupBoxes, because index + 1 reads the range end.
        /// </summary>
        public static void addPowerupBox(int index, Vector3 position)
        {
            for (int i = powerupBoxVertexOffset[index]; i < powerupBoxVertexOffset[index + 1]; i++)
            {
                powerupVerticesZBuffer[i].centrePosition = position;
            }
            powerupBoxesState[index] = 0;
            powerupBoxPositions[index] = position;
        }

        /// <summary>
        /// Gives car index a powerup type, the type forceType when it is not -1, and parks its
        /// model above the car in a free slot. The loop repeats until a slot is found, and
        /// model-less types always get slot 0. The car's powerup becomes type + 100, which
        /// deployPowerup decodes.
        /// </summary>
        public static void assignPowerup(int index, int forceType)
        {
            int chosenPowerupType, chosenPowerupInstance;
            do
            {
                if (forceType == -1)
                {
                    //choose powerup instance
                    if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                    {
                        // Uses the type this machine announced in its action-0 packet if that type
                        // is unlocked and has a slot; otherwise it takes a random model-less type,
                        // which needs no slot.
                        chosenPowerupType = lockedNetworkPowerups[networkPreassignedPowerup] == 0 && getNextFreePowerupInstance(networkPreassignedPowerup, false) != -1 ? networkPreassignedPowerup : randomPowerupWithNoModel(index);
                        chosenPowerupInstance = getNextFreePowerupInstance(chosenPowerupType, false);
                    }
                    else
                    {
                        // Offline, a random type is retried if the car already has that shield,
                        // forcefield or invisibility active, or if all of that type's slots are
                        // taken.
                        chosenPowerupType = UsefulStuff.random.Next(0, powerupTypes);
                        if ((Race.cars[index].shielded && chosenPowerupType == (int)PowerupType.Shield) ||
                            (Race.cars[index].forcefieldEffect > 0 && chosenPowerupType == (int)PowerupType.Forcefield) ||
                            (Race.cars[index].invisibilityEffect > 0 && chosenPowerupType == (int)PowerupType.Invisibility))
                        {
                            chosenPowerupInstance = -1;
                        }
                        else
                        {
                            chosenPowerupInstance = getNextFreePowerupInstance(chosenPowerupType, false);
                        }
                    }
                }
                else
                {
                    // Forced types come from received packets and may use all three slots. If none
                    // is free, Lightning (no model, slot 0) is given instead, so this branch never
                    // needs a second pass.
                    chosenPowerupType = forceType;
                    chosenPowerupInstance = getNextFreePowerupInstance(chosenPowerupType, true);
                    if (chosenPowerupInstance == -1)
                    {
                        chosenPowerupType = (int)PowerupType.Lightning;
                        chosenPowerupInstance = getNextFreePowerupInstance(chosenPowerupType, true);
                    }
                }
            }while (chosenPowerupInstance == -1);

            //do powerup assignment stuff
            Race.cars[index].powerup = chosenPowerupType + 100;
            // Model-less types have nothing to draw, so only modelled types get a slot marked held
            // and an owner.
            if (powerupHasModel[chosenPowerupType])
            {
                powerupsState[chosenPowerupType, chosenPowerupInstance] = 0;
                powerupsParentCars[chosenPowerupType, chosenPowerupInstance] = index;

                Vector3 powerupPosition = Race.cars[index].position + hoveringPowerupYOffset;
                if (ZBufferArray[chosenPowerupType])
                {
                    for (int i = powerupVertexOffsets[chosenPowerupType, chosenPowerupInstance];
                        i < powerupVertexOffsets[chosenPowerupType, chosenPowerupInstance + 1]; i++)
                    {
                        // 1.5 is the y attribute for a held item; deployPowerup changes it to 2.
                        powerupVerticesZBuffer[i].attributes.Y = 1.5f;
                        powerupVerticesZBuffer[i].centrePosition = powerupPosition;
                        // The bomb's rotation/scale is reset because Update wrote roll angles into
                        // it the last time this slot rolled.
                        if (chosenPowerupType == (int)PowerupType.Bomb)
                        {
                            powerupVerticesZBuffer[i].rotationAndScale = noRotationOrScale;
                        }
                    }
                }
                else
                {
                    for (int i = powerupVertexOffsets[chosenPowerupType, chosenPowerupInstance];
                        i < powerupVertexOffsets[chosenPowerupType, chosenPowerupInstance + 1]; i++)
                    {
                        powerupVerticesNoZBuffer[i].attributes.Y = 1.5f;
                        powerupVerticesNoZBuffer[i].centrePosition = powerupPosition;
                        if (chosenPowerupType == (int)PowerupType.Bomb)
                        {
                            powerupVerticesNoZBuffer[i].rotationAndScale = noRotationOrScale;
                        }
                    }
                }
            }

            // The assign sound plays only when the car's engine sound is audible.
            if (Race.cars[index].carEngineSoundEffectInstance.Volume > 0)
            {
                Audio.playSoundEffect(powerupAssignedSound, Race.cars[index].carEngineSoundEffectInstance.Volume);
            }

            // Action 1 tells other machines which type this car got; they replay it through
            // assignPowerup with forceType set.
            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive
                && Race.cars[index].carType != Car.CarType.NetworkPlayer)
            {
                //send data telling other players of the new powerup selected.
                Network.packetWriter.Write((byte)Network.PacketTypes.CarPowerupChangeState);
                Network.packetWriter.Write((byte)1);
                Network.packetWriter.Write((byte)chosenPowerupType);
                Network.sendData(Microsoft.Xna.Framework.Net.SendDataOptions.InOrder);
            }
        }
        /// <summary>
        /// Returns the first free slot (state -1) of a type, 0 for model-less types, or -1 when
        /// every searched slot is in use. In network play only the first two slots are searched
        /// unless forceFinalInstance is true.
        /// </summary>
        static int getNextFreePowerupInstance(int powerupType, bool forceFinalInstance)
        {
            if(!powerupHasModel[powerupType]){
                return(0);
            }
            else
            {
                for (int i = 0; i < ((Tournament.tournamentType != Tournament.TournamentType.XBoxLive || forceFinalInstance) ? maxPowerupsOfOneType : maxPowerupsOfOneTypeForNetworkPlay); i++)
                {
                    if (powerupsState[powerupType, i] == -1)
                    {
                        return (i);
                    }
                }
                return (-1);
            }
        }

        /// <summary>
        /// Uses the type held by car index, its powerup value minus 100. For modelled types it
        /// first finds the slot the car holds in state 0; the switch then applies instant effects
        /// or launches or drops that slot by setting state 1.
        /// </summary>
        public static void deployPowerup(int index)
        {
            int powerupType = Race.cars[index].powerup - 100, powerupInstance = -1;
            if (powerupHasModel[powerupType]){
                //look for one hovering if a held powerup
                for (int i = 0; i < maxPowerupsOfOneType; i++)
                {
                    if (powerupsState[powerupType, i] == 0 && powerupsParentCars[powerupType, i] == index)
                    {
                        powerupInstance = i;
                        break;
                    }
                }
            }

            switch ((PowerupType)powerupType)
            {
                case PowerupType.SpeedBoost:
                    // Instant effects such as this one touch no slot.
                    Race.cars[index].speedBoost = 1.75f;
                    break;
                case PowerupType.Lightning:
                    Audio.playSoundEffect(thunderSound, Race.cars[index].carEngineSoundEffectInstance.Volume);
                    Race.cars[index].lightningEffect = 15;
                    if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                    {
                        Race.cars[index].networkAvatar.startAnimation(Car.avatarLightningAnimation, 10, Avatar.AvatarAnimationType.PlayImmediately);
                    }
                    else
                    {
                        Race.cars[index].avatar.startAnimation(Car.avatarLightningAnimation, 10, Avatar.AvatarAnimationType.PlayImmediately);
                    }
                    for (int i = 0; i < Race.carsInThisRace; i++)
                    {
                        // Lightning hits every other car within 1.05 units whose
                        // invisibilityEffect is 30 or less.
                        if (i != index && Vector3.Distance(Race.cars[index].position, Race.cars[i].position) < 1.05f && Race.cars[i].invisibilityEffect <= 30)
                        {
                            Race.cars[i].takeHit();
                        }
                    }
                    // Vibration only for car indices below the number of active cameras, and only
                    // if the saved settings allow it.
                    if (index < Camera.activeCameras && TitleScreen.storageStructure.controllerVibration)
                    {
                        Input.setControllerVibration(index, 1, Input.ControllerVibration.Both);
                    }
                    break;
                case PowerupType.Invisibility:
                    Race.cars[index].makeCarInvisible();
                    break;
                case PowerupType.Forcefield:
                    Race.cars[index].activateForcefield();
                    break;
                case PowerupType.Rocket:
                case PowerupType.Magnet:
                case PowerupType.Bomb:
                    // Precondition: the car holds a slot of this type in state 0, found by the
                    // search above.
                    powerupsState[powerupType, powerupInstance] = 1;

                    if (ZBufferArray[powerupType])
                    {
                        for (int i = powerupVertexOffsets[powerupType, powerupInstance]; i < powerupVertexOffsets[powerupType, powerupInstance + 1]; i++)
                        {
                            // 2 is the y attribute for deployed items.
                            powerupVerticesZBuffer[i].attributes.Y = 2;
                        }
                    }
                    else
                    {
                        for (int i = powerupVertexOffsets[powerupType, powerupInstance]; i < powerupVertexOffsets[powerupType, powerupInstance + 1]; i++)
                        {
                            powerupVerticesNoZBuffer[i].attributes.Y = 2;
                        }
                    }

                    if ((PowerupType)powerupType == PowerupType.Magnet)
                    {
                        if (!Intro.playingIntro)
                        {
                            Audio.playSoundEffect(magnetSound, getRemoteVolume(Race.cars[index].position, 4));
                        }
                        if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                        {
                            Race.cars[index].networkAvatar.startAnimation(Car.avatarUseMagnetAnimation,
                                10, Avatar.AvatarAnimationType.PlayImmediately);
                        }
                        else
                        {
                            Race.cars[index].avatar.startAnimation(Car.avatarUseMagnetAnimation,
                                10, Avatar.AvatarAnimationType.PlayImmediately);
                        }
                    }
                    else if ((PowerupType)powerupType == PowerupType.Rocket)
                    {
                        // Rocket heights are relative to the track: it starts at the hover offset
                        // plus the current bob and eases to its resting height above the track in
                        // Update.
                        powerupInitialHeight[powerupType, powerupInstance] = hoveringPowerupYOffset.Y + hoverHeight.Y;
                        powerupTargetHeight[powerupType, powerupInstance] = powerupHeightOffGround[powerupType];
                        rocketControlCars[powerupInstance].position = Race.cars[index].position;
                        // Fires along the car's yaw less a hundredth of its drift amount, at 0.25
                        // per update.
                        rocketControlCars[powerupInstance].yaw = Race.cars[index].yaw - Race.cars[index].driftAmount / 100;
                        rocketControlCars[powerupInstance].sinYaw = (float)Math.Sin(rocketControlCars[powerupInstance].yaw) * 0.25f;
                        rocketControlCars[powerupInstance].cosYaw = (float)Math.Cos(rocketControlCars[powerupInstance].yaw) * 0.25f;
                        // The control car starts from the firing car's track cell.
                        rocketControlCars[powerupInstance].trackCollisionIndex = Race.cars[index].trackCollisionIndex;
                        Audio.playSoundEffect(fireRocketSound, Race.cars[index].carEngineSoundEffectInstance.Volume);
                        if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                        {
                            Race.cars[index].networkAvatar.startAnimation(UsefulStuff.random.Next(2) == 0 ?
                                Car.fireItemAnimationLeft : Car.fireItemAnimationRight, 5,
                                Avatar.AvatarAnimationType.PlayImmediately);
                        }
                        else
                        {
                            Race.cars[index].avatar.startAnimation(UsefulStuff.random.Next(2) == 0 ?
                                Car.fireItemAnimationLeft : Car.fireItemAnimationRight, 5,
                                Avatar.AvatarAnimationType.PlayImmediately);
                        }
                    }
                    else
                    {
                        powerupInitialHeight[powerupType, powerupInstance] = hoveringPowerupYOffset.Y + hoverHeight.Y;
                        powerupTargetHeight[powerupType, powerupInstance] = powerupHeightOffGround[powerupType];
                        // The bomb ignores the car's facing and rolls along the track heading at
                        // the car's current cell, starting at 0.3 per update with its steering
                        // reset.
                        bombControlCars[powerupInstance].position = Race.cars[index].position;
                        bombControlCars[powerupInstance].yaw = Race.reverseMode ?
                            TrackConstants.trackAnglesActualReverse[Race.track][Race.cars[index].trackCollisionIndex / TrackConstants.collisionStride] :
                            TrackConstants.trackAnglesActual[Race.track][Race.cars[index].trackCollisionIndex / TrackConstants.collisionStride];
                        bombControlCars[powerupInstance].sinYaw = (float)Math.Sin(bombControlCars[powerupInstance].yaw) * 0.3f;
                        bombControlCars[powerupInstance].cosYaw = (float)Math.Cos(bombControlCars[powerupInstance].yaw) * 0.3f;
                        bombControlCars[powerupInstance].trackCollisionIndex = Race.cars[index].trackCollisionIndex;
                        bombControlCars[powerupInstance].frontWheelYaw = 0;
                        if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                        {
                            Race.cars[index].networkAvatar.startAnimation(UsefulStuff.random.Next(2) == 0 ?
                                Car.fireItemAnimationLeft : Car.fireItemAnimationRight, 5,
                                Avatar.AvatarAnimationType.PlayImmediately);
                        }
                        else
                        {
                            Race.cars[index].avatar.startAnimation(UsefulStuff.random.Next(2) == 0 ?
                                Car.fireItemAnimationLeft : Car.fireItemAnimationRight, 5,
                                Avatar.AvatarAnimationType.PlayImmediately);
                        }
                    }
                    break;
                //default: hovering powerup deployed - Mine, Question Mark or Shield
                default:
                    // Mine, QuestionMark and Shield use absolute heights: from car Y plus the
                    // hover offset and bob, down to car Y plus the resting offset.
                    powerupInitialHeight[powerupType, powerupInstance] = Race.cars[index].position.Y + hoveringPowerupYOffset.Y + hoverHeight.Y;
                    powerupTargetHeight[powerupType, powerupInstance] = Race.cars[index].position.Y + powerupHeightOffGround[powerupType];
                    powerupsState[powerupType, powerupInstance] = 1;
                    // The hit position is the car's position; the drawn centre keeps the X and Z
                    // it had while held.
                    powerupPositions[powerupType, powerupInstance] = Race.cars[index].position;

                    if (ZBufferArray[powerupType])
                    {
                        for (int i = powerupVertexOffsets[powerupType, powerupInstance]; i < powerupVertexOffsets[powerupType, powerupInstance + 1]; i++)
                        {
                            powerupVerticesZBuffer[i].attributes.Y = 2;
                        }
                    }
                    else
                    {
                        for (int i = powerupVertexOffsets[powerupType, powerupInstance]; i < powerupVertexOffsets[powerupType, powerupInstance + 1]; i++)
                        {
                            powerupVerticesNoZBuffer[i].attributes.Y = 2;
                        }
                    }

                    // A shield plays its own sound and switches the car's shield on; other drops
                    // play the drop sound.
                    Audio.playSoundEffect((PowerupType)powerupType == PowerupType.Shield ? shieldOnSound :
                        dropItemSound, Race.cars[index].carEngineSoundEffectInstance.Volume);
                    if ((PowerupType)powerupType == PowerupType.Shield)
                    {
                        Race.cars[index].activateShield();
                    }
                    else
                    {
                        // Records which side of the track the car was on when it dropped the item.
                        powerupOnRightSideOfTrack[powerupType, powerupInstance] = Race.cars[index].onRightSideOfTrack;
                        if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                        {
                            Race.cars[index].networkAvatar.startAnimation(UsefulStuff.random.Next(2) == 0 ? Car.
                                dropItemLeftAnimation : Car.dropItemRightAnimation, 10,
                                Avatar.AvatarAnimationType.PlayImmediately);
                        }
                        else
                        {
                            Race.cars[index].avatar.startAnimation(UsefulStuff.random.Next(2) == 0 ? Car.
                                dropItemLeftAnimation : Car.dropItemRightAnimation, 10,
                                Avatar.AvatarAnimationType.PlayImmediately);
                        }
                    }
                    break;
            }

            // Action 2 carries no payload: receivers deploy whatever the sender's car currently
            // holds. Only cars that are not network players broadcast, so a deploy replayed for a
            // NetworkPlayer car is not sent again.
            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive
                && Race.cars[index].carType != Car.CarType.NetworkPlayer)
            {
                //send data telling other players to deploy the instance of the powerup selected.
                Network.packetWriter.Write((byte)Network.PacketTypes.CarPowerupChangeState);
                Network.packetWriter.Write((byte)2);
                Network.sendData(Microsoft.Xna.Framework.Net.SendDataOptions.InOrder);
            }
        }

        /// <summary>
        /// Applies the effect of a Mine, QuestionMark, Rocket or Bomb hit on carIndex. sourceCar is
        /// the item's owner and powerupAge its state at impact; other types do nothing here.
        /// </summary>
        private static void collideWithPowerup(int powerupType, int carIndex, Vector3 position, int sourceCar, int powerupAge)
        {
            // Raises the effect point slightly above the item's stored position.
            position.Y += 0.125f;
            switch ((PowerupType)powerupType)
            {
                case PowerupType.Mine:
                case PowerupType.Rocket:
                case PowerupType.Bomb:
                    if (powerupType == ((int)PowerupType.Bomb))
                    {
                        for (int i = 0; i < 10; i++)
                        {
                            ParticleEngine3D.addParticle(explosionParticle, position, 0.2f, 0.1f, 0.2f, 1.75f, -1, Vector3.Zero);
                        }
                        playSoundEffectAtRemoteVolume(explosionSound, position, 2f);
                    }
                    else
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            ParticleEngine3D.addParticle(explosionParticle, position, 0.005f, 0.005f, 0.005f, 1f, -1, Vector3.Zero);
                        }
                        Audio.playSoundEffect(explosionSound, Race.cars[carIndex].carEngineSoundEffectInstance.Volume);
                    }
                    Race.cars[carIndex].takeHit();
                    // The owner celebrates a rocket hit on another car at any age, but a mine or
                    // bomb hit only within 120 states of deployment.
                    if (((powerupType == (int)PowerupType.Rocket) || (powerupType != (int)PowerupType.Rocket && powerupAge <= 120)) && carIndex != sourceCar)
                    {
                        Race.cars[sourceCar].celebrateMineOrQuestionMarkOrRocketHit();
                    }
                    break;
                case PowerupType.QuestionMark:
                    // A car already under the question-mark effect is not affected again. A
                    // shielded car loses its shield instead of getting the 120-frame effect.
                    if (Race.cars[carIndex].questionMarkEffect == 0)
                    {
                        if (Race.cars[carIndex].shielded)
                        {
                            loseShield(carIndex);
                        }
                        else
                        {
                            Race.cars[carIndex].questionMarkEffect = 120;
                            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                            {
                                Race.cars[carIndex].networkAvatar.startAnimation(Car.questionMarkEffectAnimation,
                                    10, Avatar.AvatarAnimationType.PlayImmediately);
                            }
                            else
                            {
                                Race.cars[carIndex].avatar.startAnimation(Car.questionMarkEffectAnimation,
                                    10, Avatar.AvatarAnimationType.PlayImmediately);
                            }
                        }
                    }
                    Audio.playSoundEffect(questionMarkSound, Race.cars[carIndex].carEngineSoundEffectInstance.Volume);
                    // The sound always plays; the owner celebrates only a hit on another car
                    // within 120 states.
                    if (carIndex != sourceCar && powerupAge <= 120)
                    {
                        Race.cars[sourceCar].celebrateMineOrQuestionMarkOrRocketHit();
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets the nearest volume amount based on any players.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="multiplier">The multiplier.</param>
        /// <returns>The volume</returns>
        static float getRemoteVolume(Vector3 position, float multiplier)
        {
            // Sums, over the active cameras, max(0, min(1, (1.6m − ln d) / 3.2m)) for the distance
            // d from the local car, then clamps the sum to 1. For m = 2 a distance of 1 gives 0.5,
            // and the volume reaches 0 from about 24.5 units (e^3.2). In network play every term
            // uses the local gamer's car.
            float volumeToPlaySoundAt = 0;
            for (int i = 0; i < Camera.activeCameras; i++)
            {
                volumeToPlaySoundAt += (float)Math.Max(Math.Min((multiplier * 1.6 - Math.Log(Vector3.Distance(
                    Race.cars[Tournament.tournamentType == Tournament.TournamentType.XBoxLive ? Network.getNetworkGamerIndex(true) : i].position, position))) / (multiplier * 3.2), 1), 0);
            }
            return (MathHelper.Clamp(volumeToPlaySoundAt, 0, 1));
        }

        /// <summary>
        /// Plays the sound effect at remote volume.
        /// </summary>
        /// <param name="soundEffect">The sound effect.</param>
        /// <param name="position">The position.</param>
        /// <param name="multiplier">The multiplier.</param>
        static void playSoundEffectAtRemoteVolume(SoundEffect soundEffect, Vector3 position, float multiplier)
        {
            // Sounds that would be silent are not started at all.
            float volume = getRemoteVolume(position, multiplier);
            if (volume > 0)
            {
                Audio.playSoundEffect(soundEffect, Math.Min(volume, 1));
            }
        }

        /// <summary>
        /// Moves any item carIndex holds above it (state 0) straight into the fade; items already
        /// launched or dropped are unaffected.
        /// </summary>
        public static void destroyHoveringPowerupForCar(int carIndex)
        {
            for (int i = 0; i < powerupTypes; i++)
            {
                if (powerupHasModel[i])
                {
                    for (int j = 0; j < maxPowerupsOfOneType; j++)
                    {
                        if (powerupsParentCars[i, j] == carIndex && powerupsState[i, j] == 0)
                        {
                            powerupsState[i, j] = powerupLifeFrames + 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends carIndex's deployed shield: it starts fading and the car is unshielded, with sound
        /// and animation. A held shield (state 0) or one already fading is left as it is.
        /// </summary>
        public static void loseShield(int carIndex)
        {
            for (int i = 0; i < maxPowerupsOfOneType; i++)
            {
                if (powerupsParentCars[(int)PowerupType.Shield, i] == carIndex && powerupsState[(int)PowerupType.Shield, i] > 0 &&
                    powerupsState[(int)PowerupType.Shield, i] <= powerupLifeFrames)
                {
                    powerupsState[(int)PowerupType.Shield, i] = powerupLifeFrames + 1;
                    Race.cars[carIndex].shielded = false;
                    Audio.playSoundEffect(shieldOffSound, Race.cars[carIndex].carEngineSoundEffectInstance.Volume);
                    if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                    {
                        Race.cars[carIndex].networkAvatar.startAnimation(Car.avatarLoseShieldAnimation, 15, Avatar.AvatarAnimationType.PlayImmediately);
                    }
                    else
                    {
                        Race.cars[carIndex].avatar.startAnimation(Car.avatarLoseShieldAnimation, 15, Avatar.AvatarAnimationType.PlayImmediately);
                    }
                }
            }
        }

        /// <summary>
        /// Reader for CarPowerupChangeState packets; packets with senderIndex -1 are ignored.
        /// Action 0: another player took a box (box index or 255, then a type locked here for 120
        /// updates). Action 1: assign the given type to the sender's car. Action 2: the sender's
        /// car deploys what it holds.
        /// </summary>
        static void networkCarPowerupChangeState(Microsoft.Xna.Framework.Net.PacketReader packetReader, int senderIndex)
        {
            if (senderIndex == -1)
            {
                return;
            }

            byte actionType = packetReader.ReadByte();
            if (actionType == 0)
            {
                //deploy item box - and assign the upcoming powerup to this player
                byte networkPowerupBoxInstance = packetReader.ReadByte();
                // The box is marked taken only if it is still available on this machine.
                if (networkPowerupBoxInstance != 255 && powerupBoxesState[networkPowerupBoxInstance] == 0)
                {
                    powerupBoxesState[networkPowerupBoxInstance] = 1;
                    if (Race.cars[senderIndex].carEngineSoundEffectInstance.Volume > 0)
                    {
                        Audio.playSoundEffect(powerupSound, Race.cars[senderIndex].carEngineSoundEffectInstance.Volume);
                    }
                }
                // The type byte is read even when the box byte was 255 or the box was already
                // taken, so the rest of the packet stays aligned.
                int chosenPowerupType = packetReader.ReadByte();
                // Model-less types are never locked, since they use no slot.
                if (powerupHasModel[chosenPowerupType])
                {
                    lockedNetworkPowerups[chosenPowerupType] = 120;
                }
            }
            else if (actionType == 1)
            {
                //assign powerup
                assignPowerup(senderIndex, packetReader.ReadByte());
            }
            else if (actionType == 2)
            {
                //deploy powerup - Eg. keys up for shield, missiles, mines, question marks
                deployPowerup(senderIndex);
            }
        }

        /// <summary>
        /// Picks at random among SpeedBoost, Lightning, Invisibility and Forcefield, skipping any
        /// the car already has active. Lightning is never excluded, so the loop always ends.
        /// </summary>
        static int randomPowerupWithNoModel(int carIndex)
        {
            int powerupType;
            while (true)
            {
                powerupType = UsefulStuff.random.Next(powerupTypes);
                if (!powerupHasModel[powerupType] && !(Race.cars[carIndex].shielded &&
                    powerupType == (int)PowerupType.Shield) && (Race.cars[carIndex].forcefieldEffect <= 0 ||
                    powerupType != (int)PowerupType.Forcefield) && (Race.cars[carIndex].invisibilityEffect <= 0 ||
                    powerupType != (int)PowerupType.Invisibility))
                {
                    break;
                }
            }
            return (powerupType);
        }
    }
}
