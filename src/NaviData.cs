/*
 * Asset holding one text line, a useSound flag and an AudioClip.
 */
using UnityEngine;

[CreateAssetMenu]
public class NaviData : ScriptableObject {
	public string text;
	public bool useSound;
	public AudioClip sound;
}
