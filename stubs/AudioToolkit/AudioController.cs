// Stand-in for the audio toolkit's AudioController and SingletonMonoBehaviour: remembers what plays and the category volumes; no sound.
using System.Collections.Generic;
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;
	// The scene's instance; one is made (kept across loads) if the scene has none.
	public static T Instance
	{
		get
		{
			if (!instance) instance = FindObjectOfType<T>();
			if (!instance)
			{
				GameObject g = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(g);
				instance = g.AddComponent<T>();
			}
			return instance;
		}
	}
}

public class AudioController : SingletonMonoBehaviour<AudioController>
{
	const float ClipLength = 1f;
	readonly Dictionary<string, float> playing = new Dictionary<string, float>();
	readonly Dictionary<string, float> volumes = new Dictionary<string, float>();
	string music;

	// A sound plays for ClipLength seconds or until stopped; music plays until stopped.
	public static void Play(string audioID) { Instance.playing[audioID] = Time.realtimeSinceStartup + ClipLength; }
	public static void PlayMusic(string audioID) { Instance.music = audioID; }
	public static void StopMusic() { Instance.music = null; }
	public static void Stop(string audioID)
	{
		Instance.playing.Remove(audioID);
		if (Instance.music == audioID) Instance.music = null;
	}
	public static void StopAll() { Instance.playing.Clear(); Instance.music = null; }
	public static bool IsPlaying(string audioID)
	{
		return Instance.music == audioID || Instance.playing.TryGetValue(audioID, out float end) && end > Time.realtimeSinceStartup;
	}
	public static void SetCategoryVolume(string name, float volume) { Instance.volumes[name] = volume; }
	public static float GetCategoryVolume(string name) { return Instance.volumes.TryGetValue(name, out float v) ? v : 1f; }
	// No clips are held, so there is nothing to unload.
	public void UnloadAllAudioClips() { }
}
