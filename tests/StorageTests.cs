/*
 * Round-trips one extra save file through the game's Storage writer and loader. The constructor
 * registers allkinds.dat once per run, and its loader callback copies whatever is read into the
 * static loaded. Each test saves with SaveAllKinds, then reloads with LoadEverything, which resets
 * storage and steps frames until the device is Idle again. The round-trip test compares every
 * public field of loaded with Filled() through AssertDeepEqual. The damage test corrupts the saved
 * bytes and answers the load-error box through Guide.NextMessageBoxAnswer before reloading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace AvatarGrandPrix2.Tests
{
	// Every field kind that Storage's writer handles, in one save file of its own
	public struct AllKinds
	{
		/// <summary>
		/// Stored in both uniqueCode and uniqueCode2 as well as passed to addFilename, so the first
		/// and the last field both carry it.
		/// </summary>
		internal const int Code = 4000044;
		public int uniqueCode;
		public bool flag;
		public bool[] flags;
		public string name;
		public byte small;
		public byte[] smalls;
		public int[,] grid;
		public string[,] names;
		public DateTime[,] dates;
		public List<int>[] intLists;
		public List<string>[] stringLists;
		public List<DateTime>[] dateLists;
		public long[,] times;
		public string[] strings;
		public List<long>[,] ghosts;
		public long big;
		public List<string> tags;
		public List<int> counts;
		public List<long[,]> timeTables;
		public List<byte[,]> positionTables;
		public List<byte> stars;
		public int uniqueCode2;

		/// <summary>
		/// Every array and list starts empty and name starts as "", so a default instance holds no
		/// nulls for the writer or AssertDeepEqual to meet.
		/// </summary>
		public AllKinds(bool newInstance)
		{
			// A struct constructor has to assign every field, and assigning default covers the
			// ones not set below.
			this = default(AllKinds);
			uniqueCode = uniqueCode2 = Code;
			flags = new bool[0]; smalls = new byte[0]; grid = new int[0, 0]; names = new string[0, 0]; dates = new DateTime[0, 0];
			intLists = new List<int>[0]; stringLists = new List<string>[0]; dateLists = new List<DateTime>[0]; times = new long[0, 0];
			strings = new string[0]; ghosts = new List<long>[0, 0]; name = "";
			tags = new List<string>(); counts = new List<int>(); timeTables = new List<long[,]>(); positionTables = new List<byte[,]>(); stars = new List<byte>();
		}

		/// <summary>
		/// Boundary values for each kind: int, long and byte extremes, DateTime.MaxValue, empty
		/// strings and lists, and non-ASCII letters.
		/// </summary>
		public static AllKinds Filled()
		{
			AllKinds k = new AllKinds(true);
			k.flag = true;
			k.flags = new[] { true, false, true };
			k.name = "Gamer Tag Zoë";
			k.small = 200;
			k.smalls = new byte[] { 0, 255, 7 };
			k.grid = new[,] { { 1, -2, 3 }, { int.MaxValue, int.MinValue, 0 } };
			k.names = new[,] { { "a", "" }, { "CPU White", "Chloé" } };
			k.dates = new[,] { { new DateTime(2012, 2, 29, 13, 14, 15) }, { DateTime.MaxValue } };
			k.intLists = new[] { new List<int> { 5, 6 }, new List<int>() };
			k.stringLists = new[] { new List<string> { "x", "Åsa" } };
			k.dateLists = new[] { new List<DateTime>(), new List<DateTime> { new DateTime(2011, 12, 1) } };
			k.times = new long[,] { { 599999999L, long.MaxValue }, { 1, 2 }, { 3, -4 } };
			k.strings = new[] { "CPU Blue", "", "Søren" };
			k.ghosts = new List<long>[2, 1] { { new List<long> { 1L << 40, -9 } }, { new List<long>() } };
			k.big = long.MinValue;
			k.tags = new List<string> { "Player", "Dave Galnonor", "Jürgen" };
			k.counts = new List<int> { 0, 12, -1 };
			// A 0×3 array has no elements, so only the per-dimension length check in
			// AssertDeepEqual tells it apart from a 0×0 one.
			k.timeTables = new List<long[,]> { new long[,] { { 10, 20 } }, new long[0, 3] };
			k.positionTables = new List<byte[,]> { new byte[,] { { 255, 1 }, { 2, 3 } } };
			k.stars = new List<byte> { 24, 0 };
			return k;
		}
	}

	[Collection("Game")]
	public class StorageTests
	{
		readonly GameFixture fixture;
		/// <summary>
		/// xUnit builds a new instance for each test, so the index is kept static to register the
		/// file only once.
		/// </summary>
		static int fileIndex = -1;
		static AllKinds loaded;

		public StorageTests(GameFixture fixture)
		{
			this.fixture = fixture;
			// The loader callback writes into the static loaded, which the tests read after a
			// reload.
			if (fileIndex == -1)
				fileIndex = TitleScreen.storage.addFilename("allkinds.dat", AllKinds.Code, typeof(AllKinds), o => loaded = (AllKinds)o, () => AllKinds.Filled(), 1);
		}

		string FilePath { get { return Path.Combine(fixture.SaveFolder, Game1.storageContainerName, "allkinds.dat"); } }

		void LoadEverything()
		{
			// The single Step after the reset lets the reload start, so the wait for Idle doesn't
			// pass on the state from before it.
			TitleScreen.storage.resetStorage();
			fixture.Step();
			Assert.True(fixture.StepUntil(() => TitleScreen.storage.storageDeviceState == Storage.StorageDeviceState.Idle, 300), "loading did not finish: " + TitleScreen.storage.storageDeviceState + " " + Guide.LastMessageBoxTitle);
		}

		void SaveAllKinds()
		{
			LoadEverything();
			TitleScreen.storage.save(fileIndex);
			fixture.Step();
			Assert.True(fixture.StepUntil(() => TitleScreen.storage.storageDeviceState == Storage.StorageDeviceState.Idle, 3000), "saving did not finish");
			Assert.True(File.Exists(FilePath));
		}

		[Fact]
		public void ASavedFileLoadsBackEveryField()
		{
			SaveAllKinds();
			// Cleared first, so a load that writes nothing fails the comparison instead of passing
			// on stale data.
			loaded = new AllKinds(true);

			LoadEverything();

			AllKinds expected = AllKinds.Filled();
			foreach (FieldInfo field in typeof(AllKinds).GetFields(BindingFlags.Public | BindingFlags.Instance))
				AssertDeepEqual(field.GetValue(expected), field.GetValue(loaded), field.Name);
		}

		[Fact]
		public void ADamagedFileIsRefusedAndItsChoicesWork()
		{
			// a wrong unique code, a cut-off file and bytes left over are each refused: the defaults are loaded and the error is offered
			foreach (Func<byte[], byte[]> damage in new Func<byte[], byte[]>[] {
				b => { b[0] ^= 1; return b; },
				b => b[..(b.Length / 2)],
				b => { Array.Resize(ref b, b.Length + 1); return b; } })
			{
				SaveAllKinds();
				File.WriteAllBytes(FilePath, damage(File.ReadAllBytes(FilePath)));
				// Filled beforehand, so the empty tags asserted below can only come from the
				// defaults that replaced it.
				loaded = AllKinds.Filled();
				Guide.LastMessageBoxTitle = null;
				Guide.NextMessageBoxAnswer = 2;  // Delete Corrupted Files

				LoadEverything();

				Assert.Equal("Failed to Load Game Data", Guide.LastMessageBoxTitle);
				Assert.Empty(loaded.tags);
				Assert.False(File.Exists(FilePath));
			}

			// Disable Saving stops every save until the game starts again
			SaveAllKinds();
			File.WriteAllBytes(FilePath, new byte[] { 1, 2, 3 });
			Guide.NextMessageBoxAnswer = 1;
			try
			{
				LoadEverything();
				Assert.True(Storage.disableSaving);
				File.Delete(FilePath);
				TitleScreen.storage.save(fileIndex);
				fixture.Step(5);
				Assert.False(File.Exists(FilePath));
			}
			finally
			{
				// The flag is static, so it is cleared here; otherwise every later save in the run
				// would be skipped.
				Storage.disableSaving = false;
			}
		}

		/// <summary>
		/// Strings are compared whole with Equals rather than char by char. Enumerating a
		/// multi-dimensional array flattens it row by row, so 2×3 {{1,2,3},{4,5,6}} and 3×2
		/// {{1,2},{3,4},{5,6}} would match without the dimension check.
		/// </summary>
		static void AssertDeepEqual(object expected, object actual, string name)
		{
			if (expected is System.Collections.IEnumerable e && !(expected is string))
			{
				var a = (System.Collections.IEnumerable)actual;
				if (expected is Array ea)
					for (int d = 0; d < ea.Rank; d++)
						Assert.True(ea.GetLength(d) == ((Array)actual).GetLength(d), name + " dimension " + d);
				// Both sides are walked in step, which catches a short actual inside the loop and
				// a long one after it.
				var ai = a.GetEnumerator();
				int i = 0;
				foreach (object item in e)
				{
					Assert.True(ai.MoveNext(), name + " is too short");
					AssertDeepEqual(item, ai.Current, name + "[" + i++ + "]");
				}
				Assert.False(ai.MoveNext(), name + " is too long");
			}
			else
				Assert.True(Equals(expected, actual), name + ": expected " + expected + ", got " + actual);
		}
	}
}
