using UnityEngine;
using System.Collections.Generic;

// Reuses the instances of a prefab: Get gives an inactive one (or a new one) placed and active; ReturnAll
// deactivates every instance of the prefab so that the next Gets reuse them.
public static class PoolManager
{
	static Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();

	public static GameObject Get(GameObject _prefab, Vector3 _position, Quaternion _rotation)
	{
		List<GameObject> pool;
		if (!pools.TryGetValue(_prefab, out pool))
		{
			pool = new List<GameObject>();
			pools[_prefab] = pool;
		}
		pool.RemoveAll((GameObject _go) => _go == null);

		GameObject instance = pool.Find((GameObject _go) => !_go.activeSelf);
		if (instance == null)
		{
			instance = (GameObject)Object.Instantiate(_prefab, _position, _rotation);
			pool.Add(instance);
		}
		else
		{
			instance.transform.position = _position;
			instance.transform.rotation = _rotation;
			instance.SetActive(true);
		}
		return instance;
	}

	public static T Get<T>(GameObject _prefab, Vector3 _position, Quaternion _rotation) where T : Component
	{
		return Get(_prefab, _position, _rotation).GetComponent<T>();
	}

	public static void ReturnAll(GameObject _prefab)
	{
		List<GameObject> pool;
		if (!pools.TryGetValue(_prefab, out pool))
			return;

		pool.RemoveAll((GameObject _go) => _go == null);
		foreach (GameObject go in pool)
		{
			go.SetActive(false);
			go.transform.parent = null;
		}
	}
}
