/*
 * Starts the player with Harness.StartPlayer and checks that level 1 is loaded, the registration
 * is PLAYER with a PlayerMenue, and presenterplayer.bin is opened; the second test checks level 1
 * also loads once playerSplash.jpg has been deleted.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartLoadsLevelOneAndEndsInPlayerMode()
	{
		Harness.Run(() =>
		{
			Harness.StartPlayer();
			Assert.Equal(1, Application.loadedLevel);
			Assert.Equal(Ba_Register.RegisterResult.PLAYER, ValroNo.registerType);
			Assert.IsType<PlayerMenue>(ValroNo.getMenueBeh());
			Assert.Contains("open: presenterplayer.bin", Harness.Do("screen"));
		});
	}

	[Fact]
	public void StartWithoutTheSplashImageStillLoadsLevelOne()
	{
		Harness.Run(() =>
		{
			File.Delete(Path.Combine(Harness.Dir, "playerSplash.jpg"));
			Harness.StartPlayer();
			Assert.Equal(1, Application.loadedLevel);
		});
	}
}
