/*
 * Runs the game loop around a set of components. The first Update starts a background thread that
 * builds and registers most components while the main thread keeps updating and drawing a loading
 * screen, and gameState moves from FirstLoad to LoadingContent to TitleScreen. Each frame Draw
 * calls base.Draw several times, setting the static drawPass and currentCameraShadow so components
 * know which pass and camera they serve. Components is locked around every Update, Draw and
 * addition, because the loading thread adds to it while the main thread enumerates it. Delegates
 * registered statically run when the game exits.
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
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace AvatarGrandPrix2
{
	public class Game1 : Microsoft.Xna.Framework.Game
	{
		public enum GameState
		{
			FirstLoad,
			LoadingContent,
			TitleScreen,
			InGame
		}

		public enum DrawPasses
		{
			CreateShadows,
			_3DPass,
			RenderShadows,
			Final3D,
			_2DPass
		}

		/// <summary>
		/// Sized by the maxCameras constant declared below, which is fine because constants are
		/// fixed at compile time; LoadContent fills every slot.
		/// </summary>
		public static Camera[] cameras = new Camera[maxCameras];
		/// <summary>
		/// Read as a fraction where 1 fills the loading bar, e.g. 0.25 draws 160 of its 640 pixels
		/// and shows "25%".
		/// </summary>
		public static float loadProgress = 0;
		public static GameState gameState = GameState.FirstLoad;
		/// <summary>
		/// Incremented once per Update call; the loading screen uses it to animate its dots.
		/// </summary>
		public static long globalAnimationLoopCounter = 0;
		public const int maxCameras = 4;
		public const int max3DParticles = 500;
		public const string storageContainerName = "Avatar Grand Prix 2";
		public const int SW = 1280;
		public const int SH = 720;
		GraphicsDeviceManager graphics;
		public static SpriteBatch spriteBatch;
		static Thread loadContentThread;
		public static Input input;
		public static Message message;
		/// <summary>
		/// Components read this during each base.Draw call in Draw to decide what to render in that
		/// pass.
		/// </summary>
		public static DrawPasses drawPass = DrawPasses.CreateShadows;
		/// <summary>
		/// Index of the camera whose shadows the current CreateShadows or RenderShadows pass is
		/// handling.
		/// </summary>
		public static int currentCameraShadow = 0;
		public static Texture2D whiteScreen;
		static Texture2D loadProgressBorder;
		static Texture2D loadProgressBar;

		public delegate void OnExitDelegateFunction();

		/// <summary>
		/// Invoked in registration order by OnExiting.
		/// </summary>
		static List<OnExitDelegateFunction> onExitDelegateFunctions = new List<OnExitDelegateFunction>();

		public Game1()
		{
			graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";
			Components.Add(new GamerServicesComponent(this));
			VirtualGamePads.Connect(this);

			graphics.PreferredBackBufferWidth = SW;
			graphics.PreferredBackBufferHeight = SH;
		}

		protected override void Initialize()
		{
			// base.Initialize initialises the registered components and calls LoadContent.
			base.Initialize();

			Guide.NotificationPosition = NotificationPosition.TopCenter;
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
			whiteScreen = Content.Load<Texture2D>("images\\fixed\\whitescreen");
			loadProgressBorder = Content.Load<Texture2D>("images\\fixed\\loadprogressborder");
			loadProgressBar = Content.Load<Texture2D>("images\\fixed\\loadprogressbar");
			Storage.loadStorageDiskIconAndSetExitDelegate();
			Components.Add(new Input(this));
			Text.load();
			Components.Add(new Message(this));

			// One Camera per slot, each given its index and registered as a component.
			for (int i = 0; i < cameras.Length; i++)
			{
				cameras[i] = new Camera(this, i);
				Components.Add(cameras[i]);
			}
			Components.Add(new GameModelManager(this, SW, SH));
			Components.Add(new ParticleEngine3D(this, Content.Load<Texture2D>("images\\particles")));

			// The TitleScreen callbacks are static methods, so they can be passed here before the
			// TitleScreen component itself is created on the loading thread.
			Components.Add(new Network(this, TimeSpan.Zero, 0, "The online tournament will begin when the game has loaded!", 1, -999999, 72, Color.CornflowerBlue, 36,
				TitleScreen.prepareForNetworkInvite, TitleScreen.successfullyJoinedGameViaInvite, TitleScreen.failedToJoinNetworkGameViaInvite, TitleScreen.gamerJoinedNetworkGame,
				TitleScreen.gamerLeftNetworkGame, true, true, true));
		}

		protected override void Update(GameTime gameTime)
		{
			globalAnimationLoopCounter++;
			// The state changes before the thread starts, so the loader is launched once.
			if (gameState == GameState.FirstLoad)
			{
				gameState = GameState.LoadingContent;
				loadContentThread = new Thread(loadContentInThread);
				loadContentThread.Start();
			}
			else if (gameState == GameState.LoadingContent)
			{
				// Gives the loading thread processor time while the main thread keeps the loading
				// screen running.
				Thread.Sleep(1);
			}

			lock (Components)
				base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Black, 1.0f, 0);
			GraphicsDevice.BlendState = BlendState.AlphaBlend;
			GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
			// Switches which winding order is culled when mirrorMode is set.
			GraphicsDevice.RasterizerState = GameModelManager.mirrorMode ? RasterizerState.CullClockwise : RasterizerState.CullCounterClockwise;

			drawPass = DrawPasses.CreateShadows;
			// With one shadow target per camera this pass runs once per active camera, e.g. three
			// times for three cameras; otherwise it runs once with currentCameraShadow at 0.
			for (int i = 0; i < (GameModelManager.shadowRenderTargetType == GameModelManager.ShadowRenderTargetType.OnePerCamera ? Camera.activeCameras : 1); i++)
			{
				currentCameraShadow = i;
				lock (Components)
					base.Draw(gameTime);
			}

			drawPass = DrawPasses._3DPass;
			lock (Components)
				base.Draw(gameTime);

			// Shadows are rendered with depth testing but without depth writes.
			GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
			drawPass = DrawPasses.RenderShadows;
			for (int i = 0; i < Camera.activeCameras; i++)
			{
				currentCameraShadow = i;
				lock (Components)
					base.Draw(gameTime);
			}

			// Sampler state is set again before Final3D, after the shadow passes have run.
			GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
			drawPass = DrawPasses.Final3D;
			lock (Components)
				base.Draw(gameTime);

			// The full-screen viewport is restored so 2D drawing covers the whole back buffer
			// rather than one camera's area.
			GraphicsDevice.Viewport = Camera.fullScreenViewport;
			spriteBatch.Begin();

			// The loading screen is drawn in the same sprite batch, before the components' 2D
			// pass.
			if (gameState == GameState.LoadingContent)
			{
				drawLoadingContent();
			}

			drawPass = DrawPasses._2DPass;
			lock (Components)
				base.Draw(gameTime);

			spriteBatch.End();
		}

		public void loadContentInThread()
		{
			Thread.CurrentThread.SetProcessorAffinity(5);

			// Track constants are initialised before any of the components below are created.
			TrackConstants.initialiseTrackConstants(this);
			addComponent(this, new Tournament(this));
			addComponent(this, new DrawCars(this));
			addComponent(this, new Skid(this));
			addComponent(this, new Powerups(this));
			addComponent(this, new Intro(this));
			addComponent(this, new TitleScreen(this));
			addComponent(this, new GhostCar(this));
			addComponent(this, new Race(this));
			addComponent(this, new TestDrive(this));
			addComponent(this, new Podium(this));
			GC.Collect();
			// Set last, from this thread, so the title screen state is entered only after every
			// component above has been added.
			gameState = GameState.TitleScreen;
		}

		// The loading thread adds components while the game thread updates and draws them
		public static void addComponent(Game game, IGameComponent component)
		{
			lock (game.Components)
				game.Components.Add(component);
		}

		void drawLoadingContent()
		{
			// counter / 25 % 4 cycles 0 to 3 every 25 updates, padding "LOADING" to 7 to 10
			// characters with 0 to 3 dots; centring on the width of "LOADING.." keeps the text
			// from shifting as dots change.
			Text.drawText("LOADING".PadRight(((int)(globalAnimationLoopCounter / 25 % 4)) + 7, '.'), 2, 640 - ((int)(Text.fonts[2].MeasureString("LOADING..").X / 2)), -1000035);
			// The source rectangle crops the bar to loadProgress times its 640-pixel width.
			spriteBatch.Draw(loadProgressBar, new Vector2(320, 384), new Rectangle(0, 0, (int)(loadProgress * 640), 25), Color.White);
			spriteBatch.Draw(loadProgressBorder, new Vector2(320, 384), Color.White);
			Text.drawText((int)(loadProgress * 100) + "%", 0, -999999, 410);

			spriteBatch.Draw(Storage.diskImage, Storage.diskIconPosition, Color.White);
		}

		public static void addOnExitingDelegateFunction(OnExitDelegateFunction onExitDelegateFunction)
		{
			// Nothing checks for duplicates, so a delegate added twice runs twice.
			onExitDelegateFunctions.Add(onExitDelegateFunction);
		}

		protected override void OnExiting(object sender, System.EventArgs args)
		{
			for (int i = 0; i < onExitDelegateFunctions.Count; i++)
			{
				onExitDelegateFunctions[i]();
			}
			base.OnExiting(sender, args);
		}
	}
}
