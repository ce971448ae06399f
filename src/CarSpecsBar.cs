/*
 * Lays out a horizontal stat bar: separator markers are spaced evenly across a value range, and
 * the fill width is set to the value reached after a given number of improvement steps. Both are
 * scaled to the background width.
 */
using UnityEngine;

public class CarSpecsBar : MonoBehaviour
{
	public exSpriteBorder background;
	public exSpriteBorder fill;
	public Transform[] separators;

	public void Set(float _max, float _default, float _maxImprovement, int _nImprovements)
	{
		// Separators mark equal steps from the default value to the fully improved value. With 5
		// separators, default 2 and max improvement 6, the step is 1 and the markers sit at 2, 3,
		// 4, 5 and 6 over max.
		float step = (_maxImprovement - _default) / (this.separators.Length - 1);
		for (int i = 0; i < this.separators.Length; i++)
		{
			this.separators[i].transform.position = new Vector3(this.fill.transform.position.x + (_default + step * i) / _max * this.background.width, this.separators[i].position.y, this.separators[i].position.z);
		}
		this.fill.width = (_default + step * _nImprovements) / _max * this.background.width;
	}

	/// <summary>
	/// Same layout, but the values are used directly as fractions of the background width, with no
	/// division by a maximum.
	/// </summary>
	public void Set(float _min, float _max, int _nImprovements)
	{
		float step = (_max - _min) / (this.separators.Length - 1);
		for (int i = 0; i < this.separators.Length; i++)
		{
			this.separators[i].transform.position = new Vector3(this.fill.transform.position.x + (_min + step * i) * this.background.width, this.separators[i].position.y, this.separators[i].position.z);
		}
		this.fill.width = (_min + step * _nImprovements) * this.background.width;
	}
}
