/*
 * Only holds references to a 3D camera and a car pivot.
 */
using UnityEngine;

public class CarUpgrade : MonoBehaviour
{
	public Camera cam3d;

	public Transform carPivot;
}
