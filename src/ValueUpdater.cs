/*
 * Polls an abstract GetValue each frame and, when it changes, animates the displayed integer from
 * the shown value to the new one over length seconds while an attached AudioSource plays; Set
 * jumps straight to a value with no animation.
 */
using UnityEngine;

public abstract class ValueUpdater : MonoBehaviour
{
	public BravoText text;
	public bool update = true;

	private float currentValue;
	private float cachedValueStart;
	private float cachedValue;
	private float length = 2;
	private float remainingTime = 0;

	public abstract float GetValue();

	public void Set(float _value)
	{
		currentValue = _value;
		cachedValue = _value;
		cachedValueStart = _value;

		remainingTime = 0;
		text.SetText(string.Empty + Mathf.RoundToInt(cachedValue));
	}

	protected void Awake()
	{
		Set(GetValue());
	}

	private void Update()
	{
		if (update)
		{
			if (cachedValue != GetValue())
			{
				remainingTime = length;
				cachedValue = GetValue();
				// A change during an animation restarts it from the value currently shown, not
				// from the old target.
				cachedValueStart = currentValue;

				AudioSource source = GetComponent<AudioSource>();
				if (source != null && !source.isPlaying)
				{
					source.Play();
				}
			}

			if (remainingTime > 0)
			{
				remainingTime = Mathf.Clamp(remainingTime - Time.deltaTime, 0, length);
				// Example: length 2 and 0.5 s left give timeNorm 0.75, so animating 10 to 30 shows
				// 25.
				float timeNorm = 1 - remainingTime / length;
				currentValue = Mathf.Lerp(cachedValueStart, cachedValue, timeNorm);
				text.SetText(string.Empty + Mathf.RoundToInt(currentValue));

				if (remainingTime <= 0)
				{
					AudioSource source = GetComponent<AudioSource>();
					if (source != null)
					{
						source.Stop();
					}
				}
			}
		}
	}
}
