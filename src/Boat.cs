/*
 * Empty Unity component with no fields or methods, adding no behavior.
 */
using UnityEngine;

public class Boat : MonoBehaviour {
}
