using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The licence check's paths (Ba_Register with the IP helper stand-in); none passes it.</summary>
public class LicenceTests
{
	static string LicFile { get { return Path.Combine(Harness.Dir, "presenter.dat"); } } // the documents folder is the test folder

	static void AssertPlayer()
	{
		// Every result ordered below EDITOR runs as the player, so refused keys end up here as
		// well as PLAYER.
		Assert.True(ValroNo.registerType < Ba_Register.RegisterResult.EDITOR);
		Assert.IsType<PlayerMenue>(ValroNo.getMenueBeh());
		Assert.DoesNotContain("Exception", Harness.Log);
	}

	[Fact]
	public void NoKeyFileGivesThePlayerWithoutAskingOrWritingALicence()
	{
		Harness.Run(() =>
		{
			Harness.StartPlayer();
			Assert.Equal(Ba_Register.RegisterResult.PLAYER, ValroNo.registerType);
			AssertPlayer();
			Assert.DoesNotContain("Window", Harness.Do("screen"));
			Assert.False(File.Exists(LicFile));
		});
	}

	[Fact]
	public void EvaluationKeyWithWrongHashShowsWrongKeyAndGivesThePlayer()
	{
		Harness.Run(() =>
		{
			// The hash line does not fit the other two lines, so the key is refused and no licence
			// file is written.
			File.WriteAllText(Path.Combine(Harness.Dir, "presenter.license"), "evaluation\n2099-01-01\n0123456789abcdef0123456789abcdef\n");
			// with a key file the start reads the editor's settings: English
			OptionsMenue.EditorOptionSettings s = new OptionsMenue.EditorOptionSettings(Path.Combine(Harness.Dir, "Presenter_Data/editorSettings.dat"));
			s.setCurrent("lang", 1);
			s.Save();
			Harness.StartPlayer();
			AssertPlayer();
			Assert.Contains("The licence key is not valid.", Harness.Do("screen"));
			Assert.False(File.Exists(LicFile));
			Harness.Do("button OK");
			Assert.DoesNotContain("Window", Harness.Do("screen"));
		});
	}

	[Fact]
	public void OtherKeyAsksTheLicenceServerWhichRefuses()
	{
		Harness.Run(() =>
		{
			// Any other content is sent to the licence server, and without a connection that step
			// fails.
			File.WriteAllText(Path.Combine(Harness.Dir, "presenter.license"), "ABCD-1234-EFGH\n");
			Harness.StartPlayer();
			AssertPlayer();
			Assert.Contains("Registration_FAILED\n\nInternetconnection failure", Harness.Do("screen"));
			Assert.Contains("PresenterLicense_v1", Harness.Log);
			// the licence file is written, marked not registered
			byte[] lic = File.ReadAllBytes(LicFile);
			// The registered flag is the file's last byte.
			Assert.Equal(0, lic[lic.Length - 1]);
		});
	}

	[Fact]
	public void ClearLicenseIsRefused()
	{
		Harness.Run(() =>
		{
			Harness.StartPlayer();
			// clearLicense is a coroutine, so it needs a running behaviour and some frames to
			// advance.
			ValroNo.getInstance().StartCoroutine(ValroNo.getRegisterBeh().clearLicense());
			string screen = Harness.Do("frames 10", "screen"); // one try a network card
			Assert.Contains("clearLicense failed\n\nInternetconnection failure", screen);
			Assert.Contains("FreePresenterLicense_v1", Harness.Log);
			Assert.False(Runtime.quitRequested);
			Assert.False(File.Exists(LicFile));
		});
	}
}
