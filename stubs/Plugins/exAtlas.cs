// Stand-in for ex2D's exAtlas: the names of its elements (the art itself is a blank placeholder).
using System.Collections.Generic;
using UnityEngine;

public class exAtlas : ScriptableObject {
	public List<string> elementNames = new List<string>();

	public int GetIndexByName(string _name) {
		return elementNames.IndexOf(_name);
	}
}
