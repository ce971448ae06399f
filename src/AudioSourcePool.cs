using UnityEngine;
using System.Collections.Generic;

public class AudioSourcePool
{
	private LinkedList<AudioSource> audioSources;
	
	public AudioSourcePool(int _maxsounds, GameObject _parent, bool createAsSeparateGameObjects)
	{
		audioSources = new LinkedList<AudioSource>();
		
		for (int i = 0; i < _maxsounds; i++)
		{
			GameObject audioSourceObj;
            
			if (createAsSeparateGameObjects)
			{
                audioSourceObj = new GameObject("AudioSource" + i);
				audioSourceObj.transform.position = _parent.transform.position;
                audioSourceObj.transform.parent = _parent.transform;
			} else {
				// Otherwise every AudioSource is added to the parent itself.
				audioSourceObj = _parent;
			}
			
			AudioSource audioSource = audioSourceObj.AddComponent(typeof(AudioSource)) as AudioSource;
			audioSources.AddLast(audioSource);
		}
	}
	
	public AudioSource getAudioSource()
	{
		AudioSource audioSource = null;
		
		// Try to find an audio source that isn't playing...
		foreach (AudioSource _audioSource in audioSources)
		{
			if (!_audioSource.isPlaying)
			{
				audioSource = _audioSource;
				break;
			}
		}
		
		// Looking for an available audio source faild.. Then see if we can find non-looping audio source
		if (audioSource == null)
		{
			foreach (AudioSource _audioSource in audioSources)
			{
				// This source may still be playing and is taken over anyway, so looping sounds are
				// spared.
				if (_audioSource.loop == false)
				{
					audioSource = _audioSource;
					break;
				}
			}
		}
		
		// If we couldn't find empty audio source or non-looping audio source we'll settle for the oldest one
		if (audioSource == null)
		{
			// This needs _maxsounds above zero, since an empty pool has no First node.
			audioSource = audioSources.First.Value;
		}
		
		// Move the chosen AudioSource to the end of the pool
		audioSources.Remove(audioSource);
		// Moving the chosen source to the end keeps the list ordered from least to most recently
		// handed out, so First is always the oldest.
		audioSources.AddLast(audioSource);
		
		return audioSource;
	}
	
	// Only free resource - don't destroy game objects (often the parent object is responsable for that)
	public void FreeResources()
	{
		foreach(AudioSource audioSource in audioSources)
		{
			audioSource.clip = null;
		}
	}
}
