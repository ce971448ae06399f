/*
 * Builds and animates the score breakdown. SetRaceScores clones the hidden prefab once per line,
 * places each clone 1000 units left and 50 below the one before, and sums the values into
 * totalScore. StartScoresAnimation then chains, for each line, a slide into the prefab's column
 * and a count-up. Last, it counts TotalScore up to totalScore while pulsing the second total.
 * SetRaceScores must run before it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TRN2;

public class Scores : MonoBehaviour {

	public class ScoreLineInfo {
		public string title;
		public int data;

		public ScoreLineInfo(string _title, int _data) {
			title = _title;
			data = _data;
		}
	}

	public BravoText totalText;
	public BravoText total2Text;
	
	public GameObject scorePrefab;
	public AudioClip clipScore;
	
	private List<GameObject> scoresGameObjects = new List<GameObject>();

	public float TotalScore {
		get {
			// Reads back the displayed text, so it returns the tween's current value; float.Parse
			// throws if the text is not numeric.
			return float.Parse(totalText.GetText());
		}
		set {
			totalText.SetText((int)value);
		}
	}

	public int totalScore;

	public void Start() {
		scorePrefab.gameObject.SetActive(false);
	}
	
	public void SetRaceScores(List<ScoreLineInfo> _scores, int _score2)
	{
		float offset = 0;

		totalScore = 0;

		foreach( ScoreLineInfo s in _scores ) {

			GameObject gocopy = (GameObject)Instantiate(scorePrefab, scorePrefab.transform.position, Quaternion.identity);
			gocopy.transform.parent = scorePrefab.transform.parent;

			gocopy.transform.localPosition = new Vector3(scorePrefab.transform.localPosition.x - 1000,
			                                             scorePrefab.transform.localPosition.y - offset,
			                                             scorePrefab.transform.localPosition.z);
			
			gocopy.SetActive(false);
			
			scoresGameObjects.Add(gocopy);

			ScoreLine sl = gocopy.GetComponent<ScoreLine>();

			sl.Config(s.title, s.data);
			
			// Rows stack downward: three lines sit at offsets 0, -50 and -100.
			offset += 50;
			totalScore += s.data;
		}

		totalText.SetText(0);
		total2Text.SetText(_score2);

		// The second total is hidden when it is zero.
		if(_score2 == 0) {
			total2Text.gameObject.SetActive(false);
		}
	}
	
	public void StartScoresAnimation(Action _onAnimEnd)
	{
		GoTweenChain chain = new GoTweenChain();

		foreach( GameObject go in scoresGameObjects ) {
			
			ScoreLine scoreLine		= go.GetComponent<ScoreLine>();
			// The target is read before zeroing, so each row counts from 0 up to its value.
			float startScore		= scoreLine.Score;

			scoreLine.Score			= 0;
			go.SetActive(true);

			AudioSource	coinsSound = go.GetComponent<AudioSource>();

			// Slide and count take 0.25 s each, so four lines make a 2-second chain.
			chain.append(Go.to(go.transform, .25f, new GoTweenConfig().position(new Vector3(scorePrefab.transform.position.x, go.transform.position.y, scorePrefab.transform.position.z), false)
			                   .setEaseType(GoEaseType.ExpoIn)
			                   .onComplete((t)=>{ 
					SoundManager.Instance.Play2DSound(clipScore);

					if(coinsSound != null)
						coinsSound.Play();

					scoreLine.particles.Play(); 
					scoreLine.particles2.Play(); 
				})));
			
			chain.append(Go.to(scoreLine, .25f, new GoTweenConfig().floatProp("Score", startScore, false)
			                   .onComplete((t)=>{ 
					if(coinsSound != null)
						coinsSound.Stop();
				}
				)));
		}

		// _onAnimEnd fires when the two 0.25 s pulses of total2Text end, about 0.5 s into the
		// 1-second count-up, not after it.
		chain.setOnCompleteHandler(delegate(AbstractGoTween tween) {
			Go.to(this, 1, new GoTweenConfig()
			      .floatProp("TotalScore", totalScore, false)
			      .onStart(t => {
				AudioSource	coinsSound = GetComponent<AudioSource>();
				
				if(coinsSound != null)
					coinsSound.Play();

				Go.to(total2Text.transform, 0.25f, new GoTweenConfig()
				        .scale(2, false)
				        .setIterations(2, GoLoopType.PingPong)
				        .setEaseType(GoEaseType.BounceInOut)
				      .onComplete((t2) =>{ 
					if(coinsSound != null)
						coinsSound.Stop();

					_onAnimEnd();
				})
				        );
			}));
		});
		
		chain.play();
	}

}
