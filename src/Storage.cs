/*
 * Saves and loads a set of registered data files on an XNA storage device, driven by the shared
 * storageDeviceState value. Each registered file has a filename, a data type whose fields are
 * serialized with reflection, and a pair of load and save callbacks. Update runs on the game
 * thread: it starts device selection, shows error message boxes and sends queued saves one at a
 * time. The async callbacks move the state to Loading or Saving, and two polling worker threads do
 * the file I/O and then set the state to Idle or to an error state. Draw shows a disk icon
 * whenever the state is not Idle.
 */
#region usings
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace AvatarGrandPrix2
{
	public partial class Storage : DrawableGameComponent
	{
		#region events
		/// <summary>
		/// Receives an object of the registered data type after a load; for a missing or failing
		/// file this is an instance built with a single constructor argument of true.
		/// </summary>
		public delegate void LoadFunctionDelegate(object o);
		/// <summary>
		/// Returns the object whose registered fields are read and serialized when its file is
		/// saved.
		/// </summary>
		public delegate object SaveFunctionDelegate();
		#endregion

		#region enumerators
		/// <summary>
		/// Update handles SelectStorageDevice and the three error states; the async callbacks set
		/// Loading and Saving; the worker threads turn those into Idle, LoadError or SaveError;
		/// ErrorMessageShown stops all progress until a message box response sets Idle.
		/// </summary>
		public enum StorageDeviceState { SelectStorageDevice, SelectingStorageDevice, SelectStorageDeviceError, OpeningStorageDeviceForLoad, Loading, LoadError, OpeningStorageDeviceForSave, Saving, SaveError, ErrorMessageShown, Idle };
		#endregion

		#region fields
		#region constants
		/// <summary>
		/// Works out to (1088, 584).
		/// </summary>
		public static readonly Vector2 diskIconPosition = new Vector2(1024f + 64f, 600f - 16f);
		#endregion

		#region pass-through fields
		/// <summary>
		/// The game is kept so the save thread can wait while it is not active; storageDevice is
		/// set by showSelector and used by both worker threads; a null playerIndex makes the
		/// selector and message boxes use the overloads that take no player.
		/// </summary>
		Game game;
		StorageDevice storageDevice;
		PlayerIndex? playerIndex;
		#endregion

		/// <summary>
		/// Static so it can be loaded before any Storage component exists.
		/// </summary>
		public static Texture2D diskImage;

		/// <summary>
		/// Static and shared by every Storage instance; once set it stops save, resetStorage, the
		/// work in Update and the disk icon.
		/// </summary>
		public static bool disableSaving = false;
		/// <summary>
		/// Written by the game thread, the async callbacks and both worker threads; the workers act
		/// only when it equals Loading or Saving.
		/// </summary>
		public StorageDeviceState storageDeviceState = StorageDeviceState.Idle;
		/// <summary>
		/// Static so that several Storage components draw at most one icon per frame; it is cleared
		/// at the start of each Update.
		/// </summary>
		static bool diskIconDrawnThisFrame = false;

		/// <summary>
		/// These seven lists run in parallel and are indexed by the value addFilename returns, so
		/// they must always be appended together.
		/// </summary>
		List<String> filenames = new List<string>();
		List<int> uniqueCodes = new List<int>();
		List<Type> dataTypes = new List<Type>();
		List<FieldInfo[]> structureFields = new List<FieldInfo[]>();
		List<LoadFunctionDelegate> loadFunctions = new List<LoadFunctionDelegate>();
		List<SaveFunctionDelegate> saveFunctions = new List<SaveFunctionDelegate>();
		List<int> bytesForStringLengths = new List<int>();
		/// <summary>
		/// Shared buffer: the save thread fills it before writing a file, and the load thread reads
		/// each file into it.
		/// </summary>
		byte[] dataAsByteArray;

		/// <summary>
		/// File indexes (or -1 for all files) requested while a storage operation was in progress;
		/// Update starts one each frame when the state is Idle.
		/// </summary>
		List<int> saveQueue = new List<int>();
		/// <summary>
		/// Filled by the load thread and used by the Delete Corrupted Files choice in
		/// loadErrorResponse.
		/// </summary>
		static List<String> filesThatFailedToLoad = new List<String>();
		// Used to keep track of what file is being saved, for if you cancel an error prompt and want to try again.
		static int lastFileIndexAttemptedToSave;

		/// <summary>
		/// The async results are handed from performLoad and performSave to the worker threads,
		/// which end the container open and store the container here.
		/// </summary>
		StorageContainer loadStorageContainer;
		StorageContainer saveStorageContainer;
		Thread loadThread;
		Thread saveThread;
		IAsyncResult loadIAsyncResult;
		IAsyncResult saveIAsyncResult;

		/// <summary>
		/// Both worker loops run until this is set when the game exits.
		/// </summary>
		static bool terminateThreads = false;
		#endregion

		#region initialization
		// Separate load function so that the game can load the disk icon first, without actually initializing the storage component and trying to access the storage device.
		public static void loadStorageDiskIconAndSetExitDelegate()
		{
			// Registering setTerminateThreadsFlag on exit is what lets the two worker loops end.
			diskImage = Program.game.Content.Load<Texture2D>("images\\fixed\\disk");
			Game1.addOnExitingDelegateFunction(setTerminateThreadsFlag);
		}


		/// <summary>
		/// The component starts disabled and hidden, so it neither updates nor draws until
		/// resetStorage is called.
		/// </summary>
		public Storage(Game game, PlayerIndex? playerIndex = null)
			: base(game)
		{
			this.game = game;
			this.playerIndex = playerIndex;

			Enabled = false;
			Visible = false;
			DrawOrder = 104;  // Default draw order is 16... so To help prevent the "could not finish" error due to the disk being drawn on the next frame, I upped the order of the storage component to near-last (105 - 1).

			// Both threads start before any file is registered; they only sleep and poll until the
			// state becomes Loading or Saving.
			loadThread = new Thread(new ThreadStart(loadOnSeparateThread));
			loadThread.Start();

			saveThread = new Thread(new ThreadStart(saveOnSeparateThread));
			saveThread.Start();
		}


		/// <summary>
		/// Registers one file and returns its index, 0 for the first call, 1 for the second and so
		/// on; that index is what save(int) takes. The field list is captured once here with
		/// GetFields. bytesForStringLength is how many bytes each string length prefix takes, so 2
		/// allows strings of up to 65535 UTF-8 bytes.
		/// </summary>
		public int addFilename(string filename, int uniqueCode, Type dataType,
			LoadFunctionDelegate loadFunction, SaveFunctionDelegate saveFunction, int bytesForStringLength)
		{
			filenames.Add(filename);
			uniqueCodes.Add(uniqueCode);
			dataTypes.Add(dataType);
			structureFields.Add(dataType.GetFields());
			bytesForStringLengths.Add(bytesForStringLength);
			loadFunctions.Add(loadFunction);
			saveFunctions.Add(saveFunction);

			return filenames.Count - 1;
		}
		#endregion

		#region general functions
		/// <summary>
		/// Turns the component on and asks the next Update to show the device selector; a
		/// successful selection then loads every registered file.
		/// </summary>
		public void resetStorage()
		{
			if (!disableSaving)
			{
				Enabled = true;
				Visible = true;
				storageDeviceState = StorageDeviceState.SelectStorageDevice;
			}
		}
		#endregion

		#region save
		/// <summary>
		/// -1 is the marker for saving every registered file.
		/// </summary>
		public void save()
		{
			save(-1);
		}

		/// <summary>
		/// Starts a save only when the state is Idle and queues it otherwise. The index is stored
		/// for a retry from the error box, and it is passed as the async state that the save thread
		/// reads back. If no device was ever selected, storageDevice is null, the call throws, and
		/// the state becomes SaveError.
		/// </summary>
		public void save(int fileIndex)
		{
			if (disableSaving) return;

			if (storageDeviceState == StorageDeviceState.Idle)
			{
				lastFileIndexAttemptedToSave = fileIndex;
				storageDeviceState = StorageDeviceState.OpeningStorageDeviceForSave;
				try
				{
					storageDevice.BeginOpenContainer("Avatar Grand Prix 2", performSave, fileIndex);
				}
				catch
				{
					storageDeviceState = StorageDeviceState.SaveError;
				}
			}
			else
			{
				// Add save to queue if we are already doing a save operation...
				saveQueue.Add(fileIndex);
			}
		}
		#endregion

		#region async functions
		/// <summary>
		/// Runs when the container open finishes; storing the result before setting Saving lets the
		/// save thread call EndOpenContainer once it sees the new state.
		/// </summary>
		void performSave(IAsyncResult result)
		{
			saveIAsyncResult = result;
			storageDeviceState = StorageDeviceState.Saving;
		}


		/// <summary>
		/// Same as performSave but for loading; setting Loading is what wakes the load thread.
		/// </summary>
		void performLoad(IAsyncResult result)
		{
			loadIAsyncResult = result;
			storageDeviceState = StorageDeviceState.Loading;
		}
		#endregion

		#region update / draw
		/// <summary>
		/// Advances the storage state machine by at most one step per frame, on the game thread.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			diskIconDrawnThisFrame = false;

			// Nothing moves forward while the Guide is visible, saving is disabled or content is
			// still loading; the flag above is still cleared.
			if (Guide.IsVisible || disableSaving || Game1.gameState == Game1.GameState.LoadingContent)
			{
				base.Update(gameTime);
				return;
			}

			if (storageDeviceState == StorageDeviceState.SelectStorageDevice)
			{
				// Set before showing the selector so later frames do not open it again while it is
				// up.
				storageDeviceState = StorageDeviceState.SelectingStorageDevice;
				try
				{
					if (playerIndex == null)
					{
						StorageDevice.BeginShowSelector(showSelector, null);
					}
					else
					{
						StorageDevice.BeginShowSelector(playerIndex.Value, showSelector, null);
					}
				}
				catch
				{
					storageDeviceState = StorageDeviceState.SelectStorageDevice; // A sign in is probably in progress... try again.
				}
			}
			else
			{
				#region storage device select or load/save error
				// In each error branch the state moves to ErrorMessageShown first, so the box is
				// shown only once; if showing it throws, the error state is restored and the next
				// frame tries again.
				if (storageDeviceState == StorageDeviceState.SelectStorageDeviceError)
				{
					storageDeviceState = StorageDeviceState.ErrorMessageShown;
					const string title = "Failed to Select a Storage Device";
					const string message = "There was a problem selecting the storage device to save the game data.";
					string[] buttons = new string[] { "Reselect Storage Device", "Disable Saving" };

					try
					{
						if (playerIndex == null)
						{
							Guide.BeginShowMessageBox(title, message, buttons, 0, MessageBoxIcon.Error, storageDeviceErrorResponse, null);
						}
						else
						{
							Guide.BeginShowMessageBox(playerIndex.Value, title, message, buttons, 0, MessageBoxIcon.Error, storageDeviceErrorResponse, null);
						}
					}
					catch
					{
						storageDeviceState = StorageDeviceState.SelectStorageDeviceError; // A sign in is probably in progress... try again.
					}
				}
				else if (storageDeviceState == StorageDeviceState.LoadError)
				{
					storageDeviceState = StorageDeviceState.ErrorMessageShown;
					const string title = "Failed to Load Game Data";
					const string message = "There was a problem loading the game data. This could occur if you removed the storage device after selecting it, or the data has somehow become corrupted.";
					// Button indexes 0, 1 and 2 are handled by loadErrorResponse as reselect,
					// disable and delete.
					string[] buttons = new string[] { "Reselect Storage Device", "Disable Saving", "Delete Corrupted Files" };

					try
					{
						if (playerIndex == null)
						{
							Guide.BeginShowMessageBox(title, message, buttons, 0, MessageBoxIcon.Error, loadErrorResponse, null);
						}
						else
						{
							Guide.BeginShowMessageBox(playerIndex.Value, title, message, buttons, 0, MessageBoxIcon.Error, loadErrorResponse, null);
						}
					}
					catch
					{
						storageDeviceState = StorageDeviceState.LoadError; // A sign in is probably in progress... try again.
					}
				}
				else if (storageDeviceState == StorageDeviceState.SaveError)
				{
					storageDeviceState = StorageDeviceState.ErrorMessageShown;
					const string title = "Failed to Save Game Data";
					const string message = "There was a problem saving the game data. This could occur if you signed out or removed a storage device.";
					string[] buttons = new string[] { "Retry Save", "Disable Saving" };

					try
					{
						// The save error box is always shown with the overload that takes no
						// player index.
						Guide.BeginShowMessageBox(title, message, buttons, 0, MessageBoxIcon.Error, saveErrorResponse, null);
					}
					catch
					{
						storageDeviceState = StorageDeviceState.SaveError; // A sign in is probably in progress... try again.
					}
				}
				#endregion

				else if (storageDeviceState == StorageDeviceState.Idle && saveQueue.Count > 0)
				{
					// Do Save Queue if applicable
					int saveIndex = saveQueue[0];
					// Called while the state is Idle, so the save starts at once rather than being
					// queued again; the entry is removed afterwards, and the next queued save
					// waits until the state returns to Idle.
					save(saveIndex);
					saveQueue.RemoveAt(0);
				}
			}
			base.Update(gameTime);
		}


		#region response functions
		/// <summary>
		/// r is the index of the pressed button, or null if the box was dismissed; 1 disables
		/// saving, and anything else, null included, shows the selector again.
		/// </summary>
		void storageDeviceErrorResponse(IAsyncResult result)
		{
			int? r = Guide.EndShowMessageBox(result);
			storageDeviceState = StorageDeviceState.Idle;
			if (r == 1)
			{
				disableSaving = true;
			}
			else
			{
				resetStorage();
			}
		}


		/// <summary>
		/// Choosing 2 deletes each file recorded as failed, using the container the load thread
		/// left open on error, and ignores errors from each deletion; no reload follows. In every
		/// case the container is then disposed.
		/// </summary>
		void loadErrorResponse(IAsyncResult result)
		{
			int? r = Guide.EndShowMessageBox(result);
			storageDeviceState = StorageDeviceState.Idle;
			if (r == 1)
			{
				disableSaving = true;
			}
			else if (r == 2)
			{
				for (int i = 0; i < filesThatFailedToLoad.Count; i++)
				{
					try
					{
						loadStorageContainer.DeleteFile(filesThatFailedToLoad[i]);
					}
					catch
					{
						// Do Nothing Here...
					}
				}
			}
			else
			{
				resetStorage();
			}

			if (loadStorageContainer != null)
			{
				loadStorageContainer.Dispose();
				loadStorageContainer = null;
			}
		}


		/// <summary>
		/// Any answer other than 1, null included, retries the last attempted index; the state is
		/// set to Idle first so the retry starts at once instead of being queued.
		/// </summary>
		void saveErrorResponse(IAsyncResult result)
		{
			int? r = Guide.EndShowMessageBox(result);
			storageDeviceState = StorageDeviceState.Idle;
			if (r == 1)
			{
				disableSaving = true;
			}
			else
			{
				save(lastFileIndexAttemptedToSave);
			}
		}
		#endregion


		/// <summary>
		/// Draws only during Game1's 2D pass, with Game1.spriteBatch, and only while a storage
		/// operation or error is in progress.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			if (!diskIconDrawnThisFrame && Game1.drawPass == Game1.DrawPasses._2DPass && !disableSaving && storageDeviceState != StorageDeviceState.Idle)
			{
				Game1.spriteBatch.Draw(diskImage, diskIconPosition, Color.White);
				diskIconDrawnThisFrame = true;
			}
			base.Draw(gameTime);
		}
		#endregion

		#region show selector
		/// <summary>
		/// Runs when the selector closes. A thrown exception or a null device (for example when no
		/// device was chosen) leads to the selection error box; otherwise the container is opened
		/// for loading with no async state.
		/// </summary>
		void showSelector(IAsyncResult result)
		{
			try
			{
				storageDevice = StorageDevice.EndShowSelector(result);
			}
			catch
			{
				storageDeviceState = StorageDeviceState.SelectStorageDeviceError;
				return;
			}

			if (storageDevice == null)
			{
				storageDeviceState = StorageDeviceState.SelectStorageDeviceError;
				return;
			}

			// Once we've selected the storage device, open it for loading/saving...
			storageDeviceState = StorageDeviceState.OpeningStorageDeviceForLoad;
			try
			{
				storageDevice.BeginOpenContainer("Avatar Grand Prix 2", performLoad, null);
			}
			catch
			{
				storageDeviceState = StorageDeviceState.SelectStorageDeviceError;
				return;
			}
		}
		#endregion

		#region byte array functions
		/// <summary>
		/// Serializes the save callback's object field by field into dataAsByteArray. ints, longs,
		/// counts and dimensions go through BitConverter in the platform's byte order; bools take
		/// one byte; DateTime values are stored as their 8-byte Ticks. Arrays and lists start with
		/// a 4-byte count, and 2D arrays start with both lengths. Strings are UTF-8 with a length
		/// prefix. Any field type not listed throws, so the reader must follow the same order and
		/// the same layout.
		/// </summary>
		void putDataStructureInByteArray(int fileIndex)
		{
			object saveObject = saveFunctions[fileIndex]();
			List<byte> outputByteList = new List<byte>();
			for (int i = 0; i < structureFields[fileIndex].Length; i++)
			{
				object fieldObject = structureFields[fileIndex][i].GetValue(saveObject);
				if (structureFields[fileIndex][i].FieldType == typeof(int))
				{
					byte[] outputIntBytes = BitConverter.GetBytes((int)fieldObject);
					for (int j = 0; j < outputIntBytes.Length; j++)
						outputByteList.Add(outputIntBytes[j]);
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(bool))
				{
					outputByteList.Add((byte)(((bool)fieldObject) ? 1 : 0));
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(bool[]))
				{
					bool[] array = (bool[])fieldObject;
					byte[] byteLengthAsBytes = BitConverter.GetBytes(array.Length);
					for (int j = 0; j < byteLengthAsBytes.Length; j++)
						outputByteList.Add(byteLengthAsBytes[j]);

					for (int j = 0; j < array.Length; j++)
						outputByteList.Add((byte)(array[j] ? 1 : 0));

				}
				else if (structureFields[fileIndex][i].FieldType == typeof(string))
				{
					// The length prefix is written least significant byte first, whatever the
					// platform. With 2 prefix bytes a 300-byte string writes 44 and then 1, and 0
					// is left, so it passes; a 70000-byte string writes 112 and 17 with 1 left
					// over, so it throws.
					byte[] s = Encoding.UTF8.GetBytes((string)fieldObject);
					int numberOfBytesThatWillBeRequired = s.Length;
					for (int j = 0; j < bytesForStringLengths[fileIndex]; j++)
					{
						outputByteList.Add((byte)(numberOfBytesThatWillBeRequired % 256));
						numberOfBytesThatWillBeRequired = numberOfBytesThatWillBeRequired / 256;
					}
					if (numberOfBytesThatWillBeRequired != 0)
					{
						throw new Exception("BS: String too long for number of bytes specified");
					}
					outputByteList.AddRange(s);

				}
				else if (structureFields[fileIndex][i].FieldType == typeof(byte))
				{
					outputByteList.Add((byte)fieldObject);
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(byte[]))
				{
					byte[] array = (byte[])fieldObject;
					byte[] byteLengthAsBytes = BitConverter.GetBytes(array.Length);
					for (int j = 0; j < byteLengthAsBytes.Length; j++)
						outputByteList.Add(byteLengthAsBytes[j]);

					for (int j = 0; j < array.Length; j++)
						outputByteList.Add(array[j]);
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(int[,]))
				{
					// Both lengths come first, then the values with the second index changing
					// fastest; a 2 by 3 array takes 8 + 6 × 4 = 32 bytes.
					int[,] array = (int[,])fieldObject;
					for (int d = 0; d < 2; d++)
					{
						byte[] arrayLengthAsBytes = BitConverter.GetBytes(array.GetLength(d));
						for (int j = 0; j < arrayLengthAsBytes.Length; j++)
							outputByteList.Add(arrayLengthAsBytes[j]);
					}
					for (int x = 0; x < array.GetLength(0); x++)
					{
						for (int y = 0; y < array.GetLength(1); y++)
						{
							byte[] outputIntBytes = BitConverter.GetBytes(array[x, y]);
							for (int j = 0; j < outputIntBytes.Length; j++)
								outputByteList.Add(outputIntBytes[j]);
						}
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(string[,]))
				{
					string[,] array = (string[,])fieldObject;
					for (int d = 0; d < 2; d++)
					{
						byte[] arrayLengthAsBytes = BitConverter.GetBytes(array.GetLength(d));
						for (int j = 0; j < arrayLengthAsBytes.Length; j++)
							outputByteList.Add(arrayLengthAsBytes[j]);
					}
					for (int x = 0; x < array.GetLength(0); x++)
					{
						for (int y = 0; y < array.GetLength(1); y++)
						{
							byte[] s = Encoding.UTF8.GetBytes(array[x, y]);
							int numberOfBytesThatWillBeRequired = s.Length;
							for (int j = 0; j < bytesForStringLengths[fileIndex]; j++)
							{
								outputByteList.Add((byte)(numberOfBytesThatWillBeRequired % 256));
								numberOfBytesThatWillBeRequired = numberOfBytesThatWillBeRequired / 256;
							}
							if (numberOfBytesThatWillBeRequired != 0)
							{
								throw new Exception("BS: String too long for number of bytes specified");
							}
							outputByteList.AddRange(s);
						}
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(DateTime[,]))
				{
					// Only Ticks are written, so the DateTimeKind of each value is not stored.
					DateTime[,] array = (DateTime[,])fieldObject;
					for (int d = 0; d < 2; d++)
					{
						byte[] arrayLengthAsBytes = BitConverter.GetBytes(array.GetLength(d));
						for (int j = 0; j < arrayLengthAsBytes.Length; j++)
							outputByteList.Add(arrayLengthAsBytes[j]);
					}
					for (int x = 0; x < array.GetLength(0); x++)
					{
						for (int y = 0; y < array.GetLength(1); y++)
						{
							byte[] output = BitConverter.GetBytes(array[x, y].Ticks);
							for (int j = 0; j < output.Length; j++)
								outputByteList.Add(output[j]);
						}
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(List<int>[]))
				{
					// The outer array length comes first, then for each list its count followed by
					// its 4-byte values.
					List<int>[] list = (List<int>[])fieldObject;
					byte[] listLengthAsBytes = BitConverter.GetBytes(list.Length);
					for (int j = 0; j < listLengthAsBytes.Length; j++)
						outputByteList.Add(listLengthAsBytes[j]);

					for (int j = 0; j < list.Length; j++)
					{
						listLengthAsBytes = BitConverter.GetBytes(list[j].Count);
						for (int k = 0; k < listLengthAsBytes.Length; k++)
							outputByteList.Add(listLengthAsBytes[k]);

						for (int k = 0; k < list[j].Count; k++)
						{
							byte[] outputIntBytes = BitConverter.GetBytes(list[j][k]);
							for (int x = 0; x < outputIntBytes.Length; x++)
								outputByteList.Add(outputIntBytes[x]);
						}
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(List<string>[]))
				{
					List<string>[] list = (List<string>[])fieldObject;
					byte[] listLengthAsBytes = BitConverter.GetBytes(list.Length);
					for (int j = 0; j < listLengthAsBytes.Length; j++)
						outputByteList.Add(listLengthAsBytes[j]);

					for (int j = 0; j < list.Length; j++)
					{
						listLengthAsBytes = BitConverter.GetBytes(list[j].Count);
						for (int k = 0; k < listLengthAsBytes.Length; k++)
							outputByteList.Add(listLengthAsBytes[k]);

						for (int k = 0; k < list[j].Count; k++)
						{
							byte[] s = Encoding.UTF8.GetBytes(list[j][k]);
							int numberOfBytesThatWillBeRequired = s.Length;
							for (int x = 0; x < bytesForStringLengths[fileIndex]; x++)
							{
								outputByteList.Add((byte)(numberOfBytesThatWillBeRequired % 256));
								numberOfBytesThatWillBeRequired = numberOfBytesThatWillBeRequired / 256;
							}
							if (numberOfBytesThatWillBeRequired != 0)
							{
								throw new Exception("BS: String too long for number of bytes specified");
							}
							outputByteList.AddRange(s);
						}
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(List<DateTime>[]))
				{
					List<DateTime>[] list = (List<DateTime>[])fieldObject;
					byte[] listLengthAsBytes = BitConverter.GetBytes(list.Length);
					for (int j = 0; j < listLengthAsBytes.Length; j++)
						outputByteList.Add(listLengthAsBytes[j]);

					for (int j = 0; j < list.Length; j++)
					{
						listLengthAsBytes = BitConverter.GetBytes(list[j].Count);
						for (int k = 0; k < listLengthAsBytes.Length; k++)
							outputByteList.Add(listLengthAsBytes[k]);

						for (int k = 0; k < list[j].Count; k++)
						{
							byte[] output = BitConverter.GetBytes(list[j][k].Ticks);
							for (int x = 0; x < output.Length; x++)
								outputByteList.Add(output[x]);
						}
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(long[,]))
				{
					long[,] array = (long[,])fieldObject;
					for (int d = 0; d < 2; d++)
					{
						byte[] arrayLengthAsBytes = BitConverter.GetBytes(array.GetLength(d));
						for (int j = 0; j < arrayLengthAsBytes.Length; j++)
							outputByteList.Add(arrayLengthAsBytes[j]);
					}
					for (int x = 0; x < array.GetLength(0); x++)
					{
						for (int y = 0; y < array.GetLength(1); y++)
						{
							byte[] outputIntBytes = BitConverter.GetBytes(array[x, y]);
							for (int j = 0; j < outputIntBytes.Length; j++)
								outputByteList.Add(outputIntBytes[j]);
						}
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(string[]))
				{
					string[] array = (string[])fieldObject;
					byte[] listLengthAsBytes = BitConverter.GetBytes(array.Length);
					for (int j = 0; j < listLengthAsBytes.Length; j++)
						outputByteList.Add(listLengthAsBytes[j]);

					for (int j = 0; j < array.Length; j++)
					{
						byte[] s = Encoding.UTF8.GetBytes(array[j]);
						int numberOfBytesThatWillBeRequired = s.Length;
						for (int x = 0; x < bytesForStringLengths[fileIndex]; x++)
						{
							outputByteList.Add((byte)(numberOfBytesThatWillBeRequired % 256));
							numberOfBytesThatWillBeRequired = numberOfBytesThatWillBeRequired / 256;
						}
						if (numberOfBytesThatWillBeRequired != 0)
						{
							throw new Exception("BS: String too long for number of bytes specified");
						}
						outputByteList.AddRange(s);
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(List<long>[,]))
				{
					// Both dimensions come first, then for each cell its list count followed by
					// 8-byte longs.
					List<long>[,] array = (List<long>[,])fieldObject;
					for (int d = 0; d < 2; d++)
					{
						byte[] arrayLengthAsBytes = BitConverter.GetBytes(array.GetLength(d));
						for (int j = 0; j < arrayLengthAsBytes.Length; j++)
							outputByteList.Add(arrayLengthAsBytes[j]);
					}
					for (int x = 0; x < array.GetLength(0); x++)
					{
						for (int y = 0; y < array.GetLength(1); y++)
						{
							byte[] listLengthAsBytes = BitConverter.GetBytes(array[x, y].Count);
							for (int j = 0; j < listLengthAsBytes.Length; j++)
								outputByteList.Add(listLengthAsBytes[j]);

							for (int z = 0; z < array[x, y].Count; z++)
							{
								byte[] outputIntBytes = BitConverter.GetBytes(array[x, y][z]);
								for (int j = 0; j < outputIntBytes.Length; j++)
									outputByteList.Add(outputIntBytes[j]);
							}
						}
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(long))
				{
					byte[] output = BitConverter.GetBytes((long)fieldObject);
					for (int x = 0; x < output.Length; x++)
						outputByteList.Add(output[x]);
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(List<string>))
				{
					List<string> list = (List<string>)fieldObject;
					byte[] listLengthAsBytes = BitConverter.GetBytes(list.Count);
					for (int j = 0; j < listLengthAsBytes.Length; j++)
						outputByteList.Add(listLengthAsBytes[j]);

					for (int j = 0; j < list.Count; j++)
					{
						byte[] s = Encoding.UTF8.GetBytes(list[j]);
						int numberOfBytesThatWillBeRequired = s.Length;
						for (int x = 0; x < bytesForStringLengths[fileIndex]; x++)
						{
							outputByteList.Add((byte)(numberOfBytesThatWillBeRequired % 256));
							numberOfBytesThatWillBeRequired = numberOfBytesThatWillBeRequired / 256;
						}
						if (numberOfBytesThatWillBeRequired != 0)
						{
							throw new Exception("BS: String too long for number of bytes specified");
						}
						outputByteList.AddRange(s);
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(List<int>))
				{
					List<int> list = (List<int>)fieldObject;
					byte[] listLengthAsBytes = BitConverter.GetBytes(list.Count);
					for (int j = 0; j < listLengthAsBytes.Length; j++)
						outputByteList.Add(listLengthAsBytes[j]);

					for (int j = 0; j < list.Count; j++)
					{
						byte[] outputIntBytes = BitConverter.GetBytes(list[j]);
						for (int k = 0; k < outputIntBytes.Length; k++)
							outputByteList.Add(outputIntBytes[k]);
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(List<long[,]>))
				{
					// The list count comes first, then each array with its own two lengths and its
					// values.
					List<long[,]> list = (List<long[,]>)fieldObject;
					byte[] listLengthAsBytes = BitConverter.GetBytes(list.Count);
					for (int j = 0; j < listLengthAsBytes.Length; j++)
						outputByteList.Add(listLengthAsBytes[j]);

					for (int j = 0; j < list.Count; j++)
					{
						for (int d = 0; d < 2; d++)
						{
							byte[] arrayLengthAsBytes = BitConverter.GetBytes(list[j].GetLength(d));
							for (int k = 0; k < arrayLengthAsBytes.Length; k++)
								outputByteList.Add(arrayLengthAsBytes[k]);
						}
						for (int x = 0; x < list[j].GetLength(0); x++)
						{
							for (int y = 0; y < list[j].GetLength(1); y++)
							{
								byte[] outputIntBytes = BitConverter.GetBytes(list[j][x, y]);
								for (int k = 0; k < outputIntBytes.Length; k++)
									outputByteList.Add(outputIntBytes[k]);
							}
						}
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(List<byte[,]>))
				{
					List<byte[,]> list = (List<byte[,]>)fieldObject;
					byte[] listLengthAsBytes = BitConverter.GetBytes(list.Count);
					for (int j = 0; j < listLengthAsBytes.Length; j++)
						outputByteList.Add(listLengthAsBytes[j]);

					for (int j = 0; j < list.Count; j++)
					{
						for (int d = 0; d < 2; d++)
						{
							byte[] arrayLengthAsBytes = BitConverter.GetBytes(list[j].GetLength(d));
							for (int k = 0; k < arrayLengthAsBytes.Length; k++)
								outputByteList.Add(arrayLengthAsBytes[k]);
						}
						for (int x = 0; x < list[j].GetLength(0); x++)
						{
							for (int y = 0; y < list[j].GetLength(1); y++)
							{
								outputByteList.Add(list[j][x, y]);
							}
						}
					}
				}
				else if (structureFields[fileIndex][i].FieldType == typeof(List<byte>))
				{
					List<byte> list = (List<byte>)fieldObject;
					byte[] listLengthAsBytes = BitConverter.GetBytes(list.Count);
					for (int j = 0; j < listLengthAsBytes.Length; j++)
						outputByteList.Add(listLengthAsBytes[j]);

					for (int j = 0; j < list.Count; j++)
					{
						outputByteList.Add(list[j]);
					}
				}
				else
				{
					// The save thread catches this and reports SaveError.
					throw new Exception("BS: Field type not recognized (" + structureFields[fileIndex][i].FieldType.ToString() + ") when saving structure.");
				}
			}
			dataAsByteArray = new byte[outputByteList.Count];
			for (int i = 0; i < outputByteList.Count; i++)
			{
				dataAsByteArray[i] = outputByteList[i];
			}
		}
		#endregion

		#region separate thread functions
		/// <summary>
		/// Polls every 100 ms and pins itself to hardware thread 5; when the state is Loading it
		/// reads every registered file in order.
		/// </summary>
		void loadOnSeparateThread()
		{
			Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });

			while (!terminateThreads)
			{
				if (storageDeviceState != StorageDeviceState.Loading)
				{
					Thread.Sleep(100); // arbitrary...
				}
				else
				{
					// Only failures from the current load are kept.
					filesThatFailedToLoad.Clear();
					bool error = false;

					// Disposes a container that an earlier failed load left open.
					if (loadStorageContainer != null)
					{
						loadStorageContainer.Dispose();
						loadStorageContainer = null;
					}
					Stream fileStream = null;
					for (int i = 0; i < filenames.Count; i++)
					{
						try
						{
							// The container is ended inside the try, so a failure there counts as
							// a failure of file 0. loadStorageContainer then stays null, so every
							// later file also throws, gets a default instance and is recorded as
							// failed.
							if (i == 0)
							{
								loadStorageContainer = storageDevice.EndOpenContainer(loadIAsyncResult);
							}

							if (loadStorageContainer.FileExists(filenames[i]))
							{
								// The whole file is read with one Read call, and the buffer is
								// then passed to putByteArrayIntoDataStructure for index i.
								fileStream = loadStorageContainer.OpenFile(filenames[i], FileMode.OpenOrCreate, FileAccess.Read);

								dataAsByteArray = new byte[fileStream.Length];
								fileStream.Read(dataAsByteArray, 0, dataAsByteArray.Length);
								putByteArrayIntoDataStructure(i);
							}
							else
							{
								// A missing file is not an error: the load callback gets a default
								// instance instead.
								loadFunctions[i]((Activator.CreateInstance(dataTypes[i], new object[] { true })));
							}
						}
						catch
						{
							// On failure the callback still gets a default instance, the file is
							// recorded and the loop moves on to the next file.
							loadFunctions[i]((Activator.CreateInstance(dataTypes[i], new object[] { true })));
							filesThatFailedToLoad.Add(filenames[i]);
							error = true;
						}
						finally
						{
							if (fileStream != null)
								fileStream.Close();
						}
					}
					// On error the container stays open so Delete Corrupted Files can use it.
					if (!error && loadStorageContainer != null)
					{
						loadStorageContainer.Dispose();
					}

					// Set only after every file is handled; LoadError makes Update show the load
					// error box.
					storageDeviceState = error ? StorageDeviceState.LoadError : StorageDeviceState.Idle;
				}
			}
		}


		/// <summary>
		/// Also sleeps while the game is not active, so saving waits until the game is active
		/// again.
		/// </summary>
		void saveOnSeparateThread()
		{
			Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });

			while (!terminateThreads)
			{
				if (storageDeviceState != StorageDeviceState.Saving || !game.IsActive)
				{
					Thread.Sleep(100); // arbitrary...
				}
				else
				{
					bool error = false;

					if (saveStorageContainer != null)
					{
						saveStorageContainer.Dispose();
						saveStorageContainer = null;
					}
					Stream outputFileStream = null;
					// The index comes from save(int) as the async state. -1 with 5 files covers
					// indexes 0 to 4; 3 covers only index 3, because the loop runs while i < 4.
					int saveNumber = (int)saveIAsyncResult.AsyncState;
					int i = saveNumber == -1 ? 0 : saveNumber;
					while (i < (saveNumber == -1 ? filenames.Count : saveNumber + 1))
					{
						try
						{
							// The container is ended only on the first iteration of the range.
							if (i == (saveNumber == -1 ? 0 : saveNumber))
							{
								saveStorageContainer = storageDevice.EndOpenContainer(saveIAsyncResult);
							}
							// Serialization happens before the file is opened, so if it throws,
							// the existing file is left unchanged; FileMode.Create replaces the
							// file only once serialization has succeeded.
							putDataStructureInByteArray(i);
							outputFileStream = saveStorageContainer.OpenFile(filenames[i], FileMode.Create);
							outputFileStream.Write(dataAsByteArray, 0, dataAsByteArray.Length);
							outputFileStream.Close();
						}
						catch
						{
							error = true;
						}
						finally
						{
							if (outputFileStream != null)
								outputFileStream.Close();
						}
						i++;
					}
					// Unlike a load, the container is disposed even after an error, since a retry
					// reopens it through save.
					if (saveStorageContainer != null)
					{
						saveStorageContainer.Dispose();
					}

					// SaveError makes Update show the save error box; Idle lets the save queue
					// continue.
					storageDeviceState = error ? StorageDeviceState.SaveError : StorageDeviceState.Idle;
				}
			}
		}


		/// <summary>
		/// Each worker loop sees this at its next check, within about 100 ms when it is sleeping.
		/// </summary>
		static void setTerminateThreadsFlag()
		{
			terminateThreads = true;
		}
		#endregion
	}
}
