/*
 * Singleton that finds five named scene objects at Awake, sets their volumes, and plays their
 * AudioSource by SoundType.
 */
using UnityEngine;

public class SoundManager : Singleton<SoundManager>
{
	public enum SoundType
	{
		Key,
		Bip,
		Slide,
		Tap,
		Paper
	}
	
	GameObject goSoundKey;
	GameObject goSoundBip;
	GameObject goSoundSlide;
	GameObject goSoundTap;
	GameObject goSoundPaper;
	
	void Awake()
	{
		// GameObject.Find returns only active objects and gives null if none matches, so a missing
		// object makes the volume lines throw.
		goSoundKey = GameObject.Find("sound_key");
		goSoundBip = GameObject.Find("sound_bip");
		goSoundSlide = GameObject.Find("sound_slide");
		goSoundTap = GameObject.Find("sound_tap");
		goSoundPaper = GameObject.Find("sound_paper");

		// Paper plays at 0.5; the other four play at 0.2.
		goSoundKey.audio.volume = 0.2f;
		goSoundBip.audio.volume = 0.2f;
		goSoundSlide.audio.volume = 0.2f;
		goSoundTap.audio.volume = 0.2f;
		goSoundPaper.audio.volume = 0.5f;
	}
	
	void Update()
	{
		
	}

	/// <summary>
	/// True when any of the five sources is still playing.
	/// </summary>
	public bool IsSoundPlaying()
	{
		return goSoundKey.audio.isPlaying
			|| goSoundBip.audio.isPlaying
				|| goSoundSlide.audio.isPlaying
				|| goSoundTap.audio.isPlaying
				|| goSoundPaper.audio.isPlaying;

	}
	
	/// <summary>
	/// A positive delay, in seconds, uses PlayDelayed; zero or negative plays at once. Play
	/// restarts a clip that is already playing, and a value outside the five cases does nothing.
	/// </summary>
	public void PlaySound(SoundType soundType, float delay = 0f)	//> 0: plays with delay
	{
		bool bIsDelayed = delay > 0f;
			
		switch(soundType)
		{
		case SoundType.Key:
			if(bIsDelayed)
				goSoundKey.audio.PlayDelayed(delay);
			else
				goSoundKey.audio.Play();
			break;
			
		case SoundType.Bip:
			if(bIsDelayed)
				goSoundBip.audio.PlayDelayed(delay);
			else 
				goSoundBip.audio.Play();
			break;
			
		case SoundType.Slide:
			if(bIsDelayed)
				goSoundSlide.audio.PlayDelayed(delay);
			else
				goSoundSlide.audio.Play();
			break;
			
		case SoundType.Tap:
			if(bIsDelayed)
				goSoundTap.audio.PlayDelayed(delay);
			else
				goSoundTap.audio.Play();
			break;
			
		case SoundType.Paper:
			if(bIsDelayed)
				goSoundPaper.audio.PlayDelayed(delay);
			else
				goSoundPaper.audio.Play();
			break;
		}
	}
}
