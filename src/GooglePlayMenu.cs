/*
 * Shows the node only while the user is logged in to achievements, with their name in the text.
 * Tapping the button opens the achievements view. After 1.5 seconds it checks login again, hides
 * the node if the user has logged out, and stores a logged-in state of 0.
 */
using UnityEngine;

public class GooglePlayMenu : MonoBehaviour
{
    public GameObject node;
    public BoundingBoxButton achievementsButton;
    public BravoText name;

    private void Start()
    {
        achievementsButton.onTouch += OnAchievementsClicked;
    }

    /// <summary>
    /// Runs on every enable, so visibility and name refresh each time the menu reappears.
    /// </summary>
    public void OnEnable()
    {
        bool hasLogged;
        
        hasLogged = AchievementsManager.IsUserLoggedIn();
        
        node.SetActive(hasLogged);
        
        if (hasLogged)
            name.SetText(AchievementsManager.GetUserName());
    }
    
    void OnAchievementsClicked(BoundingBoxButton _button)
    {
        AchievementsManager.Show();
        TRN2Utils.DoAfterSeconds(this, 1.5f, () =>
        {
            node.SetActive(AchievementsManager.IsUserLoggedIn());
            if (!AchievementsManager.IsUserLoggedIn())
                PlayerPrefs.SetInt("AchievementsLoggedInState", 0);
        });
        
    }

}
