using UnityEngine;

/// <summary>
/// A car's engine and skid sounds: init starts them once the car is driven, Skid sets the skid
/// volume.
/// </summary>
public class SoundController : MonoBehaviour
{
	public AudioClip engineSound;
	public AudioClip skidSound;
	[HideInInspector]
	public bool inited = false;
	[HideInInspector]
	public float skidVolume = 0;
	private AudioSource engineSource;
	private AudioSource skidSource;

	public void init()
	{
		if(inited) return;
		inited = true;
		engineSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
		skidSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
		engineSource.PlayOneShot(engineSound);
	}

	public void Skid(float volume)
	{
		skidVolume = Mathf.Clamp01(volume);
		if(skidSource == null) return;
		if(skidVolume > 0) skidSource.PlayOneShot(skidSound, skidVolume);
		else skidSource.Stop();
	}
}
