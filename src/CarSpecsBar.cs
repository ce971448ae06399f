using UnityEngine;

public class CarSpecsBar : MonoBehaviour
{
	public exSpriteBorder background;
	public exSpriteBorder fill;
	public Transform[] separators;

	public CarSpecsBar()
	{
	}

	public void Set(float _max, float _default, float _maxImprovement, int _nImprovements)
	{
		float num = (_maxImprovement - _default) / (float)((int)this.separators.Length - 1);
		for (int i = 0; i < (int)this.separators.Length; i++)
		{
			this.separators[i].transform.position = new Vector3(this.fill.transform.position.x + (_default + num * (float)i) / _max * (float)this.background.width, this.separators[i].position.y, this.separators[i].position.z);
		}
		this.fill.width = (_default + num * (float)_nImprovements) / _max * (float)this.background.width;
	}

	public void Set(float _min, float _max, int _nImprovements)
	{
		float num = (_max - _min) / (float)((int)this.separators.Length - 1);
		for (int i = 0; i < (int)this.separators.Length; i++)
		{
			this.separators[i].transform.position = new Vector3(this.fill.transform.position.x + (_min + num * (float)i) * (float)this.background.width, this.separators[i].position.y, this.separators[i].position.z);
		}
		this.fill.width = (_min + num * (float)_nImprovements) * (float)this.background.width;
	}
}
