using UnityEngine;

// A text on screen: set as it is or by localization key (the key set in the inspector is localized on Awake).
public class BravoText : MonoBehaviour
{
	public string text = string.Empty;
	public string key;
	public float charSize = 20f;

	void Awake()
	{
		if (!string.IsNullOrEmpty(key))
			text = LocalizationManager.getInstance().GetText(key);
	}

	public void SetText(string _text)
	{
		key = null;
		text = _text;
	}

	public void SetText(int _value)
	{
		SetText(string.Empty + _value);
	}

	public void SetKey(string _key)
	{
		key = _key;
		text = LocalizationManager.getInstance().GetText(_key);
	}

	public string GetText()
	{
		return text;
	}

	// Estimated size in the parent's units: characters of the longest line and lines, each charSize wide and twice as high.
	public Vector2 GetSize()
	{
		string[] lines = text.Split('\n');
		int longest = 0;
		foreach (string line in lines)
			longest = Mathf.Max(longest, line.Length);

		return new Vector2(longest * charSize * transform.localScale.x, lines.Length * charSize * 2f * transform.localScale.y);
	}
}
