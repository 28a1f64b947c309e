/*
 * Plays its assigned clip as background music through AudioManager, using the configured fade time
 * at volume 0.85.
 */
using UnityEngine;

public class TorchMusicPlayer : MonoBehaviour 
{
    public float _fadeInTime;
    public AudioClip _musicToPlay;

    public void PlayBGM()
    {
        AudioManager.Instance.PlayBackGroundMusic(_musicToPlay, _fadeInTime, 0.85f);
    }
}
