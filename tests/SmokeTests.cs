using Xunit;

public class SmokeTests
{
	[Fact]
	public void EngineStandInLoads()
	{
		Assert.NotNull(typeof(UnityEngine.GameObject));
	}
}
