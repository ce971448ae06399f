using UnityEngine;

// An item of the multiplayer lists: a match (the opponent's name and picture, whose turn it is, play and delete)
// or a Facebook friend (name and picture, challenge when the friend has the game, else invite).
public class MultiplayerMenu : MonoBehaviour
{
	public BoundingBoxButton playButton;
	public BoundingBoxButton deleteMatchButton;
	public BravoText nameText;
	public BravoText stateText;
	public GameObject picture;

	[HideInInspector] public IFacebook.FriendData facebookData;
	[HideInInspector] public Match match;

	public void Set(IFacebook.FriendData _friend)
	{
		facebookData = _friend;
		match = null;

		nameText.SetText(_friend.name);
		stateText.SetKey(_friend.installed ? "FRIEND_CHALLENGE" : "FRIEND_INVITE");
		deleteMatchButton.gameObject.SetActive(false);
		LoadPicture(_friend.pictureURL);
	}

	public void Set(Match _match)
	{
		match = _match;
		facebookData = null;

		deleteMatchButton.gameObject.SetActive(true);

		string[] stateKeys = { "ASSYNCH_WATCHING_RESULT", "ASSYNCH_RACE_AGAINST", "ASSYNCH_RECORDING_RACE", "ASSYNCH_AWAITING_TURN" };
		string state = LocalizationManager.getInstance().GetText(stateKeys[(int)_match.RaceState]);

		User opponent = _match.GetPlayer(1 - TRN2Utils.GetAssynchPlayerIdx(_match)).user;
		opponent.GetUserName((string _name) => {
			nameText.SetText(_name);
			stateText.SetText(state.Replace("%", _name));
		});
		opponent.GetImageURL(LoadPicture);
	}

	void LoadPicture(string _url)
	{
		if (!string.IsNullOrEmpty(_url))
			StartCoroutine(TRN2Utils.LoadImage(_url, picture));
	}
}
