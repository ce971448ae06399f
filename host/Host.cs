using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

// Plays Unity's part: loads the scenes the game asks for, steps the frame loop and stands for the touch screen.
public static class Host
{
	public const float frameTime = 1f / 30f;

	public static Action onFrame;
	public static string pendingScene;
	public static string missingScene;
	static bool started;

	public static void Start(string _scene)
	{
		if (!started)
		{
			started = true;
			// Registered only once, however often Start runs. A level request is only recorded
			// here, and LoadPending builds it after the frame's step, outside the game code that
			// asked for it.
			Engine.onLoadLevel += (string _name) => pendingScene = _name;
			Scenes.RegisterPrefabs();
		}
		// Whatever this load queues through onLoadLevel is built before Start returns, not a frame
		// later.
		Application.LoadLevel(_scene);
		LoadPending();
	}

	static void LoadPending()
	{
		while (pendingScene != null)
		{
			string name = pendingScene;
			// Cleared before Build, because building a scene can ask for another one, and the loop
			// then builds that too. A scene without a builder sets missingScene, which stops Wait
			// and the program.
			pendingScene = null;
			Engine.UnloadScene();
			if (!Scenes.Build(name))
				missingScene = name;
		}
	}

	// While the game waits on the network, frames take their real time, so that a wait lasts long enough for the answer.
	public static void Frame()
	{
		if (HTTP.Request.inFlight > 0)
			System.Threading.Thread.Sleep((int)(frameTime * 1000));
		// First the step, then the scene that the step asked for, then onFrame, so the screen that
		// onFrame reads already shows the new scene.
		Engine.Step(frameTime);
		LoadPending();
		if (onFrame != null)
			onFrame();
	}

	public static void Wait(float _seconds)
	{
		// Zero or negative seconds run no frame, and one second runs about 30. The wait ends early
		// once a scene has no builder or the game asks to quit.
		for (float t = 0; t < _seconds && missingScene == null && !Engine.quitRequested; t += frameTime)
			Frame();
	}

	public static UIControl FindControl(string _name)
	{
		UIControl found = null;
		// Among controls of one name, a BoundingBoxButton wins. Otherwise the first one that Unity
		// returns is kept.
		foreach (UIControl c in UnityEngine.Object.FindObjectsOfType<UIControl>())
			if (c.name == _name && c.gameObject.activeInHierarchy && (found == null || c is BoundingBoxButton))
				found = c;
		return found;
	}

	// The _nth (from 1) active control of that name, from the top of the screen down: the rows of a list share their buttons' names.
	public static UIControl FindControl(string _name, int _nth)
	{
		// Screen y grows upward, so descending y puts the top first. A control that no camera
		// shows sits at y = -1 and comes last. An _nth outside 1..count gives null.
		List<UIControl> found = UnityEngine.Object.FindObjectsOfType<UIControl>().Where(c => c.name == _name && c.gameObject.activeInHierarchy)
			.OrderByDescending(c => ScreenPosition(c.gameObject).y).ToList();
		return _nth >= 1 && _nth <= found.Count ? found[_nth - 1] : null;
	}

	// The camera that shows a control: one in front of which it lies, those with an InputManager first, then the one above (deepest).
	public static Camera CameraFor(GameObject _go)
	{
		Camera best = null;
		foreach (Camera cam in UnityEngine.Object.FindObjectsOfType<Camera>())
		{
			// Cameras that are off or that cull the object's layer are skipped, and so are those
			// it lies behind or beside (viewport z <= 0, or x or y outside 0..1).
			if (!cam.enabled || (cam.cullingMask & (1 << _go.layer)) == 0)
				continue;
			Vector3 p = cam.WorldToViewportPoint(_go.transform.position);
			if (p.z <= 0 || p.x < 0 || p.x > 1 || p.y < 0 || p.y > 1)
				continue;
			bool input = cam.GetComponent<InputManager>() != null, bestInput = best != null && best.GetComponent<InputManager>() != null;
			if (best == null || (input && !bestInput) || (input == bestInput && cam.depth > best.depth))
				best = cam;
		}
		return best;
	}

	public static Vector2 ScreenPosition(GameObject _go)
	{
		Camera cam = CameraFor(_go);
		Collider col = _go.GetComponent<Collider>();
		// The collider's centre is used, since that is what a touch has to hit. With no camera the
		// result is (-1, -1).
		Vector3 world = col != null ? col.bounds.center : _go.transform.position;
		return cam != null ? (Vector2)cam.WorldToScreenPoint(world) : new Vector2(-1, -1);
	}

	public static bool Touch(string _name)
	{
		UIControl control = FindControl(_name);
		// A tap is a drag by zero.
		if (control != null)
			return Touch(control);
		GameObject target = FindTouchable(_name);
		if (target != null)
			Drag(ScreenPosition(target), Vector2.zero);
		return target != null;
	}

	// A named thing on screen that is no control itself: an item that a control holds (a menu bar's option), else an object with a collider.
	public static GameObject FindTouchable(string _name)
	{
		GameObject found = null;
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			if (t.name == _name && t.gameObject.activeInHierarchy)
			{
				// Anything inside a control returns at once. A bare collider is kept only in case
				// nothing better turns up.
				if (t.GetComponentInParent<UIControl>() != null)
					return t.gameObject;
				if (found == null && t.GetComponent<Collider>() != null)
					found = t.gameObject;
			}
		return found;
	}

	public static bool Touch(string _name, int _nth)
	{
		return Touch(FindControl(_name, _nth));
	}

	static bool Touch(UIControl _control)
	{
		if (_control == null)
			return false;
		Drag(ScreenPosition(_control.gameObject), Vector2.zero);
		return true;
	}

	// A finger put down at a point, moved by a distance over a few frames and lifted.
	public static void Drag(Vector2 _from, Vector2 _by)
	{
		Input.SetTouches(new Touch { fingerId = 0, position = _from, phase = TouchPhase.Began });
		Frame();
		// Each move covers a third of the distance. For example, by (30, 0) from (100, 200) gives
		// 110, 120 and 130, each with delta 10. A zero distance skips the moves.
		for (int i = 1; i <= 3 && _by != Vector2.zero; i++)
		{
			Input.SetTouches(new Touch { fingerId = 0, position = _from + _by * (i / 3f), deltaPosition = _by / 3f, phase = TouchPhase.Moved });
			Frame();
		}
		Input.SetTouches(new Touch { fingerId = 0, position = _from + _by, phase = TouchPhase.Ended });
		Frame();
		// A frame with no touch after the lift, so the game sees the finger gone before the next
		// command.
		Input.SetTouches();
		Frame();
	}

	// A finger kept on a control for a while, following it as it moves (a thumb on the controls tutorial's guide), then lifted.
	public static bool Hold(string _name, float _seconds)
	{
		UIControl control = FindControl(_name);
		// No offset and no stop, so the finger stays on the control until the time runs out or the
		// control goes inactive.
		if (control != null)
			Hold(control, _seconds, () => Vector2.zero, () => false);
		return control != null;
	}

	// A thumb on the race HUD's wheel, turning it (on screen, from its centre) toward the road a little ahead of the player's car,
	// where the controls tutorial suggests the thumb (TutorialControls.SuggestedFingerPos), until a pop-up opens. A mirrored
	// race shows the screen flipped.
	public static bool Steer(float _seconds)
	{
		RaceState race = UnityEngine.Object.FindObjectOfType<RaceState>();
		if (race == null || !race.display.hud.wheel.gameObject.activeInHierarchy)
			return false;
		Display display = race.display;
		Camera cam = display.raceCamera.camera;
		// The thumb goes down once the wheel has slid into its place on the HUD.
		Transform wheel = display.hud.wheel.transform;
		// last starts at zero, so the loop runs at least once unless the wheel sits at the origin.
		// The frames spent waiting come off _seconds.
		for (Vector3 last = Vector3.zero; (last != wheel.position || CameraFor(wheel.gameObject) == null) && _seconds > 0; _seconds -= frameTime)
		{
			last = wheel.position;
			Frame();
		}
		// The thumb lifts once any pop-up is on top.
		Hold(display.hud.wheel, _seconds, () => {
			Vector3 ahead = TutorialControls.SuggestedFingerPos(race.lapCounter.GetTargetData(display.target), display.raceCamera.camDisp, race.lapCounter.circuit);
			// The screen direction from the car toward that point, 50 pixels long, is added to the
			// wheel's centre.
			Vector2 dir = ((Vector2)cam.WorldToScreenPoint(ahead) - (Vector2)cam.WorldToScreenPoint(display.target.position)).normalized * 50f;
			return display.raceCamera.mirror ? new Vector2(-dir.x, dir.y) : dir;
		}, () => TRN2PopUpManager.Instantiated() && TRN2PopUpManager.Instance.GetTop() != null);
		return true;
	}

	// The finger goes down on the control once it is on screen and then moves to its place on screen plus _offset, until
	// the time is up or _stop.
	static void Hold(UIControl _control, float _seconds, Func<Vector2> _offset, Func<bool> _stop)
	{
		Vector2 at = ScreenPosition(_control.gameObject);
		TouchPhase phase = TouchPhase.Began;
		for (float t = 0; t < _seconds && _control != null && _control.gameObject.activeInHierarchy && !_stop(); t += frameTime)
		{
			// Until a camera shows the control, the finger stays up, and those frames still count
			// against _seconds.
			if (phase == TouchPhase.Began && CameraFor(_control.gameObject) == null)
			{
				Frame();
				continue;
			}
			// The first touch lands on the control's centre. _offset applies only once the finger
			// is down.
			Vector2 to = ScreenPosition(_control.gameObject) + (phase == TouchPhase.Began ? Vector2.zero : _offset());
			Input.SetTouches(new Touch { fingerId = 0, position = to, deltaPosition = to - at, phase = phase });
			Frame();
			at = to;
			phase = TouchPhase.Moved;
		}
		// The finger lifts where it last was, also when the control went inactive or was
		// destroyed.
		Input.SetTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Ended });
		Frame();
		Input.SetTouches();
		Frame();
	}

	// A key pressed and held down for _seconds (at least a frame).
	public static void Key(KeyCode _key, float _seconds)
	{
		// The press is seen on the first frame and Wait takes the rest, so the whole hold is
		// _seconds and never less than one frame. The release gets no frame of its own: the next
		// frame sees the key up.
		Input.SetKeyDown(_key);
		Input.SetKey(_key, true);
		Frame();
		Wait(_seconds - frameTime);
		Input.SetKey(_key, false);
	}

	// What is on screen: the scene, the pop-ups, the texts and the buttons that are active.
	public static string Screen()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("[scene ").Append(Application.loadedLevelName).Append("]");
		IEnumerable<string> popUps = UnityEngine.Object.FindObjectsOfType<TRN2PopUp>().Where(p => p.gameObject.activeInHierarchy).Select(p => p.GetType().Name);
		if (popUps.Any())
			sb.Append("\n  pop-ups: ").Append(string.Join(", ", popUps));
		IEnumerable<string> texts = UnityEngine.Object.FindObjectsOfType<BravoText>().Where(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.GetText())).Select(t => "\"" + t.GetText() + "\"");
		if (texts.Any())
			sb.Append("\n  texts: ").Append(string.Join(" ", texts));
		// Written as type, shown bars, then total. For example, 3 full of 5 reads "Multiplayer
		// 3/5".
		IEnumerable<string> fuel = UnityEngine.Object.FindObjectsOfType<GasCounterController>().Where(g => g.gameObject.activeInHierarchy)
			.Select(g => g.gasMeterType + " " + Bars(g, g.gasBar) + "/" + (Bars(g, g.gasBar) + Bars(g, g.gasBarEmpty)));
		if (fuel.Any())
			sb.Append("\n  fuel: ").Append(string.Join(", ", fuel));
		// Each button name is listed only once.
		IEnumerable<string> buttons = UnityEngine.Object.FindObjectsOfType<BoundingBoxButton>().Where(b => b.gameObject.activeInHierarchy && b.enabled).Select(b => b.name).Distinct();
		if (buttons.Any())
			sb.Append("\n  buttons: ").Append(string.Join(", ", buttons));
		return sb.ToString();
	}

	// The bars of a fuel gauge that are shown, full or empty.
	static int Bars(GasCounterController _gauge, GameObject _bar)
	{
		// Placed bars are clones of the bar object, which Unity names by appending "(Clone)".
		return _gauge.bg.GetComponentsInChildren<Transform>().Count(t => t.name == _bar.name + "(Clone)");
	}
}
