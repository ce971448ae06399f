/*
 * Checks user names, invitations and screenshot sharing against a Facebook profile given to
 * TestGame.WithProfile as JSON. What the game posts is read back from facebook_posts.log in the
 * data folder. Share opens the Workshop and then its screenshot view from the main menu.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class FacebookTests
{
	static string Name(User _user, bool _checkYou)
	{
		// The name arrives through a callback. WaitFor is given a limit of 2, and the result is
		// null if no name came.
		string name = null;
		_user.GetUserName(_checkYou, (string _name) => name = _name);
		TestGame.WaitFor(() => name != null, 2);
		return name;
	}

	[Fact]
	public void AUsersNameIsTheFriendsNameYouOrAGuestName()
	{
		TestGame.Fresh();
		SceneFiller.Create("Blackboard", typeof(Blackboard));
		// Sets the local user, which the "You" and own-name cases below compare against.
		Blackboard.Instance.assynchMatchInfo.user = new User("me0123", "fb_1001");

		// Who gets which name: a friend gets the friend's name. The local user gets "You" only
		// when _checkYou is set, and otherwise their profile name. With no Facebook id the name is
		// "guest_" plus up to four characters of the id: "abcdef" gives guest_abcd and "ab" gives
		// guest_ab, and an empty id counts as none. An unknown Facebook id with no user id gives
		// "?".
		Assert.Equal("Sam Speed", Name(new User("x9", "fb_1002"), true));
		Assert.Equal("You", Name(new User("me0123", "fb_1001"), true));
		Assert.Equal("Alex Driver", Name(new User("me0123", "fb_1001"), false));
		Assert.Equal("guest_abcd", Name(new User("abcdef", null), true));
		Assert.Equal("guest_ab", Name(new User("ab", ""), true));
		Assert.Equal("?", Name(new User(null, "fb_9999"), false));
	}

	static string Posts()
	{
		string log = Path.Combine(DataStore.persistentDataPath, "facebook_posts.log");
		// With no log the result is "", so a test can check that nothing was posted.
		return File.Exists(log) ? File.ReadAllText(log) : "";
	}

	[Fact]
	public void AFriendWithoutTheGameGetsAnInvitationNamingTheFriend()
	{
		string me = "fbI" + Guid.NewGuid().ToString("N").Substring(0, 8);
		TestGame.WithProfile("{ \"me\": { \"id\": \"" + me + "\", \"name\": \"Ivy\" }, \"friends\": [ { \"id\": \"" + me + "x\", \"name\": \"Xavi Away\", \"installed\": false } ] }", () => {
			TestGame.MainMenu(_s => { });
			TestGame.OpenMultiplayer();
			TestGame.Touch("FacebookFriend");
			Assert.True(TestGame.WaitFor(() => Host.Screen().Contains("Xavi Away"), 20), Host.Screen());
			TestGame.Touch("playButton");
			// The invitation is an apprequests post addressed to the friend's id.
			Assert.Contains("apprequests", Posts());
			Assert.Contains("to=" + me + "x", Posts());
		});
	}

	static void Share()
	{
		TestGame.MainMenu(_s => { });
		TestGame.Touch("Workshop");
		Host.Wait(1);
		TestGame.Touch("screenshotButton");
		Host.Wait(2);
	}

	[Fact]
	public void TheShareStatePublishesTheLocalizedMessageAfterLoginAndGoesBackOnALoginError()
	{
		Share();
		Assert.IsType<StateShareScreenshot>(TestGame.CurrentState());
		TestGame.Touch("shareButton");
		Host.Wait(2);
		Assert.Contains(LocalizationManager.getInstance().GetText("SCREENSHOT_MESSAGE"), Posts());
		Assert.Contains(LocalizationManager.getInstance().GetText("SCREENSHOT_PUBLISHED"), Host.Screen());

		// A profile without "me" makes the login fail. okButton on the error returns to the
		// Workshop, and nothing is posted.
		TestGame.WithProfile("{ \"friends\": [] }", () => {
			Share();
			TestGame.Touch("okButton");
			Host.Wait(1);
			Assert.IsType<StateWorkshop>(TestGame.CurrentState());
			Assert.Equal("", Posts());
		});
	}

	[Fact]
	public void AScreenshotIsWrittenAsAPngAndCounted()
	{
		Share();
		// PlayerPrefs' SavedScreenId counts the screenshots taken.
		int before = PlayerPrefs.GetInt("SavedScreenId", 0);
		TestGame.Touch("ScreenShot");
		Host.Wait(1);
		// The frame is read once it is drawn.
		Assert.DoesNotContain(Engine.exceptions, _e => _e.Message.Contains("ReadPixels"));
		Assert.Equal(before + 1, PlayerPrefs.GetInt("SavedScreenId", 0));
		// Screenshot files start with "Pony". Exactly one is written, along with one file in
		// gallery.
		string[] shots = Directory.GetFiles(DataStore.persistentDataPath, "Pony*");
		Assert.Single(shots);
		byte[] png = File.ReadAllBytes(shots[0]);
		// The first four bytes of the PNG signature.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { png[0], png[1], png[2], png[3] });
		Assert.Single(Directory.GetFiles(Path.Combine(DataStore.persistentDataPath, "gallery")));
	}
}
