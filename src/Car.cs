using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace AvatarGrandPrix2 {
	public partial class Car : DrawableGameComponent {
		// Various constants
		const float acceleration = 0.00125f;
		const float deceleration = 0.995f;
		const float brakingDeceleration = 0.002f;
		/// <summary>
		/// Reverse is a negative speed, while the forward limits in terminalVelocity are all
		/// positive.
		/// </summary>
		const float terminalReverseVelocity = -0.02f;
		const float maximumTurningAmount = 0.0225f;
		const float wheelHeight = 0.051f;
		const float kerbWidth = 0.1f;
		const float kerbRatio = 0.3f;
		/// <summary>
		/// This equals Pi / 30 (6 degrees). The spin value below is exactly twice it, Pi / 15 (12
		/// degrees).
		/// </summary>
		const float carHitOrientationFrameChange = 0.10471976f;
		const float carSpinOrientationFrameChange = 0.20943952f;
		const float CPUOffLineRange = 0.1f;
		const float CPUOffLineRandomChange = 0.005f;
		/// <summary>
		/// Pi / 8 is 22.5 degrees, one sixteenth of 2 Pi, and 3 Pi / 4 is 135 degrees, three
		/// eighths of 2 Pi.
		/// </summary>
		const float sixteenthTurn = MathHelper.Pi / 8;
		const float threeEighthsTurn = MathHelper.Pi * 3 / 4;

		// Different car speeds
		public static readonly float[] terminalVelocity = { 0.04f, 0.05f, 0.06f };
		
		/// <summary>
		/// This is built from the wheelHeight constant, so raising the wheels also shifts this
		/// translation along with the skid vertices.
		/// </summary>
		static readonly Matrix wheelHeightMatrix = Matrix.CreateTranslation(0, wheelHeight, 0);

		// Vector2s marking the offset of the wheels from the centre of the car
		static readonly Vector2 frontLeftWheelOffset = new Vector2(0.26153712f, 0.40334466f);
		/// <summary>
		/// Front-right X is not the exact negation of front-left X, so axleTrack is slightly less
		/// than twice 0.26153712. The front wheels sit 0.403 ahead and the back wheels 0.347
		/// behind, so the car's centre is not midway between the axles.
		/// </summary>
		static readonly Vector2 frontRightWheelOffset = new Vector2(-0.26153708f, 0.40334466f);
		static readonly Vector2 backLeftWheelOffset = new Vector2(0.26289639f, -0.34674051f);
		static readonly Vector2 backRightWheelOffset = new Vector2(-0.26289639f, -0.34674051f);

		// Matrices for offsetting and returning the matrix of a wheel
		static readonly Matrix[] wheelOffsetMatrices = new Matrix[] { Matrix.CreateTranslation(new Vector3(frontLeftWheelOffset.X, 0, frontLeftWheelOffset.Y)),
																Matrix.CreateTranslation(new Vector3(frontRightWheelOffset.X, 0, frontRightWheelOffset.Y)),
																Matrix.CreateTranslation(new Vector3(backLeftWheelOffset.X, 0, backLeftWheelOffset.Y)),
																Matrix.CreateTranslation(new Vector3(backRightWheelOffset.X, 0, backRightWheelOffset.Y)) };

		// Distance between the front and back wheels and between the left and right wheels
		static readonly float wheelBase = frontLeftWheelOffset.Y - backLeftWheelOffset.Y;
		/// <summary>
		/// Static initialisers run in textual order, so wheelBase and axleTrack must stay below the
		/// wheel offsets they read, or they would read zero vectors. Here wheelBase = 0.40334466 +
		/// 0.34674051 = 0.75008517 and axleTrack = 0.26153712 + 0.26153708 = 0.5230742.
		/// </summary>
		static readonly float axleTrack = frontLeftWheelOffset.X - frontRightWheelOffset.X;
		
		// These define the vertices of skidmarks relative to the wheel position
		static readonly Matrix leftSkidVertexRelativeToWheel = Matrix.CreateTranslation(-0.2134f, -wheelHeight - 0.001f, -0.2866f);
		/// <summary>
		/// Like the left skid vertex, Y is -wheelHeight - 0.001. This cancels the wheel's raise and
		/// sits a further 0.001 lower, so changing wheelHeight moves the skid vertices with it.
		/// </summary>
		static readonly Matrix rightSkidVertexRelativeToWheel = Matrix.CreateTranslation(0.2071f, -wheelHeight - 0.001f, 0.2971f);

		// These define the centres of onscreen objects
		public static readonly Vector2 racePositionCentre = new Vector2(30, 28);
		/// <summary>
		/// There are eight entries. Entries 0 and 5 to 7 are white, so only indices 1 to 4 get a
		/// colour of their own.
		/// </summary>
		public static readonly Color[] racePositionColours = new Color[] { Color.White, new Color(205, 147, 79), new Color(168, 168, 168), new Color(251, 219, 0), new Color(137, 167, 237), Color.White, Color.White, Color.White };
		
		// These define the positions of offscreen objects (ie shadows)
		public static readonly Matrix offScreenMatrix = Matrix.CreateTranslation(1000, 0, 0);
		/// <summary>
		/// XNA matrices apply left to right, so the scale happens first, then the Y, Z and X
		/// rotations in that order. Reordering the factors gives a different orientation.
		/// </summary>
		public static readonly Matrix steeringWheelOffset = Matrix.CreateScale(0.0065f) * Matrix.CreateRotationY(-0.2f) * Matrix.CreateRotationZ(MathHelper.PiOver2 / -4) * Matrix.CreateRotationX(-0.4f);

		// These define the variables related to the question mark effect (the lights surrounding the top bit) during a spin
		static readonly Vector2[][] questionMarkEffectOffset = { new Vector2[] { new Vector2(0.6f, 0.1f), new Vector2(0.5f, 0.1f), new Vector2(0.45f, 0.1f), new Vector2(0.34f, 0.1f), new Vector2(0.25f, -0.1f), new Vector2(0.15f, -0.15f), new Vector2(0.0f, -0.18f), new Vector2(-0.07f, -0.2f), new Vector2(-0.2f, -0.15f), new Vector2(-0.28f, -0.1f), new Vector2(-0.38f, 0.05f), new Vector2(-0.52f, 0.2f) },
			new Vector2[] { new Vector2(0.6f, 0.35f), new Vector2(0.35f, 0.3f), new Vector2(0.15f, 0.3f), new Vector2(-0.13f, 0.32f), new Vector2(-0.3f, 0.3f), new Vector2(-0.45f, 0.2f), new Vector2(-0.52f, -0.05f), new Vector2(-0.45f, -0.25f), new Vector2(-0.2f, -0.37f), new Vector2(0.1f, -0.35f), new Vector2(0.3f, -0.32f), new Vector2(0.52f, -0.1f) },
			new Vector2[] { new Vector2(0.6f, 0.6f), new Vector2(0.45f, 0.55f), new Vector2(0.3f, 0.55f), new Vector2(-0.1f, 0.5f), new Vector2(-0.3f, 0.5f), new Vector2(-0.55f, 0.5f), new Vector2(-0.55f, -0.25f), new Vector2(-0.49f, -0.5f), new Vector2(-0.3f, -0.55f), new Vector2(0, -0.64f), new Vector2(0.3f, -0.55f), new Vector2(0.55f, -0.45f) },
			new Vector2[] { new Vector2(0.6f, 0.75f), new Vector2(0.45f, 0.95f), new Vector2(0.05f, 0.85f), new Vector2(-0.15f, 0.8f), new Vector2(-0.35f, 0.85f), new Vector2(-0.55f, 0.95f), new Vector2(-0.6f, 0.75f), new Vector2(-0.6f, 0.5f), new Vector2(-0.55f, 0.1f), new Vector2(-0.55f, -0.4f), new Vector2(-0.4f, -0.85f), new Vector2(0, -0.95f) } };
		/// <summary>
		/// There is one scale per row of questionMarkEffectOffset, and each of those four rows
		/// holds twelve points. Adding a row there needs a matching scale here.
		/// </summary>
		static readonly Vector2[] questionMarkEffectScale = { new Vector2(0.75f, 0.05f), new Vector2(0.75f, 0.015f), new Vector2(1.3f, 0.05f), new Vector2(1.3f, 0.03f) };
		
		// These define the relative positions of the centre of the car in 
		// all four camera positions. The target offset defines where the center
		// of the screen points to with the camera facing the direction
		// of the car.
		public static readonly Vector3[] cameraTargetOffset = { new Vector3(0, -1, -1.95f), new Vector3(0, -1.6f, -2), new Vector3(0, -0.88f, -1.8f), new Vector3(0, -1, -2) };
		/// <summary>
		/// These two arrays and cameraTargetOffset each hold one entry per camera position and must
		/// all stay four long. A camera index valid for one array has to be valid for the others.
		/// </summary>
		public static readonly float[] cameraPositionXZMultiplier = { -0.3f, -6.5f, -0.25f, -4.6f };
		public static readonly float[] cameraPositionYOffset = { 1.2f, -0.5f, 1.5f, -0.4f };

		// These define variables related to the powerup icons that are displayed on screen
		static readonly Vector2 powerupIconCentre = new Vector2(32, 31);

		// These define variables related to the avatar animations
		static readonly Vector3 fixedAvatarCarOffset = new Vector3(0, MathHelper.PiOver2 / -3, 0);

		// Avatar reaction animations for each of the three stages of the race
		public static readonly int[][] avatarRaceReaction = { new int[] { 0 }, new int[] { 0, 2 }, new int[] { 0, 1, 2 }, new int[] { 0, 0, 1, 2 }, new int[] { 0, 0, 1, 2, 2 }, new int[] { 0, 0, 0, 1, 2, 2 }, new int[] { 0, 0, 0, 1, 1, 2, 2 }, new int[] { 0, 0, 0, 1, 1, 2, 2, 2 } };
		
		// Define the gamer tag gamer picture centre
		static readonly Vector2 gamerPictureCentre = new Vector2(38, 40);

		// Colours for the start race text
		public static readonly Color[] startRaceTextColours = { Color.Red, Color.Yellow, Color.Green, Color.Yellow, Color.Red };
		static readonly Color timeTrialSuccessTextColour = Color.Gold;
		static readonly Color timeTrialFailTextColour = Color.White;

		// Define the original lap times as strings
		static string[] originalLapTimesStrings = new string[50];

		// A static variable for the game
		static Game game;

		// All the dynamic stuff, positions, speed, wheel pitch / yaw, lap, time, etc
		public Vector3 position, lastPosition;
		public float pitch, yaw, roll;
		public Matrix world, steeringWheelWorldMatrix;
		public int originalIndex;
		public int index;

		public float speed, speedBoost;
		int framesAtMaximumTurning;
		
		public int startLineWheelspin, currentDrift;
		public float driftAmount;
		int driftFrames;

		public int trackCollisionIndex;
		public float height;
		
		int endOfRaceCounter;
		public int lap;
		public long time, completedLapsTime;
		long lastTime;
		public string timeString;
		public int racePosition;
		public bool autoDriveAfterRace;
		int lastCheckpoint;

		// Required for AI
		public long racePositionCode;
		float percentageThroughQuad;

		// Required for Wrong way detection
		bool lastMovementDrivingWrongWay;
		int drivingWrongWayCounter;
		public bool onRightSideOfTrack;

		// Distance from centre and distance from edge
		float distanceFromCentre;
		public float distanceFromEdge;
		
		// Turn stuff
		float turningAmount;
		float yawTransition;
		public float wheelPitch;
		public float frontWheelYaw;

		// Shadow car model
		static Model shadowCarModel;
		int shadowCar;

		// Font Stuff
		public static Texture2D positionImages;
		Vector2 racePositionPosition, endRacePositionPosition;
		int lapPositionX, lapPositionY, timePositionX, timePositionY, endRaceInfoX, endRaceInfoY;
		byte endRaceInfoFontSize;
		float racePositionScale, endRacePositionScale;
		public int previousRacePosition, newRacePosition, racePositionTransition;

		// Sound stuff
		public static SoundEffect carEngineSoundEffect;
		static SoundEffect carSkidSoundEffect;
		static SoundEffect forcefieldSoundEffect;
		public SoundEffectInstance carEngineSoundEffectInstance;
		public SoundEffectInstance carSkidSoundEffectInstance;
		public SoundEffectInstance forcefieldSoundEffectInstance;
		float revving;
		public int maxRevsFrame;

		// Powerup stuff
		public int powerup;
		static Texture2D powerupBox;
		static Texture2D powerupIcons;
		Vector2 powerupPosition, powerupIconPosition;
		float powerupScale;
		int powerupNameX, powerupNameY;

		// Question Mark Effect stuff
		static Texture2D questionImage;
		public int questionMarkEffect;
		static Vector3[] questionMarkEffectUpVector = new Vector3[120];

		// Magnet (Lightning) and Fireball effect stuff
		public int lightningEffect;
		public static int smokeParticle;
		static int lightningParticle, forcefieldParticle, sparkParticle, blueSparkParticle;
		public float sinYaw; // Specifically for Magnet and Fireball effects

		// Invisibility effect stuff
		public int invisibilityEffect;
		public static SoundEffect invisibilitySound;
		
		// Stuff for when another car takes a hit
		int carHit;
		float carHitPitchChange, carHitYawChange, carHitRollChange;
		public bool shielded;
		public int forcefieldEffect;

		// Car spins
		int carSpin;

		// Avatar stuff
		public Avatar avatar, networkAvatar;
		static int avatarDrivingPositionPose;
		static string[,] lapText = new string[51, 51];
		int lapFadeCounter;
		int endOfRaceLapViewTransition, endOfRaceLapView;
		int spinImmunity;
		public float CPUSpeed;
		float CPUSpeedChange, CPUSpeedMinimum;

		// Wrong way stuff
		static Texture2D wrongWayImage;
		Vector2 wrongWayPosition;
		float wrongWayScale;
		int wrongWayTextX, wrongWayTextY;
		byte wrongWayFontSize;



		// Show/hide powerup stuff
		int powerupComeOutOfScreen;
		public int brakeFrames;

		// Stuff for when avatar is driving about (including for network games)
		Matrix avatarCarOffset, networkAvatarCarOffset;
		static int avatarSteeringLeftMovement, avatarSteeringRightMovement, avatarDriftingMovement, avatarSpeedBoostingMovement;
		static int avatarCelebratingLeftAnimation, avatarCelebratingRightAnimation, avatarCelebratingLeftAndRightAnimation, avatarShieldAnimation,
			avatarCarSpinAnimation, avatarInvisibleAnimation, avatarVisibleAnimation, avatarForcefieldAnimation, avatarHeadTurningMovement,
			takeHitAnimation, thumbsUpLeftAnimation, thumbsUpRightAnimation, shrugAnimation, headBackAnimation, shakeHeadAnimation, angryAnimation;
		public static int avatarLoseShieldAnimation, avatarLightningAnimation, avatarUseMagnetAnimation, avatarMagnetEffectAnimation,
			questionMarkEffectAnimation, dropItemLeftAnimation, dropItemRightAnimation, fireItemAnimationLeft, fireItemAnimationRight;
		float speedBoostAvatarMoveHeadBack;
		public int avatarMagnetEffectAnimationDelay;
		bool onKerb;
		public float CPUOffLineAmount;
		static int[][] avatarRaceEndAnimations = new int[3][];
		static int[][] avatarRaceEndTransitionAmounts = new int[3][];

		// Fonts and other start race stuff
		float startRaceGamerPictureScale;
		Vector2 startRaceGamerPicture;
		byte startRaceGamerTagFontSize;
		int startRaceGamerTagX, startRaceGamerTagY, lapChangeCounter;

		// Variables relating to the car type and the powerup cycle
		public CarType carType;
		public int insanePowerupDelayCounter;

		// Variables relating to the avatar head turn
		float targetHeadTurn, headTurn;

		// Variables for doing the frontwheel yaw turn when spinning
		float pitchBeforeSpin;
		int afterCarSpin;

		// Determines where the mapbox is
		Vector2 mapBoxPosition;
		Viewport mapViewport;

		// Camera angle and movement transition
		public int cameraAngle;
		public Vector2 moveTransition;

		// Used for determining whether any magnets are going to affect the speed of the car in the next tick
		bool affectedByMagnet;

		// Stuff for network game
		bool networkCarSkidding, networkDataReceivedLastFrame;
		float networkDriftYaw;
		static int networkWaitingForOtherCars;
		static string[] waitingForOtherCarsToFinishText = new string[61];
		bool networkCarSpinning, networkCarTakingAHit;
		public int networkCarConnectedToNetwork;
	}
}
