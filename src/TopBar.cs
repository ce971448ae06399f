/*
 * Slides a top bar into view and out of view by tweening its pivot to this object's position or
 * 100 units above it. Hide deactivates the bar when its tween completes, and HideInstant does so
 * at once. Each of the three methods first destroys any running tween, so only one tween drives
 * the pivot.
 */
using UnityEngine;

public class TopBar : MonoBehaviour
{
	public MoneyButton moneyButton;
    public MoneyButton money2Button;
    public BoundingBoxButton backButton;
	public WorkshopButton workshopButton;
    public BoundingBoxButton gasButton;

    public BoundingBoxButton multiplayerGasButton;
    public GameObject multiplayerGas;

	public Transform pivot;

    private GoTween tween;

    void Start()
    {
        // The multiplayer fuel display shows only when multiplayer is enabled in the save.
        multiplayerGas.SetActive(Blackboard.Instance.saveGame.multiplayerEnabled);
    }

	public void Show() 
    {
        if (tween != null)
        {
            tween.destroy();
        }

        // The object is activated before tweening so the slide-in is visible.
        gameObject.SetActive(true);
        
        tween = Go.to(pivot, 0.25f, new GoTweenConfig().position(transform.position).setEaseType(GoEaseType.QuadOut));
	}

    public void HideInstant()
    {
        if (tween != null)
        {
            tween.destroy();
        }

        gameObject.SetActive(false);
        // Placing the pivot at the hidden spot means a later Show slides in from above.
        pivot.position = transform.position + Vector3.up * 100;
    }
    
	public void Hide() 
    {
        if (tween != null)
        {
            tween.destroy();
        }

        // The bar is deactivated only after the slide-out completes.
        tween = Go.to(pivot, 0.25f, new GoTweenConfig().position(transform.position + Vector3.up * 100).setEaseType(GoEaseType.QuadOut).onComplete((t) => gameObject.SetActive(false))); 
	}
}
