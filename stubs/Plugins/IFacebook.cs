// Stand-in for the Facebook SDK wrapper's IFacebook: holds the profile data of a user or friend.
using System;

public class IFacebook {
	[Serializable]
	public class FriendData {
		public string id;
		public string name;
		public string pictureURL;
		public bool installed;
	}
}
