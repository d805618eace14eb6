using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Rebar.Saving;
using Rebar.Util;
using Xunit;

public class SerializationTests
{
	public enum Kind { First, Second, Third }

	public class Poco
	{
		public int Count;
		public DateTime When;

		private Poco()
		{
		}

		public Poco(int count, DateTime when)
		{
			Count = count;
			When = when;
		}
	}

	public class BaseData : ReflectionSerializable
	{
		private string baseSecret;

		public string BaseSecret { get { return baseSecret; } }

		public void SetBaseSecret(string value)
		{
			baseSecret = value;
		}
	}

	public class Nested : ReflectionSerializable
	{
		public SecureValue Score = 0;
		public List<string> Tags = new List<string>();

		public override bool Validate()
		{
			return base.Validate() && !Tags.Contains("bad");
		}
	}

	public class SampleData : BaseData
	{
		public SecureValue Coins = 0;
		public ulong PlayerID;
		public Kind Kind;
		public DateTime Utc;
		public DateTime Local;
		public DateTime Unspecified;
		public float Volume;
		public double Ratio;
		public readonly string ReadOnlyName;
		public string Label { get; private set; }
		public List<Nested> Items = new List<Nested>();
		public Dictionary<string, int> Counts = new Dictionary<string, int>();
		public Dictionary<Kind, SecureValue> ByKind = new Dictionary<Kind, SecureValue>();
		public Dictionary<long, Poco> ByID = new Dictionary<long, Poco>();
		public Nested Child = new Nested();

		[DoNotSerialize]
		public object Runtime;
		[NonSerialized]
		public int Cache;

		[Optional]
		public int Added;

		[Optional, TrivialValue(true)]
		public bool Shared = true;

		[IgnoreNonTrivialValue]
		public int Seeded = 5;

		private SampleData()
		{
		}

		public SampleData(string readOnlyName, string label)
		{
			ReadOnlyName = readOnlyName;
			Label = label;
		}

		public int Computed { get { return Coins + 1; } }
	}

	public abstract class Shape : ReflectionSerializable
	{
		static Shape()
		{
			ReflectionSerialization.SetDeserializer<Shape>(obj =>
			{
				var dict = (Dictionary<string, object>)obj;
				Shape shape = dict.ContainsKey("Radius") ? (Shape)new Circle() : new Square();
				ReflectionSerialization.Deserialize(shape, new ReflectionDeserializer(dict));
				return shape;
			});
		}
	}

	public class Circle : Shape
	{
		public double Radius;
	}

	public class Square : Shape
	{
		public double Side;
	}

	public class Drawing : ReflectionSerializable
	{
		public List<Shape> Shapes = new List<Shape>();
	}

	[SerializationInclusionStrategy(InclusionStrategyLevel.All, InclusionStrategyLevel.All, IncludeFields = InclusionStrategyLevel.None, IncludeProperties = InclusionStrategyLevel.None)]
	public class Narrow : ReflectionSerializable
	{
		[Serialize]
		private int kept = 1;
		private int dropped = 2;
		public int Property { get; set; }

		public void Set(int keptValue, int droppedValue)
		{
			kept = keptValue;
			dropped = droppedValue;
		}

		public int Kept { get { return kept; } }
		public int Dropped { get { return dropped; } }
	}

	static SampleData MakeSample()
	{
		var data = new SampleData("fixed", "label");
		data.SetBaseSecret("secret");
		data.Coins = 1234;
		data.PlayerID = (1UL << 53) + 1;
		data.Kind = Kind.Third;
		data.Utc = new DateTime(2024, 5, 1, 10, 20, 30, DateTimeKind.Utc).AddTicks(7);
		data.Local = new DateTime(2023, 3, 26, 2, 30, 0, DateTimeKind.Local).AddTicks(3);
		data.Unspecified = new DateTime(2001, 1, 1).AddTicks(1);
		data.Volume = 0.1f;
		data.Ratio = 1.0 / 3.0;
		data.Items.Add(new Nested { Score = 7, Tags = new List<string> { "a", "b" } });
		data.Counts["lake"] = 3;
		data.ByKind[Kind.Second] = 42;
		data.ByID[9007199254740993L] = new Poco(2, new DateTime(2020, 2, 2, 0, 0, 0, DateTimeKind.Utc));
		data.Child.Score = 9;
		data.Runtime = new object();
		data.Cache = 99;
		return data;
	}

	static string ToJSON(object obj)
	{
		return ReflectionSerializer.SerializeToJSON(obj);
	}

	[Fact]
	public void RoundTripKeepsEveryMemberExactly()
	{
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			var data = MakeSample();
			var json = ToJSON(data);
			var back = ReflectionDeserializer.DeserializeFromJSON<SampleData>(json);

			Assert.Equal("secret", back.BaseSecret);
			Assert.Equal(1234, (int)back.Coins);
			Assert.Equal((1UL << 53) + 1, back.PlayerID);
			Assert.Equal(Kind.Third, back.Kind);
			foreach (var pair in new[] { Tuple.Create(data.Utc, back.Utc), Tuple.Create(data.Local, back.Local), Tuple.Create(data.Unspecified, back.Unspecified) })
			{
				Assert.Equal(pair.Item1.Ticks, pair.Item2.Ticks);
				Assert.Equal(pair.Item1.Kind, pair.Item2.Kind);
			}
			Assert.Equal(0.1f, back.Volume);
			Assert.Equal(1.0 / 3.0, back.Ratio);
			Assert.Contains("0.1", json);
			Assert.Equal("fixed", back.ReadOnlyName);
			Assert.Equal("label", back.Label);
			Assert.Equal(7, (int)back.Items[0].Score);
			Assert.Equal(new[] { "a", "b" }, back.Items[0].Tags);
			Assert.Equal(3, back.Counts["lake"]);
			Assert.Equal(42, (int)back.ByKind[Kind.Second]);
			Assert.Equal(2, back.ByID[9007199254740993L].Count);
			Assert.Equal(DateTimeKind.Utc, back.ByID[9007199254740993L].When.Kind);
			Assert.Equal(9, (int)back.Child.Score);
			Assert.Null(back.Runtime);
			Assert.Equal(0, back.Cache);
			Assert.DoesNotContain("Computed", json);
			Assert.False(back.DiffersFrom(data));
			Assert.Equal(json, ToJSON(back));
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void MissingKeysAreAllowedOnlyForOptionalMembers()
	{
		var dict = ReflectionDeserializer.DeserializeFromJSON<Dictionary<string, object>>(ToJSON(MakeSample()));
		dict.Remove("Added");
		dict.Remove("Shared");
		var back = ReflectionDeserializer.DeserializeFromJSON<SampleData>(ReflectionSerializer.SerializeToJSON(dict));
		Assert.True(back.Shared);

		dict.Remove("Coins");
		Assert.Throws<SerializationException>(() => ReflectionDeserializer.DeserializeFromJSON<SampleData>(ReflectionSerializer.SerializeToJSON(dict)));
	}

	[Fact]
	public void CustomDeserializerOfTheDeclaredTypeMakesSubclasses()
	{
		var drawing = new Drawing();
		drawing.Shapes.Add(new Circle { Radius = 2 });
		drawing.Shapes.Add(new Square { Side = 3 });

		var back = ReflectionDeserializer.DeserializeFromJSON<Drawing>(ToJSON(drawing));

		Assert.Equal(2.0, Assert.IsType<Circle>(back.Shapes[0]).Radius);
		Assert.Equal(3.0, Assert.IsType<Square>(back.Shapes[1]).Side);
	}

	[Fact]
	public void InclusionStrategyLeavesOutAllButSerializeMembers()
	{
		var narrow = new Narrow { Property = 4 };
		narrow.Set(10, 20);

		var json = ToJSON(narrow);
		var back = ReflectionDeserializer.DeserializeFromJSON<Narrow>(json);

		Assert.Equal("{\"kept\":10}", json);
		Assert.Equal(10, back.Kept);
		Assert.Equal(2, back.Dropped);
		Assert.Equal(0, back.Property);
	}

	[Fact]
	public void OutputIsDeterministic()
	{
		var first = MakeSample();
		first.Counts["b"] = 1;
		first.Counts["a"] = 2;
		var second = MakeSample();
		second.Counts["a"] = 2;
		second.Counts["b"] = 1;

		Assert.Equal(ToJSON(first), ToJSON(second));
	}

	[Fact]
	public void NontrivialDataFollowsDefaultsAndAttributes()
	{
		var data = new SampleData(null, null);
		Assert.False(data.HasNontrivialData());

		data.Seeded = 6;
		Assert.False(data.HasNontrivialData());

		data.Shared = false;
		Assert.True(data.HasNontrivialData());

		data = new SampleData(null, null);
		data.Child.Tags.Add("x");
		Assert.True(data.HasNontrivialData());

		data = new SampleData(null, null);
		data.Coins = 1;
		Assert.True(data.HasNontrivialData());
	}

	[Fact]
	public void ValidationChecksNestedDataAndLogsFailures()
	{
		var data = MakeSample();
		Assert.True(data.Validate());

		ReflectionSerializable.ClearValidationLog();
		data.Items.Add(new Nested { Tags = new List<string> { "bad" } });
		Assert.False(data.Validate());
		Assert.Contains("SampleData.Items", ReflectionSerializable.ValidationLog);

		ReflectionSerializable.ClearValidationLog();
		data = MakeSample();
		data.Child.Score = default(SecureValue);
		Assert.False(data.Validate());
		Assert.Contains("Nested.Score", ReflectionSerializable.ValidationLog);
		Assert.Contains("SampleData.Child", ReflectionSerializable.ValidationLog);
	}

	[Fact]
	public void DiffersFromComparesDeeply()
	{
		var data = MakeSample();
		var copy = ReflectionDeserializer.DeserializeFromJSON<SampleData>(ToJSON(data));
		copy.Items[0].Tags[1] = "c";
		Assert.True(copy.DiffersFrom(data));

		copy = ReflectionDeserializer.DeserializeFromJSON<SampleData>(ToJSON(data));
		copy.ByID[9007199254740993L].Count = 5;
		Assert.True(copy.DiffersFrom(data));
	}
}
