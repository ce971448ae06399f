/*
 * Compares the player's car with an opponent's for a match, using two rotating car previews, the
 * opponent's name and paired stat bars. ShowMatchInfoPopUp instantiates the prefab and calls Set.
 * Set picks the race data, derives the category from the scenario name and builds both previews.
 * It also returns the category and both spec sets through out parameters. Buttons map to callbacks
 * by index, and destroying the pop-up schedules an unload of unused assets.
 */
using System;
using UnityEngine;

public class MatchInfoPopUp : TRN2PopUp
{
	public BoundingBoxButton[] buttons;
	public BravoText playerName;
	public BravoText opponentName;
	public Transform playerPivot;
	public Transform opponentPivot;
	public GameObject carPreviewPrefab;
	public CarSpecsBar2 playerSpeed;
	public CarSpecsBar2 playerAcceleration;
	public CarSpecsBar2 playerHandling;
	public CarSpecsBar2 opponentSpeed;
	public CarSpecsBar2 opponentAcceleration;
	public CarSpecsBar2 opponentHandling;

	private OnPopUpDismissed[] onbuttonsClicked;

	public override void OnEnterIdleState()
    {
		foreach (BoundingBoxButton button in buttons)
			button.onTouch += OnButtonTouch;
    }

	public override void OnExitIdleState()
	{
		foreach (BoundingBoxButton button in buttons)
			button.onTouch -= OnButtonTouch;
	}

	public void OnButtonTouch(BoundingBoxButton _button)
    {
		int i = 0;
        while (i < buttons.Length && buttons[i] != _button)
			++i;

		if (i != buttons.Length)
        {
            // The callback at the touched button's index becomes onPopUpDismissed before the out
            // state; touches from unknown buttons are ignored.
            onPopUpDismissed = onbuttonsClicked[i];
            fsm.ChangeState(stateOut);
        }
    }

	private void CreateCar(Transform _pivot, Blackboard.ScenarioType _category, System.Collections.Generic.Dictionary<string, int> _carData)
	{
		CarPreview carPreview = ((GameObject)Instantiate(carPreviewPrefab)).GetComponent<CarPreview>();
		carPreview.Set(_category, _carData, true, true);
		TRN2Utils.ChangeLayerRecursively(carPreview.gameObject, LayerMask.NameToLayer("InfoPopUp"));
		carPreview.transform.parent = _pivot;
		carPreview.transform.localPosition = Vector3.zero;
		carPreview.transform.localRotation = Quaternion.identity;
		// Water cars are scaled to 135 * 1.3 = 175.5, and all others to 270 * 1.3 = 351.
		carPreview.transform.localScale = Vector3.one * (_category == Blackboard.ScenarioType.WATER ? 135 : 270) * 1.3f;
	}

	public void Set(Match _match, OnPopUpDismissed[] _onButtonsClicked, out Blackboard.ScenarioType _category, out Blackboard.RaceConfig.CPUSettings _playerSpecs, out Blackboard.RaceConfig.CPUSettings _opponentSpecs)
	{
		// Uses solvedRace when the match is in RaceAgainstOpponent, and onGoingRace otherwise.
		Match.RaceData rd = _match.RaceState == Match.MatchState.RaceAgainstOpponent ? _match.solvedRace : _match.onGoingRace;

		// Defaults to F1. "dirt" is checked before "Water" and both checks are case sensitive, so
		// a scenario containing both names counts as DIRT.
		_category = Blackboard.ScenarioType.F1;
		if (rd.scenario.Contains("dirt"))
		{
			_category = Blackboard.ScenarioType.DIRT;
		}
		else if (rd.scenario.Contains("Water"))
		{
			_category = Blackboard.ScenarioType.WATER;
		}

		CreateCar(playerPivot, _category, Blackboard.Instance.saveGame.selectedPart.GetParts(_category));

		int opponentIdx = TRN2Utils.GetAssynchOpponentIdx();
		// The opponent's ghost is decoded from a base64 string, and its carData drives both the
		// opponent preview and the opponent specs.
		GhostData ghost = GhostData.LoadFromBase64String(rd.GetGhost(opponentIdx));

		CreateCar(opponentPivot, _category, ghost.carData);

		// The opponent name is filled in whenever the user name callback fires, which may be after
		// Set returns.
		_match.GetPlayer(opponentIdx).user.GetUserName(delegate(string _str)
		{
			opponentName.SetText(_str);
		});

		_playerSpecs = TRN2Utils.GetCarSpecs(_category, Blackboard.Instance.saveGame.selectedPart.GetParts(_category));
		_opponentSpecs = TRN2Utils.GetCarSpecs(_category, ghost.carData);

		// C# does not allow out parameters to be captured in anonymous methods, so local copies
		// are captured for the deferred bar setup.
		Blackboard.RaceConfig.CPUSettings playerSpecs = _playerSpecs;
		Blackboard.RaceConfig.CPUSettings opponentSpecs = _opponentSpecs;
		TRN2Utils.DoOnNextFrame(this, delegate
		{
			// The player bars receive the opponent value as their first argument for comparison,
			// while the opponent bars receive only their own value.
			playerSpeed.Set(opponentSpecs.speed, playerSpecs.speed);
			playerAcceleration.Set(opponentSpecs.accel, playerSpecs.accel);
			playerHandling.Set(opponentSpecs.stiffness, playerSpecs.stiffness);

			opponentSpeed.Set(opponentSpecs.speed);
			opponentAcceleration.Set(opponentSpecs.accel);
			opponentHandling.Set(opponentSpecs.stiffness);
		});

		onbuttonsClicked = _onButtonsClicked;
    }

	public static MatchInfoPopUp ShowMatchInfoPopUp(Match _match, OnPopUpDismissed _onOkClicked, OnPopUpDismissed _onCancelClicked, out Blackboard.ScenarioType _category, out Blackboard.RaceConfig.CPUSettings _playerSpecs, out Blackboard.RaceConfig.CPUSettings _opponentSpecs)
    {
		MatchInfoPopUp popUp = ((GameObject)Instantiate(Blackboard.Instance.matchInfoPopUp)).GetComponent<MatchInfoPopUp>();
        popUp.Set(_match, new OnPopUpDismissed[2] { _onOkClicked, _onCancelClicked }, out _category, out _playerSpecs, out _opponentSpecs);
        return popUp;
    }

	private void Update()
	{
		opponentPivot.Rotate(Vector3.up * Time.deltaTime * 30, Space.World);
		playerPivot.Rotate(- Vector3.up * Time.deltaTime * 30, Space.World);
	}

	void OnDestroy()
	{
		// The unload is scheduled on Blackboard because this object is being destroyed.
		TRN2Utils.DoOnNextFrame(Blackboard.Instance, delegate {
			Resources.UnloadUnusedAssets();
		});
	}
}
