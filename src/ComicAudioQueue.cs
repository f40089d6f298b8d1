/*
 * Plays a list of clips on one AudioSource at set times. Once StartAudio starts the timer, Update
 * plays each segment whose startTime has passed. It then flags that segment running so it plays
 * only once, and Reset zeroes the timer and clears the flags.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class ComicAudioQueue : MonoBehaviour 
{
	AudioSource _src;
	
	public List<AudioSegment> segments = new List<AudioSegment>();
	
	public AudioSource source {
		get{
			if (_src == null)
			{
				_src = GetComponent<AudioSource>();
			}
			return _src;
		}
	}
	
	public bool started = false;
	
	[System.Serializable]
	public class AudioSegment
	{
		public bool running = false;
		public float startTime;
		public AudioClip clip;
	}
	
	public void StartAudio()
	{
		if (!started)
		{
			started = true;
			Reset();
		}
	}
	
	public void StopAudio()
	{
		started = false;
		Reset();
		source.Stop();
	}
	
	public void Reset()
	{
		timer = 0.0f;
		for (int i = 0; i < segments.Count; ++i)
		{
			segments[i].running = false;
		}
	}
	
	float timer = 0.0f;
	
	void Update() 
	{
		if (started) timer += Time.deltaTime;
		for (int i = 0; i < segments.Count; ++i)
		{
			var s = segments[i];
			// The running flag keeps a segment from restarting every frame.
			if (timer > s.startTime && !s.running)
			{
				PlayClip(s.clip);
				s.running = true;
			}
		}
	}
	
	public void PlayClip(AudioClip clip)
	{
		// All segments share one source, so a new clip cuts off the one still playing.
		source.Stop();
		source.clip = clip;
		source.Play();
	}
}
