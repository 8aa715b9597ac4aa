/*
 * Data asset used by AudioEntity: one track type shared by all groups, plus named groups, each a
 * list of clip-and-options entries from which one is picked at random per play.
 */
using UnityEngine;
using MoreMountains.Tools;
using System.Collections.Generic;
using Dorradex.Managers;
using MoreMountains.Feedbacks;

[CreateAssetMenu(fileName = "NewAudioPackage", menuName = "Deflector/AudioPackage", order = 2)]
public class AudioPackage : ScriptableObject
{
    public MMSoundManager.MMSoundManagerTracks trackType;
    public List<SoundGroup> sounds;
}

[System.Serializable]
public class SoundGroup
{
    public string name;
    public bool useLocalAudioSource;
    [SerializeField]
    public List<Sound> sounds;
    /// <summary>
    /// Used only when trackType is Sfx, where true forces a spatial blend of 1.
    /// </summary>
    public bool forceSfxSpatialBlend = true;
}

[System.Serializable]
public class Sound
{
    public AudioClip clip;
    public MMSoundManagerPlayOptions options = MMSoundManagerPlayOptions.Default;
}
