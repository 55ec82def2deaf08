/*
 * Plays a clip, picked by name from clips, once on one of two AudioSources. A null source or a
 * null clip array plays nothing, and so does a name that matches no clip.
 */
using UnityEngine;

/// <summary>
/// Plays the game's sound effects by clip name.
/// </summary>
public class AudioManager : MonoSingleton<AudioManager>
{
    public AudioSource effectSource;
    public AudioSource otherEffectSource;
    public AudioClip[] clips;

    public void PlayEffectAudio(string clipName)
    {
        Play(effectSource, clipName);
    }

    public void PlayOtherEffectAudio(string clipName)
    {
        Play(otherEffectSource, clipName);
    }

    private void Play(AudioSource source, string clipName)
    {
        if (source == null || clips == null)
            return;
        foreach (AudioClip clip in clips)
        {
            // Every clip with a matching name plays, so duplicate names sound together.
            if (clip.name == clipName)
            {
                source.PlayOneShot(clip);
            }
        }
    }
}
