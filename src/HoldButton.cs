/*
 * Turns touches into press and release events for hold-style input; a release is raised on both
 * touch up and touch cancel, so listeners see a release even when the touch is interrupted.
 */
using UnityEngine;

public class HoldButton : UIControl
{
    public delegate void OnButtonDown(HoldButton _button);
    public event OnButtonDown onButtonDown;
    public delegate void OnButtonReleased(HoldButton _button);
    public event OnButtonReleased onButtonReleased;

    public override void OnTouchDown(InputManager.TouchCollision _collisionInfo)
    {
        if (onButtonDown != null)
            onButtonDown(this);
    }

    public override void OnTouchCancelled()
    {
        if (onButtonReleased != null)
            onButtonReleased(this);
    }

    public override void OnTouchUp(InputManager.TouchCollision _collisionInfo)
    {
        if (onButtonReleased != null)
            onButtonReleased(this);
    }
}
