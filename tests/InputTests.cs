/*
 * Checks the path from a screen touch to the scene's controls. Each test builds a fresh scene with
 * a UI camera that carries the InputManager, places buttons or a slider in front of it, and runs
 * one frame before driving touches and drags through Host. ScreenOf turns world positions into the
 * pixels Host works in, so the tests don't depend on the screen size.
 */
using UnityEngine;
using Xunit;

public class InputTests
{
	static Camera camera;

	static BoundingBoxButton Button(string _name, Vector3 _position, System.Action _onTouch)
	{
		BoundingBoxButton button = SceneFiller.Create(_name, typeof(BoundingBoxButton)).GetComponent<BoundingBoxButton>();
		button.transform.position = _position;
		// The button's handler receives the button itself; this wrapper drops that argument so a
		// test can pass a plain counter increment.
		button.onTouch += (BoundingBoxButton _b) => _onTouch();
		return button;
	}

	static void Scene()
	{
		TestGame.Fresh();
		camera = SceneFiller.Create("UICamera", typeof(Camera), typeof(InputManager)).GetComponent<Camera>();
	}

	static Vector2 ScreenOf(Vector3 _world)
	{
		return camera.WorldToScreenPoint(_world);
	}

	[Fact]
	public void ATouchReleasedOnAButtonFiresItAndOneReleasedOffItDoesNot()
	{
		Scene();
		int touched = 0;
		Button("Ok", new Vector3(0, 0, 10), () => touched++);
		Host.Frame();

		Assert.True(Host.Touch("Ok"));
		Assert.Equal(1, touched);

		// The press starts on the button but is released 400 pixels to the right, so it must not
		// count as a touch and the count stays at 1.
		Host.Drag(ScreenOf(new Vector3(0, 0, 10)), new Vector2(400, 0));
		Assert.Equal(1, touched);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheNearerOfTwoOverlappingControlsTakesTheTouchAndATouchOnNothingIsLost()
	{
		Scene();
		int near = 0, far = 0;
		Button("Near", new Vector3(0, 0, 10), () => near++);
		// Far sits two units behind Near on the same line from the camera, so both lie under the
		// same pixel.
		Button("Far", new Vector3(0, 0, 12), () => far++);
		Host.Frame();

		Host.Drag(ScreenOf(new Vector3(0, 0, 10)), Vector2.zero);
		Assert.Equal(1, near);
		Assert.Equal(0, far);

		// A point 5 right and 4 up at depth 10 lies off both buttons, so neither count may change.
		Host.Drag(ScreenOf(new Vector3(5, 4, 10)), Vector2.zero);
		Assert.Equal(1, near);
		Assert.Equal(0, far);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ADragMovesASliderKnobWithinItsLimitsAndReportsTheValue()
	{
		Scene();
		GameObject bar = new GameObject("Bar");
		bar.transform.position = new Vector3(0, 0, 10);
		GameObject knob = new GameObject("Knob");
		knob.transform.parent = bar.transform;
		knob.transform.localPosition = Vector3.zero;
		knob.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.1f);
		Slider slider = knob.AddComponent<Slider>();
		// The knob may move along x from -2 to 2. The asserted reports agree with (x + 2) / 4; for
		// example, x = 1.6 gives 3.6 / 4 = 0.9.
		slider.limits = new Rect(-2, 0, 4, 0);
		float reported = -1;
		slider.onSliderMoved += (float _x, float _y) => reported = _x;
		Host.Frame();

		// Pixels per world unit at depth 10, so a drag can be sized in world units.
		float pixelsPerUnit = ScreenOf(new Vector3(1, 0, 10)).x - ScreenOf(new Vector3(0, 0, 10)).x;
		Host.Drag(ScreenOf(knob.transform.position), new Vector2(pixelsPerUnit * 1.6f, 0));
		Assert.InRange(knob.transform.localPosition.x, 1.5f, 1.7f);
		Assert.InRange(reported, 0.88f, 0.92f);

		// Ten units to the left overshoots the limit, so the knob must stop at -2 and report 0.
		Host.Drag(ScreenOf(knob.transform.position), new Vector2(-pixelsPerUnit * 10, 0));
		Assert.InRange(knob.transform.localPosition.x, -2.01f, -1.99f);
		Assert.InRange(reported, -0.001f, 0.001f);
	}
}
