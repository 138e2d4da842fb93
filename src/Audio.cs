/*
 * Plays each clip in clips on its own looping child source, starting from Start. CreateSource
 * makes those children and records every source in sources.
 */
using System.Collections.Generic;
using UnityEngine;

public class Audio : MonoBehaviour
{
	public AudioClip[] clips;
	
	List<AudioSource> sources = new List<AudioSource>();

	void Start()
	{
		foreach (AudioClip clip in clips)
		{
			AudioSource source = CreateSource(clip, true);
			source.Play();
		}
	}

	public AudioSource CreateSource(AudioClip clip, bool loop = false)
	{
		var go = new GameObject("Audio");
		go.transform.parent = this.transform;
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = clip;
		source.loop = loop;
		// Every source is kept, whether looping or not.
		sources.Add(source);
		
		return source;
	}

}
