using UnityEngine;

// The menu's bottom bar: slides its pivot up into place or down out of the screen, like TopBar.
public class BottomBar : MonoBehaviour
{
	public Transform pivot;

	private GoTween tween;

	public void Show()
	{
		if (tween != null)
		{
			tween.destroy();
		}

		gameObject.SetActive(true);

		tween = Go.to(pivot, 0.25f, new GoTweenConfig().position(transform.position).setEaseType(GoEaseType.QuadOut));
	}

	public void Hide()
	{
		if (tween != null)
		{
			tween.destroy();
		}

		tween = Go.to(pivot, 0.25f, new GoTweenConfig().position(transform.position + Vector3.down * 100).setEaseType(GoEaseType.QuadOut).onComplete((t) => gameObject.SetActive(false)));
	}
}
