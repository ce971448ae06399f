using UnityEngine;

// The arrow over a car that shows where it heads; the car hides it when its engine stops.
public class DirectionArrow : MonoBehaviour {
	public GameObject arrow;

	public void ActivateDirectionArrow(bool _active) {
		arrow.SetActive(_active);
	}
}
