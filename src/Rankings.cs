/*
 * Runs the end-of-race results screen as a sequence of tweens. One public overload shows the
 * finishing number with its ordinal suffix, the other a text key, and both hand the message
 * transform to a shared routine. That routine swaps the music, builds the score lines, hides the
 * markers and buttons, and pops the message in. At three seconds the message slides out and, if
 * requested, the results panel slides in. When the panel lands, Scores counts up, the buttons
 * return, and an optional video offer can add half the total and replay the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using TRN2;
using com.tectonic.fyber;

public class Rankings : MonoBehaviour {

	public BravoText 				endPosition;
	public BravoText				winLoseMessage;
	public RaceResults				raceResults;
	public BoundingBoxButton		buttonMainMenu;
	public BoundingBoxButton		buttonRetry;
	public BoundingBoxButton		buttonNext;
	public RankingsMultiplayer		rankingsMultiplayer;
	public Scores					scores;
	public AudioClip				music;
	public GameObject 				markers;
	public Transform				buttons;
	
	[HideInInspector]
	public MoneyButton				moneyButton;
	[HideInInspector]
	public MoneyButton				money2Button;

	DataAux							dataAux;

	public delegate void OnAnimationEnd();

	struct DataAux {
		public int					endPosition;
		public int					coins2Reward;
		public Transform			target;
		public int					posReward;
		public bool					showRankings;

		public DataAux(int _endPosition, Transform _target, int _posReward, int _coins2Reward, bool _showRankings) {
			endPosition 		= _endPosition;
			coins2Reward 		= _coins2Reward;
			target				= _target;
			posReward			= _posReward;
			showRankings		= _showRankings;
		}
	}

	public void StartMessageEndAnimation(int _endPosition, Transform _target, int _posReward, int _coins2Reward, bool showRankings, bool showExtraReward = true) {
		dataAux = new DataAux(_endPosition, _target, _posReward, _coins2Reward, showRankings);
		
		endPosition.SetText(string.Empty + _endPosition);
		endPosition.SetText(string.Empty + _endPosition);

		string ordinal = TRN2Utils.GetOrdinalSufix(_endPosition);

		// The ordinal goes into endPosition's first child BravoText, so that child must exist.
		endPosition.transform.GetChild(0).GetComponent<BravoText>().SetText(ordinal);

		StarMessageEndAnimation(endPosition.transform, _target, _posReward, _coins2Reward, showRankings, showExtraReward);
	}

	public void StartMessageEndAnimation(string _key, Transform _target, int _posReward, int _coins2Reward, bool showRankings, bool showExtraReward = true) {
		winLoseMessage.SetKey(_key);

		StarMessageEndAnimation(winLoseMessage.transform, _target, _posReward, _coins2Reward, showRankings, showExtraReward);
	}

	void StarMessageEndAnimation(Transform _node, Transform _target, int _posReward, int _coins2Reward, bool showRankings, bool showExtraReward = true) {
		MusicManager.Instance.Stop();
		MusicManager.Instance.Play(music);
		
		// Moves the first AudioListener found to (1000, 1000, 1000), away from the race positions.
		AudioListener listener = FindObjectOfType(typeof(AudioListener)) as AudioListener;
		if(listener != null) {
			listener.transform.position = new Vector3(1000, 1000, 1000);
		}

		VehicleFeedback vehicleFeedback = null;

		// With no _target, or no VehicleFeedback on it, only the position line is listed.
		if(_target != null) {
			vehicleFeedback = _target.GetComponent<VehicleFeedback>();
		}

		List<Scores.ScoreLineInfo> scor = new List<Scores.ScoreLineInfo>();
		scor.Add(new Scores.ScoreLineInfo("SCORES_POSITION", _posReward));

		if(vehicleFeedback != null) {
			scor.Add(new Scores.ScoreLineInfo("SCORES_NITRO", vehicleFeedback.nitroCoins));
			scor.Add(new Scores.ScoreLineInfo("SCORES_DRIFT", vehicleFeedback.driftCoins));
			scor.Add(new Scores.ScoreLineInfo("SCORES_OVERTAKE", vehicleFeedback.overtakeCoins));
		}
		
		scores.SetRaceScores(scor, _coins2Reward);

		// These stay hidden or frozen until the scores count-up finishes in
		// StartRankingsAnimation.
		markers.gameObject.SetActive(false);
		buttons.gameObject.SetActive(false);
		moneyButton.update = false;
		money2Button.update = false;

		_node.gameObject.SetActive(true);

		GoTweenFlow flow = new GoTweenFlow();
		
		// setIsFrom makes the node grow from scale 0 to its current scale over 1 second.
		flow.insert(0, new GoTween(_node, 1, new GoTweenConfig()
		                           .setIsFrom()
		                           .scale(0, false)
		                           .setEaseType(GoEaseType.BounceOut)
		                           ));
		
		// At 3 seconds into the flow, both messages slide to 1300 units left of endPosition's
		// local position. The rankings start when this slide begins, not when it ends.
		flow.insert(3, new GoTween(_node, 1.5f, new GoTweenConfig()
		                           .localPosition(endPosition.transform.localPosition + Vector3.left * 1300, false)
		                           .setEaseType(GoEaseType.ExpoOut)
		                           .onStart((t)=>{
			if(showRankings)
				StartRankingsAnimation(_target, _posReward, showExtraReward);
		})
		                           ));

		
		flow.play();
	}

	void StartRankingsAnimation(Transform _target, int _posReward, bool showExtraReward = true) {
		Transform rankings = raceResults.transform;
		// Parks the panel off to the side at x 4000, then tweens it to x 150.
		rankings.localPosition = new Vector3(4000, rankings.localPosition.y, rankings.localPosition.z);
		rankings.gameObject.SetActive(true);
		
		Go.to(rankings, 1.5f, new GoTweenConfig()
		      .localPosition(new Vector3(150, rankings.localPosition.y, rankings.localPosition.z), false)
		      .setEaseType(GoEaseType.ExpoOut)
		      .onComplete((t)=> {
			scores.StartScoresAnimation(()=> {
				buttons.gameObject.SetActive(true);
				moneyButton.update = true;
				money2Button.update = true;
				
				if(showExtraReward)
					this.ExtraReward(_target, _posReward);
			});
		})
		      );
	}

	/// <summary>
	/// Each path (declined popup, finished video, failed video) replays StartRankingsAnimation with
	/// showExtraReward false, so the offer is made only once per screen.
	/// </summary>
	void ExtraReward(Transform _target, int posReward) {
		TRN2Utils.ShowInfoPopUpTime("+50% in coins", () => {
			AnalyticsManager.LogEvent("VideoClicked:GetDoubleCoins");
			LoadingPopUp loading = TRN2Utils.ShowLoadingPopUp("Loading...");
			FyberManager.Instance.LoadVideoReward(()=> {
				AnalyticsManager.LogEvent("VideoCompleted:GetDoubleCoins");
				loading.Dismiss(()=> {
					// Half of the displayed total, truncated: 1235 gives 617. It is added to
					// totalScore so the replayed count-up ends at the new total.
					int totalMoney = (int)(scores.TotalScore * 0.5f);
					Blackboard.Instance.saveGame.money += totalMoney;
					scores.totalScore += totalMoney;
					this.StartRankingsAnimation(_target, posReward, false);
				});
			}, 
				() => {
					loading.Dismiss(()=> {
						StartRankingsAnimation(transform, posReward, false);
					});
				});
		}, () => {
			StartRankingsAnimation(transform, posReward, false);
		});
	}

	public void SetButtons(bool _menu, bool _retry, bool _next) {
		buttonMainMenu.gameObject.SetActive(_menu);
		buttonRetry.gameObject.SetActive(_retry);
		buttonNext.gameObject.SetActive(_next);
	}
}
