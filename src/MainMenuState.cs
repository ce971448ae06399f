/*
 * Base class for a main-menu screen used as an FSM state, driving the bottom bar and back button
 * owned by MenuState2. Init must run before Enter, because both Enter and Exit go through owner.
 * Enter shows the node, hands its option transforms to the bar and subscribes the click handlers.
 * Exit undoes each of these steps in turn.
 */
using UnityEngine;
using State = FSM.State;

[System.Serializable]
public abstract class MainMenuState : State
{
	public GameObject node;
	public Transform[] options;
	
	protected MenuState2 owner;
	
	public virtual void Init(MenuState2 _owner)
	{
		owner = _owner;
		node.SetActive(false);
	}
	
	public override void Enter()
	{
		node.SetActive(true);
		owner.bottomBar.SetItems(options);
		owner.bottomBar.onOptionClicked += OnButtonClicked;
		owner.backButton.onTouch += OnBackClicked;
	}
	
	public override void Execute() { }
	
	public override void Exit()
	{
		owner.bottomBar.onOptionClicked -= OnButtonClicked;
		owner.backButton.onTouch -= OnBackClicked;
		
		// Passing the node's transform makes Clear reparent the options back under this state
		// instead of destroying them. This keeps them for the next Enter.
		if (options != null && options.Length > 0)
			owner.bottomBar.Clear(node.transform);
		
		node.SetActive(false);
	}
	
	/// <summary>
	/// Plays the clip from the option's own AudioSource when it has one, else the default button
	/// clip from Resources, then passes the click to the subclass.
	/// </summary>
	public void OnButtonClicked(int _idx, Transform _option)
	{
		AudioSource source;
		source = _option.GetComponent<AudioSource>();
		if (source != null)
		{
			SoundManager.Instance.Play2DSound(source.clip);
		}
		else
		{
			SoundManager.Instance.Play2DSound(Resources.Load("fx/buttonDefault") as AudioClip);
		}
		
		OnOptionClicked(_idx, _option);
	}
	
	public abstract void OnOptionClicked(int _idx, Transform _option);
	public abstract void OnBackClicked(BoundingBoxButton _button);
}
