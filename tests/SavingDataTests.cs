using System;
using Rebar.Saving;
using Xunit;

public class SavingDataTests
{
	[Fact]
	public void ShownTutorialsAreSetInPlaceAndKeptThroughTheRecord()
	{
		var prefs = new PreferencesData();
		Assert.False(prefs.HasNontrivialData());

		prefs.ShownTutorials.SetBit(3, true);
		prefs.ShownTutorials.SetBit(20, true);
		prefs.ShownTutorials.SetBit(3, false);
		Assert.True(prefs.HasNontrivialData());

		var loaded = ReflectionDeserializer.DeserializeFromJSON<PreferencesData>(ReflectionSerializer.SerializeToJSON(prefs));
		Assert.False(loaded.ShownTutorials.IsBitSet(3));
		Assert.True(loaded.ShownTutorials.IsBitSet(20));
		Assert.False(loaded.DiffersFrom(prefs));
	}

	[Fact]
	public void SecretHotspotKeepsItsDiscoveryDateWhenRefreshedAndIsForgottenWhenUnset()
	{
		var lakes = new LakeData();
		Assert.Equal(LakeData.LocationStatus.Locked, lakes.GetStatus("lake1"));
		lakes.SetStatus("lake1", LakeData.LocationStatus.New);

		var found = new DateTime(2024, 5, 1);
		lakes.SetHotSpotDiscovery("loc1", found);
		lakes.SetHotSpotExpirationDate("loc1", found.AddDays(1));
		var loaded = ReflectionDeserializer.DeserializeFromJSON<LakeData>(ReflectionSerializer.SerializeToJSON(lakes));
		Assert.Equal(LakeData.LocationStatus.New, loaded.GetStatus("lake1"));
		Assert.Equal(found, loaded.GetHotSpotDiscoveryDate("loc1"));
		Assert.Equal(found.AddDays(1), loaded.GetHotSpotExpirationDate("loc1"));

		loaded.UnsetHotSpotDiscovery("loc1");
		Assert.Equal(DateTime.MinValue, loaded.GetHotSpotExpirationDate("loc1"));
	}
}
