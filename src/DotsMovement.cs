/*
 * Loops a three-dot animation: every 3 seconds all dots tween home, then dot3, dot2 and dot1 slide
 * out 0.6 seconds apart.
 */
using UnityEngine;
using System.Collections;

public class DotsMovement : MonoBehaviour 
{
	public GameObject dot1;
	public GameObject dot2;
	public GameObject dot3;
	public float startTime = 0;

    float repeatTime = 3;
    bool started = false;

    private void OnEnable()
    {
        startTime = Time.time;
        // Clearing started makes the next Update begin a cycle at once instead of waiting 3
        // seconds.
        started = false;
    }

    void Update()
    {
        if (!started || (started && Time.time - startTime > repeatTime))
        {
            started = true;

            dot1.GetComponent<DotsAnimation>().Reset();
            dot2.GetComponent<DotsAnimation>().Reset();
            dot3.GetComponent<DotsAnimation>().Reset();

            StartCoroutine("MoveDots");
            startTime = Time.time;
        }
    }

	/// <summary>
	/// The moves start 0.6, 1.2 and 1.8 seconds after the cycle begins.
	/// </summary>
	IEnumerator MoveDots()
	{
		yield return new WaitForSeconds(0.6f);
		dot3.GetComponent<DotsAnimation>().Move();
		
		yield return new WaitForSeconds(0.6f);
		dot2.GetComponent<DotsAnimation>().Move();
		
		yield return new WaitForSeconds(0.6f);
		dot1.GetComponent<DotsAnimation>().Move();
	}

}
