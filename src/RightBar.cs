/*
 * Slides a side bar in and out by tweening its pivot for one second with quad ease-out.
 */
using UnityEngine;

public class RightBar : MonoBehaviour
{
    public Transform pivot;

    private GoTween tween;

    public void Awake()
    {
        // Starts hidden, with the pivot at this object's origin.
        pivot.localPosition = Vector3.zero;
    }

    public void Show()
    {
        // Killing the running tween first lets only one tween drive the pivot.
        if (tween != null)
        {
            tween.destroy();
        }

        // The shown position is 390 units to the left of this object.
        tween = Go.to(pivot, 1, new GoTweenConfig().position(transform.position - Vector3.right * 390f).setEaseType(GoEaseType.QuadOut));
    }

    public void Hide()
    {
        if (tween != null)
        {
            tween.destroy();
        }

        tween = Go.to(pivot, 1, new GoTweenConfig().position(transform.position).setEaseType(GoEaseType.QuadOut));
    }
}
