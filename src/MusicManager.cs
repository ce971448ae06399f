using UnityEngine;

// Plays the music of the screen in a loop through one AudioSource that lives across scenes, at the saved volume.
public class MusicManager : MonoBehaviour
{
	static MusicManager instance;

	AudioSource source;

	public static MusicManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("MusicManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<MusicManager>();
			}
			return instance;
		}
	}

	void Awake()
	{
		source = gameObject.AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.loop = true;
		source.volume = Blackboard.Instance.saveGame.gameConfig.musicVolume;
	}

	public void Play(AudioClip _clip)
	{
		if (source.clip == _clip && source.isPlaying)
			return;

		source.clip = _clip;
		source.Play();
	}

	public void SetVolume(float _volume)
	{
		source.volume = _volume;
	}

	public void Stop()
	{
		source.Stop();
	}
}
