/*
 * Draws a gas meter as a row of full and empty bar sprites inside a bordered background. The bars
 * come from the single-player or the multiplayer meter, as chosen by gasMeterType. Start hides the
 * template bars, records the border padding and builds the row once. Update rebuilds it whenever
 * the unit count changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class GasCounterController : MonoBehaviour
{
	public enum GasMeterType
	{
		Normal,
		Multiplayer,
	};

	public GasMeterType gasMeterType;
	public exSpriteBorder bg;
	public GameObject gasBar;
	public GameObject gasBarEmpty;
	public float barW;

	private int prevGasCount;
	
	private List<GameObject> gasBars = new List<GameObject>();
	
	float spriteBorderW;
	exSpriteBorder bgSprite;

	private void Start()
	{
		gasBar.SetActive(false);
		gasBarEmpty.SetActive(false);
		// The padding is the background width minus one bar, so a meter with maxSize bars ends up
		// with a width of padding + barW * maxSize.
		spriteBorderW = bg.width - barW;
		
		prevGasCount = GetGasMeter().GetNumUnits();
		RebuildGasBars();
	}
	
	private void RebuildGasBars()
	{
		// Old bars are deactivated before the list is cleared; the new bars come from PoolManager.
		foreach (GameObject go in gasBars)
			go.SetActive(false);
		gasBars.Clear();
		
		for (int i = 0; i < GetGasMeter().maxSize; ++i)
		{
			// Bar i sits i * barW to the right of the template, and the first GetNumUnits bars are
			// full. With maxSize 5 and 3 units, the row shows 3 full bars and 2 empty ones.
			GameObject go = PoolManager.Get(i < GetGasMeter().GetNumUnits() ? gasBar : gasBarEmpty, gasBar.transform.position + barW * i * Vector3.right, Quaternion.identity);
			go.transform.parent = bg.transform;
			go.SetActive(true);
			gasBars.Add(go);
		}

		bg.width = spriteBorderW + barW * GetGasMeter().maxSize;
		
		// reset the collider
		BoxCollider bc = bg.GetComponent<BoxCollider>();
		// The collider is resized to the new background width, with its centre at half that width.
		bc.center = new Vector3(bg.width * 0.5f, 0, 0);
		bc.size = new Vector3(bg.width, bg.height, 1);
	}
	
	void Update()
	{
		if (prevGasCount != GetGasMeter().GetNumUnits())
		{
			RebuildGasBars();
			prevGasCount = GetGasMeter().GetNumUnits();
		}
	}

	GasMeter GetGasMeter()
	{
		switch (gasMeterType)
		{
			case GasMeterType.Normal: return Blackboard.Instance.gasMeter;
			case GasMeterType.Multiplayer: return Blackboard.Instance.multiplayerGasMeter;
		}

		return null;
	}
}
