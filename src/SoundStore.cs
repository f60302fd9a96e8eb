using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sound effects built into the app (not the downloaded ones), each loaded once from
/// Resources/Sound by its lower-case list name, for example "Sound/se_decision".
/// </summary>
public class SoundStore
{
	public enum LIST
	{
		SE_DECISION,
		SE_DECISION_MAIN,
		SE_CANCEL,
		SE_SCROLL,
		SE_SCREENSHOT,
	}

	private static readonly Dictionary<LIST, AudioClip> sounds = new Dictionary<LIST, AudioClip>();

	/// <summary>
	/// Returns null when the clip is not in the build; SoundManager skips null clips.
	/// </summary>
	public static AudioClip getSound(LIST id)
	{
		AudioClip clip;
		if (sounds.TryGetValue(id, out clip) && clip != null) {
			return clip;
		}
		clip = Resources.Load<AudioClip>("Sound/" + id.ToString().ToLowerInvariant());
		sounds[id] = clip;
		return clip;
	}
}
