/*
 * Stacks active feedback popups 64 units apart, taking instances from a pool, and moves the
 * remaining ones up when one ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class FeedbackMsgManager : MonoBehaviour 
{
    public GameObject feedbackMsgPrefab;
    public List<FeedbackMsg> messages;

    public void ShowMessage( string _message, Vector3 _coinPos, float _extraCoins )
    {
		FeedbackMsg msg = PoolManager.Get<FeedbackMsg>(feedbackMsgPrefab, transform.position, transform.rotation);
		msg.transform.parent = transform;
        // The offset uses the count before this message is added: the first gets 0, the second
        // -64.
        msg.ShowMessage(_message, -messages.Count*64, _coinPos, _extraCoins );
        msg.onMessageEnd += OnMessageEnd;
        messages.Add( msg );
    }

    public void OnMessageEnd( FeedbackMsg _msg )
    {
        _msg.onMessageEnd -= OnMessageEnd;
        messages.Remove( _msg );

        foreach ( FeedbackMsg msg in messages )
        {
            // Moves each remaining message up 64 units to close the gap.
            msg.transform.position += Vector3.up * 64;
        }
    }
}
