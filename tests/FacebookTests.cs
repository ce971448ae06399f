using Xunit;

public class FacebookTests
{
	static string Name(User _user, bool _checkYou)
	{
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
		Blackboard.Instance.assynchMatchInfo.user = new User("me0123", "fb_1001");

		Assert.Equal("Sam Speed", Name(new User("x9", "fb_1002"), true));
		Assert.Equal("You", Name(new User("me0123", "fb_1001"), true));
		Assert.Equal("Alex Driver", Name(new User("me0123", "fb_1001"), false));
		Assert.Equal("guest_abcd", Name(new User("abcdef", null), true));
		Assert.Equal("guest_ab", Name(new User("ab", ""), true));
		Assert.Equal("?", Name(new User(null, "fb_9999"), false));
	}
}
