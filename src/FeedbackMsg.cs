/*
 * Plays one feedback popup. A coin flies in, the border widens to fit the text, the coin idles
 * with particles, then at 3 s the border shrinks and slides away. At the end it raises
 * onMessageEnd so its owner can restack the rest, and deactivates itself.
 */
using UnityEngine;

public class FeedbackMsg : MonoBehaviour 
{
    public delegate void OnMessageEnd( FeedbackMsg _msg );
    public event OnMessageEnd onMessageEnd;

    public Animation coin;
    public ParticleSystem coinsParticles;
    public exSpriteBorder spriteBorder;
    public BravoText text;
    public BravoText coinsTxt;

    /// <summary>
    /// _localY is the stacking offset from the manager. _coinPos is the world point where the coin
    /// and coin count start.
    /// </summary>
    public void ShowMessage( string _text, float _localY, Vector3 _coinPos, float _extraCoins )
    {
        gameObject.SetActive(true);

        // The text stays hidden until the border has finished widening.
        text.SetKey( _text );
        text.gameObject.SetActive(false);
        // Resets to the base width of 100 on every call, since pooled instances keep their last
        // width. The border then sits at x = width.
        spriteBorder.width = 100;
        spriteBorder.transform.localPosition = (Vector3.right * spriteBorder.width) + (Vector3.up*_localY);

        coin.Stop();
        coin.transform.rotation = Quaternion.identity;

        coin.transform.position = _coinPos;

        coinsTxt.SetText("+" + _extraCoins);
        coinsTxt.transform.position = _coinPos;
        coinsTxt.transform.localScale = Vector3.one;

		// Target width is the text width plus 100, so a 150-wide text gives 250.
		float textWidth = text.GetSize().x + spriteBorder.width;
        GoTweenFlow goFlow = new GoTweenFlow();
        goFlow.insert(0, new GoTween(coin.transform, 0.5f, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.QuintOut)));
        goFlow.insert(0.5f, new GoTween(spriteBorder, 0.25f, new GoTweenConfig().floatProp("width", textWidth).setEaseType(GoEaseType.QuintInOut)));
        // A relative move that shifts the border right by its growth, measured from the base width
        // of 100.
        goFlow.insert(0.5f, new GoTween(spriteBorder.transform, 0.25f, new GoTweenConfig().localPosition(Vector3.right * (textWidth - spriteBorder.width), true).setEaseType(GoEaseType.QuintInOut)
            .onComplete((c)=>{
                coin.Play("alert_idle");
                coinsParticles.Play();
                text.gameObject.SetActive(true);
            })));
        goFlow.insert(0.5f, new GoTween(coinsTxt.transform, 0.5f, new GoTweenConfig().scale(Vector3.zero).setEaseType(GoEaseType.CubicOut)));
        // spriteBorder.width is read when the flow is built (100), so the border shrinks back to
        // its base width.
        goFlow.insert(3, new GoTween(spriteBorder, 0.5f, new GoTweenConfig().floatProp("width", spriteBorder.width).setEaseType(GoEaseType.QuintInOut)
            .onStart((c)=>{
                text.gameObject.SetActive(false);
            })));
        // Slides 1000 units right, then notifies listeners and deactivates.
        goFlow.insert(3, new GoTween(spriteBorder.transform, 0.5f, new GoTweenConfig().localPosition(Vector3.right * 1000, true).setEaseType(GoEaseType.QuintInOut).
            onComplete((go)=>{
                if( onMessageEnd != null )
                    onMessageEnd(this);
                gameObject.SetActive(false);
            })));
        goFlow.play();
    }
}
