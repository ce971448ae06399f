using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Plays the part of Unity's scene and prefab files: builds an object with its components and fills every
// inspector reference that is still empty with a blank placeholder of the field's type, as a scene would hold it.
public static class SceneFiller
{
	/// <summary>
	/// Placeholders nested this deep stop: arrays and lists come out empty and single references
	/// stay null, which ends cycles of types that hold each other.
	/// </summary>
	const int maxDepth = 4;

	// "Type.field" -> how many items an array or list holds (else 3 for objects, none for values)
	public static Dictionary<string, int> counts = new Dictionary<string, int>();
	// "Type.field" -> the names of the items (an option's name that the code compares), or of the one object
	public static Dictionary<string, string[]> names = new Dictionary<string, string[]>();
	// "Type.field" -> the components that the item(s) carry, where the field's own type is not enough
	public static Dictionary<string, Type[]> kinds = new Dictionary<string, Type[]>();
	// "Type.field" -> a value that only a scene holds (a number, a flag)
	public static Dictionary<string, object> values = new Dictionary<string, object>();
	// field name or Resources path -> the prefab's builder
	public static Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
	// "Type.field" -> what the scene's layout adds once the field is filled (named children, a value per item, parents)
	public static Dictionary<string, Action<object>> then = new Dictionary<string, Action<object>>();

	static int placed;

	public static GameObject Create(string _name, params Type[] _components)
	{
		GameObject go = new GameObject(_name);
		// Inactive while components are added, so Unity wakes them only after their fields are
		// filled.
		go.SetActive(false);
		Add(go, _components);
		go.SetActive(true);
		return go;
	}

	public static GameObject Prefab(string _name, params Type[] _components)
	{
		GameObject go = new GameObject(_name);
		go.SetActive(false);
		Add(go, _components);
		// Made a prefab while still inactive, and only then activated.
		Engine.MakePrefab(go);
		go.SetActive(true);
		return go;
	}

	public static void Add(GameObject _go, params Type[] _components)
	{
		foreach (Type t in _components)
		{
			// An existing component is reused, never doubled. Only the control types listed here
			// are placed, but every component on the object is filled, old ones too.
			Component c = _go.GetComponent(t) ?? _go.AddComponent(t);
			if (c is Collider == false && IsControl(t))
				Place(_go);
		}
		foreach (Component c in _go.GetComponents<Component>())
			Fill(c, 0);
	}

	static bool IsControl(Type _type)
	{
		// Matched by name, at any depth of the base types.
		for (Type t = _type; t != null; t = t.BaseType)
			if (t.Name == "UIControl")
				return true;
		return false;
	}

	// A touchable control gets a collider and a place of its own on the screen's plane, so that a touch can find it.
	static void Place(GameObject _go)
	{
		// The 1.4 x 0.8 collider is smaller than the 1.6 x 0.9 cell, so neighbours never overlap.
		if (_go.GetComponent<Collider>() == null)
			_go.AddComponent<BoxCollider>().size = new Vector3(1.4f, 0.8f, 0.2f);
		// 11 columns and 10 rows, from (-8, 4.5). For example, cell 12 sits at (-6.4, 3.6). After
		// 110 controls the grid starts over, each later round slightly nearer the camera.
		int cell = placed++ % 110;
		_go.transform.position = new Vector3(-8f + (cell % 11) * 1.6f, 4.5f - (cell / 11) * 0.9f, 10f - (placed / 110) * 0.01f);
	}

	static T Lookup<T>(Dictionary<string, T> _table, object _owner, FieldInfo _field)
	{
		// Keys on a base type apply to its subclasses. The most derived type's key wins.
		for (Type t = _owner.GetType(); t != null; t = t.BaseType)
		{
			T v;
			if (_table.TryGetValue(t.Name + "." + _field.Name, out v))
				return v;
		}
		return default(T);
	}

	static bool Serialized(FieldInfo _f)
	{
		// Only public or [SerializeField] fields are filled. Static, readonly, [NonSerialized],
		// [HideInInspector] and delegate fields are skipped.
		if (_f.IsStatic || _f.IsInitOnly || _f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(_f.FieldType))
			return false;
		if (_f.IsDefined(typeof(HideInInspector), true))
			return false;
		return _f.IsPublic || _f.IsDefined(typeof(SerializeField), true);
	}

	public static void Fill(object _target, int _depth)
	{
		Fill(_target, _depth, _target as Component);
	}

	// _holder: the component whose object holds the target's placeholders (a [Serializable] state's objects go under its MonoBehaviour)
	static void Fill(object _target, int _depth, Component _holder)
	{
		// Fields declared by Unity's own types are left alone.
		for (Type t = _target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly && t != typeof(object); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!Serialized(f))
					continue;
				object value;
				// A value from the table wins even over what the field already holds.
				if (TryValue(_target, f, out value))
				{
					f.SetValue(_target, value);
					continue;
				}
				object made = Make(_target, f, f.GetValue(_target), _depth, _holder);
				if (made == null)
					continue;
				f.SetValue(_target, made);
				// then runs only for fields filled here, with the made object.
				Action<object> after = Lookup(then, _target, f);
				if (after != null)
					after(made);
			}
	}

	static bool TryValue(object _owner, FieldInfo _f, out object _value)
	{
		for (Type t = _owner.GetType(); t != null; t = t.BaseType)
			if (values.TryGetValue(t.Name + "." + _f.Name, out _value))
				return true;
		_value = null;
		return false;
	}

	static object Make(object _owner, FieldInfo _f, object _current, int _depth, Component _holder)
	{
		Type ft = _f.FieldType;
		// A null string becomes "". An existing string is kept.
		if (ft == typeof(string))
			return _current == null ? "" : null;
		Type[] kinds = Lookup(SceneFiller.kinds, _owner, _f);
		string[] itemNames = Lookup(names, _owner, _f);
		int count = 0;
		bool counted = false;
		for (Type t = _owner.GetType(); t != null && !counted; t = t.BaseType)
			counted = counts.TryGetValue(t.Name + "." + _f.Name, out count);

		if (ft.IsArray)
		{
			Array a = _current as Array;
			Type elem = ft.GetElementType();
			// An existing array is kept unless it is empty and a count is set.
			if (a != null && (a.Length > 0 || !counted))
				return null;
			// Elements that cannot be filled give an array of default entries, of length count or
			// 0.
			if (!Fillable(elem))
				return Array.CreateInstance(elem, counted ? count : 0);
			if (_depth >= maxDepth)
				return Array.CreateInstance(elem, 0);
			// Without a count, an array gets three items.
			int n = counted ? count : 3;
			Array made = Array.CreateInstance(elem, n);
			for (int i = 0; i < n; i++)
				made.SetValue(Item(_holder, elem, _f.Name, i, kinds, itemNames, _depth), i);
			return made;
		}
		if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
		{
			// An existing list is kept unless a count is set. Without a count, a new list stays
			// empty.
			if (_current != null && !counted)
				return null;
			IList list = (IList)Activator.CreateInstance(ft);
			Type elem = ft.GetGenericArguments()[0];
			if (counted && Fillable(elem) && _depth < maxDepth)
				for (int i = 0; i < count; i++)
					list.Add(Item(_holder, elem, _f.Name, i, kinds, itemNames, _depth));
			return list;
		}
		// A destroyed Unity object compares equal to null and is refilled.
		if (_current != null && !(_current is UnityEngine.Object && (UnityEngine.Object)_current == null))
			return null;
		if (!Fillable(ft) || _depth >= maxDepth)
			return null;
		return Item(_holder, ft, _f.Name, -1, kinds, itemNames, _depth);
	}

	static bool Fillable(Type _t)
	{
		if (typeof(UnityEngine.Object).IsAssignableFrom(_t))
			return true;
		return _t.IsClass && !_t.IsAbstract && _t.IsSerializable && _t.GetConstructor(Type.EmptyTypes) != null
			&& _t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(_t);
	}

	static object Item(Component _parent, Type _type, string _field, int _idx, Type[] _kinds, string[] _names, int _depth)
	{
		// Item i takes names[i], or the field name plus i (for example "options2"). A single
		// object takes names[0], or the field name.
		string name = _names != null && _names.Length > Math.Max(_idx, 0) ? _names[Math.Max(_idx, 0)] : (_idx < 0 ? _field : _field + _idx);
		// Built as a prefab if the field name holds "prefab" or a builder is registered under it.
		bool isPrefab = _field.ToLower().Contains("prefab") || prefabs.ContainsKey(_field);
		if (!typeof(UnityEngine.Object).IsAssignableFrom(_type))
		{
			object o = Activator.CreateInstance(_type);
			Fill(o, _depth + 1, _parent);
			return o;
		}
		if (_type == typeof(GameObject) || _type == typeof(Transform) || typeof(Component).IsAssignableFrom(_type))
		{
			GameObject go;
			Func<GameObject> build;
			if (isPrefab && prefabs.TryGetValue(_field, out build))
				return Pick(build(), _type);
			// With several kinds, item i takes kinds[i] and the last one repeats, so {A, B} over 3
			// items gives A, B, B. A single object takes all the kinds.
			Type[] comps = _kinds != null ? (_idx >= 0 && _kinds.Length > 1 ? new[] { _kinds[Math.Min(_idx, _kinds.Length - 1)] } : _kinds) : new Type[0];
			if (typeof(Component).IsAssignableFrom(_type) && _type != typeof(Transform) && (comps.Length == 0 || !Has(comps, _type)))
			{
				// An abstract component type that no kind provides stays null.
				if (_type.IsAbstract)
					return null;
				comps = Append(comps, _type);
			}
			if (isPrefab)
				go = Prefab(name, comps);
			else
			{
				go = new GameObject(name);
				// Placed at the holder's origin, on its layer, so the cameras that show the holder
				// show the placeholder too.
				if (_parent != null)
				{
					go.transform.parent = _parent.transform;
					go.transform.localPosition = Vector3.zero;
					go.layer = _parent.gameObject.layer;
				}
				foreach (Type t in comps)
				{
					go.AddComponent(t);
					if (IsControl(t))
						Place(go);
				}
				// Only MonoBehaviours are filled. Unity's own components keep their defaults.
				foreach (Component c in go.GetComponents<Component>())
					if (c is MonoBehaviour)
						Fill(c, _depth + 1);
			}
			return Pick(go, _type);
		}
		// Assets are made with their parameterless constructor and named like objects.
		if (_type.IsAbstract || _type.GetConstructor(Type.EmptyTypes) == null)
			return null;
		UnityEngine.Object asset = (UnityEngine.Object)Activator.CreateInstance(_type);
		asset.name = name;
		if (_type.IsSerializable)
			Fill(asset, _depth + 1, _parent);
		return asset;
	}

	static object Pick(GameObject _go, Type _type)
	{
		if (_type == typeof(GameObject))
			return _go;
		if (_type == typeof(Transform))
			return _go.transform;
		return _go.GetComponent(_type);
	}

	static bool Has(Type[] _types, Type _type)
	{
		foreach (Type t in _types)
			if (_type.IsAssignableFrom(t))
				return true;
		return false;
	}

	static Type[] Append(Type[] _types, Type _type)
	{
		Type[] r = new Type[_types.Length + 1];
		_types.CopyTo(r, 0);
		r[_types.Length] = _type;
		return r;
	}
}
