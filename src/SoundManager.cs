using UnityEngine;

// Plays the sound effects at the saved effects volume: 2D ones through its own AudioSource, 3D ones through the
// AudioSource in the world that the caller gives.
public class SoundManager : MonoBehaviour
{
	static SoundManager instance;

	AudioSource source;
	float volume;

	public static SoundManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("SoundManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<SoundManager>();
			}
			return instance;
		}
	}

	void Awake()
	{
		source = gameObject.AddComponent<AudioSource>();
		source.playOnAwake = false;
		volume = Blackboard.Instance.saveGame.gameConfig.fxVolume;
	}

	public void Play2DSound(AudioClip _clip)
	{
		if (_clip != null)
			source.PlayOneShot(_clip, volume);
	}

	public void Play3DSound(AudioClip _clip, AudioSource _source)
	{
		_source.clip = _clip;
		_source.volume = volume;
		_source.Play();
	}

	public void setVolume(float _volume)
	{
		volume = _volume;
	}
}
