using UnityEngine;

public class Coins : MonoBehaviour
{
	private int cachedCoins;

	public GameObject coinsPopUp;

	public Coins()
	{
	}

	private void OnButtonTouch(BoundingBoxButton _button)
	{
		UnityEngine.Object.Instantiate(this.coinsPopUp);
	}

	private void OnDisable()
	{
		BoundingBoxButton component = base.GetComponent<BoundingBoxButton>();
		if (component != null)
		{
			component.onTouch -= new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		}
	}

	private void OnEnable()
	{
		BoundingBoxButton component = base.GetComponent<BoundingBoxButton>();
		if (component != null)
		{
			component.onTouch += new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		}
	}

	private void Start()
	{
		this.cachedCoins = 0;
	}

	private void Update()
	{
		if (Blackboard.Instance.saveGame.money != this.cachedCoins)
		{
			this.cachedCoins = Blackboard.Instance.saveGame.money;
			base.GetComponentInChildren<BravoTextEx2D>().SetText(string.Concat(string.Empty, this.cachedCoins));
		}
	}
}
