/*
 * Plays clips through throwaway speaker GameObjects, using a clip table loaded from a JSON list
 * when the class is first touched. One-shot speakers destroy themselves after their clip; looped
 * speakers are tracked per sound ID so StopBGM and TurnOffAllSound can find them. Playback follows
 * the effect and BGM option flags.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class SoundManager
{
	public class Speaker : MonoBehaviour
	{
		protected AudioSource source;

		public void InitializeSpeaker()
		{
			// InitializeSpeaker must run before any play call, since every other member uses this
			// source.
			source = this.gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			source.reverbZoneMix = 0f;
		}

		public void PlaySoundOnce(SoundList soundID)
		{
			source.loop = false;
			AudioClip soundClip = GetSoundClip (soundID);
			source.PlayOneShot (soundClip);
			// The speaker GameObject removes itself once the clip has had time to finish.
			Destroy (gameObject, soundClip.length);
		}

		public void PlaySoundLoop(SoundList soundID)
		{
			AudioClip soundClip = GetSoundClip (soundID);
			SetSound (soundClip);
			source.loop = true;
			source.Play ();
		}

		public void SetSound(AudioClip __clip)
		{
			source.clip = __clip;
		}

		public void SetDontLoadDestroyObject()
		{
			DontDestroyOnLoad (this.gameObject);
		}

		public void TurnOff()
		{
			source.Stop ();
			Destroy (this.gameObject);
		}
	}

	public class SoundLoopSpeaker : Speaker
	{
		protected List<SoundList> m_PlayingSoundList = new List<SoundList>();
		protected int m_NowPlayingIndex = -1;

		public void AddPlaySoundList(List<SoundList> sounds)
		{
			m_PlayingSoundList.AddRange (sounds);
		}

		void Update()
		{
			// Acts only when the playing state and the BGM option disagree: either start the next
			// clip or stop.
			if (source.isPlaying != STD.I.OPTION_BGM)
			{
				if (!source.isPlaying && STD.I.OPTION_BGM)
				{
					if (m_PlayingSoundList.Count <= 0)
					{
						return;
					}

					// Advances and wraps: starting at -1 the first clip is index 0, and with three
					// clips index 2 goes to 3 and back to 0.
					m_NowPlayingIndex++;
					if (m_NowPlayingIndex < 0 || m_PlayingSoundList.Count <= m_NowPlayingIndex)
					{
						m_NowPlayingIndex = 0;
					}
						
					AudioClip soundClip = GetSoundClip (m_PlayingSoundList [m_NowPlayingIndex]);
					SetSound (soundClip);
					source.loop = false;
					source.Play ();
				} else if (source.isPlaying && !STD.I.OPTION_BGM)
				{
					source.Stop ();
				}
			}
		} 
	}

	static Dictionary<SoundList, AudioClip> m_audioDic = new Dictionary<SoundList, AudioClip>();

	static Dictionary<SoundList, Speaker> loopSoundList = new Dictionary<SoundList, Speaker>();

	public static readonly float SoundVolume = 0.1f;

	static SoundManager()
	{
		Initialize();
	}

	public static bool IsSoundPlaying(SoundList soundID)
	{
		if (loopSoundList.ContainsKey(soundID))
		{
			// Unity's null check also treats a destroyed speaker as null, so a looped sound turned
			// off elsewhere reports not playing.
			return (loopSoundList[soundID] != null);
		}
		return false;
	}

	public static Speaker GetSpeaker(SoundList soundID)
	{
		if (loopSoundList.ContainsKey(soundID))
		{
			return loopSoundList[soundID];
		}
		return null;
	}

	public static AudioClip GetSoundClip(SoundList soundID)
	{
		// Throws KeyNotFoundException for an ID absent from the loaded list.
		return m_audioDic[soundID];
	}

	public static void Initialize()
	{
		LoadSoundListData ();
	}

	public static Speaker CreateSpeaker()
	{
		Speaker speaker = new GameObject ("Speaker").AddComponent<Speaker> ();
		speaker.InitializeSpeaker ();
		return speaker;
	}

	public static SoundLoopSpeaker CreateLoopSpeaker()
	{
		SoundLoopSpeaker speaker = new GameObject ("LoopSpeaker").AddComponent<SoundLoopSpeaker> ();
		speaker.InitializeSpeaker ();
		return speaker;
	}

	public static void LoadSoundListData()
	{
		string soundListData = FileIOManager.ReadTextFile ("SoundList", ".json");
		JSONNode json = JSONNode.Parse (soundListData);
		for (int i = 0; i < json.Count; ++i)
		{
			// Dictionary.Add throws on a repeated Id, and each entry's SoundName is loaded from a
			// Sound folder under the contents path.
			m_audioDic.Add ((SoundList)json[i]["Id"].AsInt, FileIOManager.GetSoundFile ("Sound/" + json [i] ["SoundName"].Value, ".ogg"));
		}
	}

	public static void PlayEffectSound(SoundList soundID, bool isLoop = false)
	{
		if (STD.I.OPTION_FX)
		{
			PlaySound(soundID, isLoop);
		}
	}	

	public static void PlayBGM(SoundList soundID, bool isLoop = true)
	{
		if (STD.I.OPTION_BGM)
		{
			PlaySound(soundID, isLoop);
		}
	}

	public static void PlayBGMs(List<SoundList> sounds)
	{
		// This playlist speaker survives scene loads and is not stored in loopSoundList, so
		// StopBGM and TurnOffAllSound do not reach it.
		SoundLoopSpeaker speaker = CreateLoopSpeaker ();
		speaker.SetDontLoadDestroyObject ();
		speaker.AddPlaySoundList (sounds);
	}

	public static void StopBGM(SoundList soundID)
	{
		Speaker speaker = null;
		if (loopSoundList.TryGetValue (soundID, out speaker))
		{
			if (speaker != null)
			{
				speaker.TurnOff ();
			}
		}
	}

	private static void PlaySound(SoundList soundID, bool isLoop = false)
	{
		if (soundID == SoundList.None)
		{
			return;
		}

		if (!isLoop)
		{
			Speaker speaker = CreateSpeaker ();
			speaker.PlaySoundOnce (soundID);
		} else
		{
			// Any earlier speaker for the same ID is turned off and dropped first, keeping one
			// loop per ID.
			if (loopSoundList.ContainsKey (soundID))
			{
				if (loopSoundList [soundID] != null)
				{
					loopSoundList [soundID].TurnOff ();
				}
				loopSoundList.Remove (soundID);
			}

			Speaker speaker = CreateSpeaker ();
			speaker.PlaySoundLoop (soundID);
			loopSoundList.Add (soundID, speaker);
		}
	}

	public static void TurnOffAllSound()
	{
		// Copies the live speakers to a list before turning each off, then empties the table.
		loopSoundList.Values.Where (x => x != null).ToList ().ForEach (x => {
			x.TurnOff ();
		});
		loopSoundList.Clear ();
	}
}
