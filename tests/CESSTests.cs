/*
 * Exercises the CESS serializer through its attributes: House covers scalars, enums, colors,
 * nested objects, fixed-size arrays, lists and alternative names, and the smaller classes cover
 * error cases, nullables and dictionaries. Each test instance writes to its own temporary file,
 * which Dispose deletes. Load writes raw XML there so a test can check exactly what is read back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ElveTec.Serialization;
using Xunit;

namespace ElveTec.Tests
{
	public class CESSTests : IDisposable
	{
		public enum Modes { Away, Home, Night }

		[CESSSerializable]
		public class Place : ICESSPostDeserialize
		{
			/// <summary>
			/// The second name is read back too: the gap test finds Name under a Title element.
			/// </summary>
			[CESSName("Name", "Title")] public string Name;
			[CESSName("Left")] public int Left;
			/// <summary>
			/// Finished has no CESSName, so it is not stored; only PostDeserialize sets it, which
			/// is what the round-trip test checks.
			/// </summary>
			public bool Finished;
			public void PostDeserialize() { Finished = true; }
		}

		[CESSBaseName("House", "Home")]
		public class House : CESSBase, ICESSProgress
		{
			[CESSName("Title")] public string Title = "Untitled";
			[CESSName("Mode")] public Modes Mode;
			[CESSName("Accent")] public Color Accent = Color.Black;
			[CESSName("Main", "Window")] public Place Main = new Place();
			[CESSName("Spare")] public Place Spare = new Place();
			[CESSName("Presets"), CESSArraySize(4)] public int[] Presets = new int[4];
			[CESSName("Rooms"), CESSArraySize(3), CESSAllowArrayNulls] public Place[] Rooms = new Place[3];
			/// <summary>
			/// Without CESSAllowArrayNulls, both Filled entries come back non-null even though
			/// nothing was assigned to them.
			/// </summary>
			[CESSName("Filled"), CESSArraySize(2)] public Place[] Filled = new Place[2];
			[CESSName("Recent"), CESSLoadProgress] public List<string> Recent = new List<string>();
			/// <summary>
			/// Unmarked fields are skipped, so a value set before Load survives, as the round-trip
			/// test shows with "mine".
			/// </summary>
			public string NotSaved = "kept";

			public List<string> Progress = new List<string>();
			public void LoadingProgress(string Name, int Current, int Max)
			{
				Progress.Add(string.Format("{0} {1}/{2}", Name, Current, Max));
			}
		}

		public class Unmarked : CESSBase { }

		[CESSBaseName("Sized")]
		public class Unsized : CESSBase
		{
			[CESSName("Values")] public int[] Values = new int[0];
		}

		[CESSBaseName("Extras")]
		public class Extras : CESSBase
		{
			[CESSName("Count")] public int? Count;
			[CESSName("Tags")] public Dictionary<string, string> Tags;
		}

		/// <summary>
		/// xUnit creates a new instance for every test, so each test gets a fresh file name;
		/// File.Delete does not throw when the file was never written.
		/// </summary>
		readonly string _File = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");

		public void Dispose()
		{
			File.Delete(_File);
		}

		House Load(string Xml)
		{
			File.WriteAllText(_File, Xml);
			House Result = new House();
			Result.Load(_File);
			return Result;
		}

		[Fact]
		public void SaveThenLoadRestoresEveryKindOfField()
		{
			House Saved = new House() { Title = "Cottage", Mode = Modes.Night, Accent = Color.FromArgb(10, 20, 30), Spare = null };
			Saved.Main.Name = "Hall";
			Saved.Main.Left = 120;
			Saved.Presets[2] = 7;
			Saved.Rooms[1] = new Place() { Name = "Kitchen" };
			Saved.Recent.AddRange(new[] { "a.cfg", "b.cfg" });
			Saved.Save(_File);
			Assert.Equal(_File, Saved.FileName);

			House Loaded = new House() { NotSaved = "mine" };
			Loaded.Load(_File);

			Assert.Equal(_File, Loaded.FileName);
			Assert.Equal("Cottage", Loaded.Title);
			Assert.Equal(Modes.Night, Loaded.Mode);
			Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), Loaded.Accent.ToArgb());
			Assert.Equal("Hall", Loaded.Main.Name);
			Assert.Equal(120, Loaded.Main.Left);
			Assert.True(Loaded.Main.Finished);
			Assert.NotNull(Loaded.Spare); // a null field writes nothing, so the new object's value stays
			Assert.Equal(new[] { 0, 0, 7, 0 }, Loaded.Presets);
			Assert.Null(Loaded.Rooms[0]);
			Assert.Equal("Kitchen", Loaded.Rooms[1].Name);
			Assert.Null(Loaded.Rooms[2]);
			Assert.NotNull(Loaded.Filled[0]);
			Assert.NotNull(Loaded.Filled[1]);
			Assert.Equal(new[] { "a.cfg", "b.cfg" }, Loaded.Recent);
			Assert.Equal("mine", Loaded.NotSaved);
			// LoadingProgress is called once per Recent item, with the class and field names
			// joined by a comma, giving 1/2 and then 2/2.
			Assert.Equal(new[] { "House,Recent 1/2", "House,Recent 2/2" }, Loaded.Progress);
		}

		[Fact]
		public void NullableValuesLoadAndNullDictionaryValuesSave()
		{
			new Extras() { Count = 5 }.Save(_File);
			Extras Loaded = new Extras();
			Loaded.Load(_File);
			Assert.Equal(5, Loaded.Count);

			new Extras() { Tags = new Dictionary<string, string>() { { "a", null } } }.Save(_File);
			// A null dictionary value is saved as the __NULL__ marker text.
			Assert.Contains("<Value>__NULL__</Value>", File.ReadAllText(_File));
		}

		[Fact]
		public void AlternativeNamesNullMarkerAndIndexGapsAreReadBack()
		{
			House Loaded = Load("<Home><Window><Title>Porch</Title></Window><Spare>__NULL__</Spare>"
				+ "<Presets><Value Index=\"3\">9</Value></Presets></Home>");

			Assert.Equal("Porch", Loaded.Main.Name);
			// Only index 3 is present, so indexes 0 to 2 stay 0, and Title, which is absent, keeps
			// its default.
			Assert.Equal(new[] { 0, 0, 0, 9 }, Loaded.Presets);
			Assert.Null(Loaded.Spare);
			Assert.Equal("Untitled", Loaded.Title);
		}

		[Fact]
		public void LoadOfAMissingFileLeavesTheObjectAlone()
		{
			House Kept = new House() { Title = "Mine" };
			Kept.Load(_File);

			Assert.Equal("Mine", Kept.Title);
			// Load gives up quietly and leaves FileName empty, while CESSCore.Deserialize on the
			// same missing file throws.
			Assert.Equal(string.Empty, Kept.FileName);
			Assert.Throws<FileNotFoundException>(() => CESSCore.Deserialize(new House(), _File));
		}

		[Fact]
		public void BadTypesAndFilesThrowCESSException()
		{
			Assert.Contains("not marked", Assert.Throws<CESSException>(() => new Unmarked().Save(_File)).Message);
			Assert.Contains("Root element", Assert.Throws<CESSException>(() => Load("<Other/>")).Message);
			// An array Value with no Index attribute is rejected.
			Assert.Contains("Missing array index", Assert.Throws<CESSException>(() => Load("<House><Presets><Value>1</Value></Presets></House>")).Message);

			File.WriteAllText(_File, "<Sized><Values><Value Index=\"0\">1</Value></Values></Sized>");
			Assert.Contains("CESSArraySize", Assert.Throws<CESSException>(() => new Unsized().Load(_File)).Message);
		}
	}
}
