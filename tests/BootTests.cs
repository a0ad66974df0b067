using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void SplashLeadsToTheEntrySceneSignedIn()
	{
		using (TestGame game = new TestGame())
		{
			game.Do("wait 6");
			Assert.Equal(1, Application.loadedLevel);
			Assert.Contains("GS: new player", game.Log);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}
}
