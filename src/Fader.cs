using UnityEngine;

// Fades the screen: FadeIn darkens it (alpha 0 to 1), FadeOut clears it (1 to 0), over the given real time;
// onFadeFinish tells when it is done. alpha is how dark the screen is.
public class Fader : MonoBehaviour
{
	public enum FadeType
	{
		FadeIn,
		FadeOut
	}

	public delegate void OnFadeFinish(FadeType _type);
	public event OnFadeFinish onFadeFinish;

	public float alpha;

	FadeType type;
	float duration;
	float time;
	bool fading;

	public void Fade(FadeType _type, float _time)
	{
		type = _type;
		duration = _time;
		time = 0;
		fading = true;
		alpha = type == FadeType.FadeIn ? 0f : 1f;
	}

	void Update()
	{
		if (!fading)
			return;

		time += Time.unscaledDeltaTime;
		float t = duration > 0 ? Mathf.Clamp01(time / duration) : 1f;
		alpha = type == FadeType.FadeIn ? t : 1f - t;

		if (t >= 1f)
		{
			fading = false;
			if (onFadeFinish != null)
				onFadeFinish(type);
		}
	}
}
