using UnityEngine;

public class Slider : UIControl
{
	#region PUBLIC_VARIABLES

	public Rect limits;
	
	#endregion PUBLIC_VARIABLES
	
	#region PRIVATE_VARIABLES
	
	private float xPercent;
	private float yPercent;
	
	#endregion PRIVATE_VARIABLES
	
	#region PUBLIC_METHODS
	
	/// <summary>
	/// Handler de movimiento del slider
	/// </summary>
	public delegate void SliderMovementHandler(float _x, float _y);
	
	/// <summary>
	/// Evento delegado on slider moved
	/// </summary>
	public event SliderMovementHandler onSliderMoved;
	
	#endregion PUBLIC_METHODS
	
	#region CALLBACKS
	
	void Start()
	{
		transform.parent = transform.parent;
		// Also initialises xPercent and yPercent from the starting position.
		transform.position = ClamPos(transform.position);

	}
	
	#endregion CALLBACKS

	#region PRIVATE_METHODS
	
	/// <summary>
	/// Ons the touch moved.
	/// </summary>
	/// <param name="_collisionInfo">_collision info.</param>
	public override void OnTouchMoved(InputManager.TouchCollision _collisionInfo)
	{
		// ClamPos must run before the event fires, because it is what updates the percentages the
		// event sends.
		transform.position = ClamPos(_collisionInfo.touchInfo.collPoint + _collisionInfo.touchInfo.uicontrol.relativeHitPosition);

		
		if (onSliderMoved != null)
		{
			onSliderMoved(xPercent, yPercent);
		}
	}
	
	/// <summary>
	/// Mantiene la posicion dentro de los limites del slider
	/// </summary>
	/// <returns>The position.</returns>
	/// <param name="_pos">_position.</param>
	private Vector3 ClamPos(Vector3 _pos)
	{
		// Ajustamos a los limites del slider
		Vector3 newPos = transform.parent.TransformPoint(limits.x, limits.y, transform.parent.localPosition.z);
		Vector3 posRange = transform.parent.TransformPoint(limits.x + limits.width, limits.y + limits.height, 0) - newPos;

		_pos.x = Mathf.Clamp(_pos.x, newPos.x, newPos.x + posRange.x);
		_pos.y = Mathf.Clamp(_pos.y, newPos.y, newPos.y + posRange.y);

		xPercent = posRange.x != 0 ? (_pos.x - newPos.x) / posRange.x : 0;
		yPercent = posRange.y != 0 ? (_pos.y - newPos.y) / posRange.y : 0;
				
		return _pos;
	}
	
	/// <summary>
	/// Sets the slider position from percentages.
	/// </summary>
	/// <param name="_percentX">_percent x.</param>
	/// <param name="_percentY">_percent y.</param>
	public void Set(float _percentX, float _percentY)
	{
		// Ajustamos a los limites del slider
		Vector3 newPos = transform.parent.TransformPoint(limits.x, limits.y, transform.parent.localPosition.z);
		Vector3 posRange = transform.parent.TransformPoint(limits.x + limits.width, limits.y + limits.height, 0) - newPos;

		transform.position = new Vector3(newPos.x + posRange.x * _percentX, newPos.y + posRange.y * _percentY, transform.position.z);
	}
	
	
	void OnDrawGizmosSelected()
	{
		Vector3 pos = transform.parent.TransformPoint(limits.center.x, limits.center.y, transform.parent.localPosition.z);
		Vector3 posRange = transform.parent.TransformPoint(limits.x, limits.y, transform.parent.localPosition.z);
		posRange = transform.parent.TransformPoint(limits.x + limits.width, limits.y + limits.height, 0) - posRange;

		Gizmos.color = Color.red;
		Gizmos.DrawWireCube(pos, posRange);
	}
	
	#endregion PRIVATE_METHODS
}
