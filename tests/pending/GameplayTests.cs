using UnityEngine;
using Xunit;

public class GameplayTests
{
	static LakeCastArea NewCastArea()
	{
		Engine.Reset();
		GameObject go = new GameObject("LakeCastArea");
		go.SetActive(false);
		LakeCastArea area = go.AddComponent<LakeCastArea>();
		area.CastAreas = new[] {
			new LakeCastArea.CastingArea { Width = 1f, Distance = 20f },
			new LakeCastArea.CastingArea { Width = 1f, Distance = 20f, HotSpotWidth = 0.5f },
			new LakeCastArea.CastingArea { Width = 1f, Distance = 20f }
		};
		area.AngleSpread = 60f;
		area.MaxAngleSpread = 120f;
		area.MaxDistance = 40f;
		go.SetActive(true);
		area.SetActiveHotspot(1, false);
		area.SetCastTarget(area.GetAreaCenter(1), 100f);
		return area;
	}

	[Fact]
	public void Job1_Cast_StraightLandsInHotspot_CrookedShanksRight_ShortFallsShort()
	{
		LakeCastArea area = NewCastArea();
		float target = area.CastTarget.magnitude;

		CastResult straight = area.GetCastResult(0f, target, 1f, 25f, 0f, 1f);
		Assert.Equal(HotspotType.Normal, straight.Hotspot);
		Assert.Equal(area.GetAreaCenter(1), straight.Location);
		Assert.Equal(1, straight.SpeedAccuracy);
		Assert.Equal(1, straight.AngleAccuracy);

		CastResult crooked = area.GetCastResult(1f, target, 1f, 25f, 0f, 1f);
		Assert.Equal(HotspotType.None, crooked.Hotspot);
		Assert.Equal(1, crooked.SpeedAccuracy);
		Assert.Equal(2, crooked.AngleAccuracy);
		Assert.True(crooked.Location.x > 5f);
		Assert.True(crooked.Accuracy < 0.75f);

		CastResult tooShort = area.GetCastResult(0f, 10f, 1f, 25f, 0f, 1f);
		Assert.Equal(HotspotType.None, tooShort.Hotspot);
		Assert.Equal(0, tooShort.SpeedAccuracy);
		Assert.Equal(1, tooShort.AngleAccuracy);
		Assert.Equal(10f, tooShort.Distance, 3);
		Assert.Equal(0.75f, tooShort.Accuracy, 3);
	}
}
