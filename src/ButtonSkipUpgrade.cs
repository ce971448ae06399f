using System;
using UnityEngine;

// Shown while a part is being delivered: the time left (updated every frame) and the skip button.
public class ButtonSkipUpgrade : MonoBehaviour {
	public event Action onSkipClicked;
	public event Action onTimeFinished;

	public BoundingBoxButton button;
	public BravoText timeText;
	public BravoText costText;

	long deliveryDate;
	bool finished;

	void Awake() {
		button.onTouch += OnTouch;
	}

	public void Set(long _deliveryDate, int _skipCost) {
		gameObject.SetActive(true);
		deliveryDate = _deliveryDate;
		finished = false;
		costText.SetText(_skipCost);
		ShowTimeLeft();
	}

	void Update() {
		if (!finished && !ShowTimeLeft()) {
			finished = true;
			if (onTimeFinished != null) {
				onTimeFinished();
			}
		}
	}

	// Returns whether time is left.
	bool ShowTimeLeft() {
		TimeSpan left = new DateTime(deliveryDate) - DateTime.Now;
		if (left.Ticks < 0) {
			left = TimeSpan.Zero;
		}
		timeText.SetText(string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds));
		return left.Ticks > 0;
	}

	void OnTouch(BoundingBoxButton _button) {
		if (onSkipClicked != null) {
			onSkipClicked();
		}
	}
}
