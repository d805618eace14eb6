/*
 * Loads a clip from the Resources folder named after its category; returns null for empty names or
 * missing clips.
 */
using System.IO;
using UnityEngine;

public class SoundLoader
{
    public static AudioClip LoadSound(SoundCategory category, string soundName)
    {
        if (string.IsNullOrEmpty(soundName))
            return null;

        var resource = Resources.Load<AudioClip>(Path.Combine(category.ToString(), soundName));
        if (resource == null)
            Debug.LogError("Unable to find sound named " + soundName);
        return resource;
    }
}
