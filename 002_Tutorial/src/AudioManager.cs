/*
 * Runs sound playback as a single instance that survives scene loads. Start creates a pool of
 * child AudioSources, and Play2DSound and Play3DSound hand each clip to the first child that is
 * not playing. Background music plays through the AudioSource on the scene object tagged
 * "ambientsound", and ChangeBGM cross-fades it. Both effect and music volumes pass through
 * getAppliedVolume using the stored VolumeType. The mute flags make new play requests return
 * without playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
    /////////////////////////////////////////////////////////////////////
    //INSTANCE 
    /////////////////////////////////////////////////////////////////////
    static AudioManager _instance = null;
    /// <summary>
    /// Uses an existing AudioManager in the scene if there is one. Otherwise it instantiates the
    /// "AudioManager" prefab from Resources and searches again for the component.
    /// </summary>
    public static AudioManager Instance
    {
        get
        {
            if( _instance == null )
            {
                _instance = GameObject.FindObjectOfType(typeof(AudioManager)) as AudioManager; 
                if( _instance == null )
                {
                    GameObject newManagerPrefab = Resources.Load("AudioManager") as GameObject;
                    GameObject newManager = GameObject.Instantiate(newManagerPrefab) as GameObject;
                    _instance = GameObject.FindObjectOfType(typeof(AudioManager)) as AudioManager;
                }
            }
            return _instance;
        }
    }

    public enum VolumeType { TYPE_OFF, TYPE_25P, TYPE_50P, TYPE_100P }
	VolumeType _SFXVolume;
	bool _SFXMute;
	VolumeType _BGMVolume;
	bool _BGMMute;

    void Awake()
    {
        _instance = this;

        _SFXVolume = PridaRix.JDGameData.Settings_EffectSound;
		_SFXMute = false;

		_BGMVolume = PridaRix.JDGameData.Settings_BgSound;
		_BGMMute = false;

        DontDestroyOnLoad(this.gameObject);
    }

	AudioSource _levelAmbientSource = null;

    #region Audio Source
    /////////////////////////////////////////////////////////////////////
    //AUDIO SOURCE
    /////////////////////////////////////////////////////////////////////
    public int _maxChannelCount = 8;
    public float _3dSoundMinDist = 5f;
    public float _3dSoundMaxDist = 30f;
	float _3dPanStartDist = 5f;
	float _3dPanInterval = 7f;
    private ArrayList listAudioSources = new ArrayList();

    void Start()
	{
        // Replaces whatever value the inspector set, so the pool always has 24 sources.
        _maxChannelCount = 24;
		for(int j = 0;j < _maxChannelCount ; j++)
		{
            GameObject newGO = new GameObject();
            AudioSource newAudioSource = newGO.AddComponent<AudioSource>();
            newGO.name = "audioSource_" + j.ToString();
            // Each pooled source is a child of the manager. The play methods find free sources by
            // scanning the children, not a list.
            newGO.transform.parent = _instance.transform;

            // set default values for unity 5.0
            newAudioSource.playOnAwake = false;
            newAudioSource.minDistance = _3dSoundMinDist;
            newAudioSource.maxDistance = _3dSoundMaxDist;
            newAudioSource.dopplerLevel = 0f;
            newAudioSource.spread = 0f;

            listAudioSources.Add(listAudioSources);
		}
    }
    #endregion

    #region BGM
    /////////////////////////////////////////////////////////////////////
    //BGM
    /////////////////////////////////////////////////////////////////////
    public void PlayBackGroundMusic(AudioClip bgm, float fadeInTime, float volume)
	{
		// Requests made while music is muted or off are dropped, not queued. Unmuting later only
		// restarts whatever clip the ambient source already holds.
		if( null == bgm || _BGMMute || _BGMVolume == VolumeType.TYPE_OFF )
			return;

		// The ambient source is looked up again on every call because scenes can replace the
		// tagged object.
		GameObject ambientsound = GameObject.FindGameObjectWithTag( "ambientsound" );
		if( null != ambientsound )
		{
			_levelAmbientSource = ambientsound.GetComponent<AudioSource>();
		}

        if( null == _levelAmbientSource || !_levelAmbientSource.enabled )
		{
			return;
		}

        StartCoroutine( ChangeBGM( bgm, fadeInTime, volume ) );
    }

	public void StopBackGroundMusic(float fadeoutTime = 0.5f)
	{
		if( null == _levelAmbientSource )
		{
			GameObject ambientsound = GameObject.FindGameObjectWithTag( "ambientsound" );
			if( null != ambientsound )
			{
				_levelAmbientSource = ambientsound.GetComponent<AudioSource>();
			}
		}

		if( null == _levelAmbientSource || !_levelAmbientSource.enabled || _BGMMute )
			return;

		// Passing a null clip makes ChangeBGM stop after the fade-out, so this 0.5 target volume
		// is never applied.
		StartCoroutine( ChangeBGM( null, fadeoutTime, 0.5f ) );
	}

    public AudioClip GetCurBackGroundAudioClip()
    {
        if( null == _levelAmbientSource )
            return null;

        return _levelAmbientSource.clip;
    }

	float _levelAmbientVolume = LevelAmbientBaseVolume;
	const float LevelAmbientBaseVolume = 1f;
	/// <summary>
	/// Scales a requested volume by the setting: TYPE_50P halves it, for example 0.85 becomes
	/// 0.425, and TYPE_25P quarters it. TYPE_100P and TYPE_OFF leave it unchanged, so callers must
	/// check TYPE_OFF themselves.
	/// </summary>
	static float getAppliedVolume( float targetVolume, VolumeType vt )
	{
		switch( vt )
		{
		case VolumeType.TYPE_50P:
			targetVolume *= 0.5f;
			break;
		case VolumeType.TYPE_25P:
			targetVolume *= 0.25f;
			break;
		}
		return targetVolume;
	}
	private IEnumerator ChangeBGM( AudioClip clipToPlay, float changeDuration, float targetVolume )
	{
		if( null == _levelAmbientSource )
		{
			yield break;
		}
		bool isStopBGM = ( null == clipToPlay );

		// The duration is split evenly between fading out and fading in. A duration of 2 gives 1
		// second each, and 0 skips both loops and switches at once.
		float fadeOutTime = 0.5f * changeDuration;
		float accumTime = 0; 
		float originalVolume = _levelAmbientSource.volume;
		while( accumTime < fadeOutTime )
		{
			// The source is checked again after each yield because it can be destroyed between
			// frames, for example when a scene unloads.
			if(null != _levelAmbientSource)
				_levelAmbientSource.volume = Mathf.Lerp( originalVolume, 0f, accumTime / fadeOutTime );

			yield return null;

			accumTime += Time.deltaTime;
		}

		if(null != _levelAmbientSource)
			_levelAmbientSource.volume = 0f;

		// Stopping only fades the volume to 0; the source keeps playing silently.
		if( isStopBGM )
			yield break;

		// Stores the unscaled volume so applyBGSoundVolume can rescale it when the setting changes
		// later.
		_levelAmbientVolume = targetVolume;
		targetVolume = getAppliedVolume( targetVolume, _BGMVolume );

		if( null == _levelAmbientSource )
		{
			yield break;
		}

        _levelAmbientSource.clip = clipToPlay;
        _levelAmbientSource.Play();

		accumTime = 0;
		while( accumTime < fadeOutTime )
		{
			if(null != _levelAmbientSource)
				_levelAmbientSource.volume = Mathf.Lerp( 0f, targetVolume, accumTime / fadeOutTime );

			yield return null;

			accumTime += Time.deltaTime;
		}

		if(null != _levelAmbientSource)
			_levelAmbientSource.volume = targetVolume;
	}

    #endregion
    #region 3DSOUND
    /////////////////////////////////////////////////////////////////////
    //2D SOUND
    /////////////////////////////////////////////////////////////////////
    public void Play2DSound(AudioClip clip, float volume = 1f, float pitch = 1f)
	{
		if(_SFXMute || _SFXVolume == VolumeType.TYPE_OFF)
			return;

		volume = getAppliedVolume( volume, _SFXVolume );

		Transform pc = ObjectManager.Instance.GetLocalPC();
        // Needs a listener on the main camera or a local player. The sound is placed at the camera
        // if it has the listener, otherwise at the player.
        if( null == Camera.main.GetComponent<AudioListener>() && null == pc )
        {
            return;
        }

        Vector3 playPosition = null != Camera.main.GetComponent<AudioListener>() ? Camera.main.transform.position : pc.position;

		for(int i = 0 ; i < this.transform.childCount ; i++)
		{
            AudioSource newAudioSource = this.transform.GetChild(i).GetComponent<AudioSource>();

            // Takes the first idle child. If all 24 are playing, the sound is silently skipped.
            if(null != newAudioSource && false == newAudioSource.isPlaying )
			{
                newAudioSource.clip = clip;
                newAudioSource.transform.position = playPosition;
                newAudioSource.volume = volume;
                newAudioSource.pitch = pitch;
                newAudioSource.time = 0.0f;

                newAudioSource.spatialBlend = 0.0f;// for 2D Sounds

                newAudioSource.Play();
				break;
			}
		}       
	}

    public void Play3DSound(AudioClip clip, Vector3 position, float volume = 1f, float pitch = 1f
                            , float customMinDist = -1f, float customMaxDist = -1f
        )
    {
		if(_SFXMute || _SFXVolume == VolumeType.TYPE_OFF)
			return;

        int count = this.transform.childCount;

		volume = getAppliedVolume( volume, _SFXVolume );

		for(int i = 0 ; i < count ; i++)
		{
            AudioSource newAudioSource = this.transform.GetChild(i).GetComponent<AudioSource>();

			if(null != newAudioSource && false == newAudioSource.isPlaying )
			{
                // Custom distances are used only when both are positive; otherwise the defaults of
                // 5 and 30 are restored, since a reused source keeps the values from its last
                // sound.
                if (customMinDist > Mathf.Epsilon
                    && customMaxDist > Mathf.Epsilon)
                {
                    newAudioSource.minDistance = customMinDist;
                    newAudioSource.maxDistance = customMaxDist;

                }
                else
                {
                    newAudioSource.minDistance = _3dSoundMinDist;
                    newAudioSource.maxDistance = _3dSoundMaxDist;
                }
                newAudioSource.clip = clip;
                newAudioSource.transform.position = position;
                newAudioSource.volume = volume;
                newAudioSource.pitch = pitch;
                newAudioSource.time = 0.0f;
                
				// change 2D/3D ratio
				if( null != ObjectManager.Instance.GetLocalPC() )
				{
					Vector3 pcPos = ObjectManager.Instance.GetLocalPC().position;
					// Blends from 2D to 3D by horizontal distance to the player. Up to 5 the sound
					// is fully 2D; beyond that the blend is (d - 5) / 7, capped at 1. So 8.5 gives
					// 0.5, and 12 or more is fully 3D.
					Vector3 displacement = pcPos - position;
					displacement.y = 0f;
					float sqrDist = displacement.magnitude;
					if( sqrDist <= _3dPanStartDist  )
					{
						newAudioSource.spatialBlend = 0f;
					}
					else
					{
						newAudioSource.spatialBlend = Mathf.Min( 1f, ( sqrDist - _3dPanStartDist ) / _3dPanInterval );
					}
				}
				else
				{
					newAudioSource.spatialBlend = 0f;
				}

                newAudioSource.Play();
				break;
			}
		}
    }
    #endregion

    #region User Config
    /////////////////////////////////////////////////////////////////////
    //USER CONFIG
    /////////////////////////////////////////////////////////////////////
    public void Mute3DSound(bool isMute)
	{
        _SFXMute = isMute;
	}
	
    public void Set3DSoundVolume(VolumeType vol)
	{
		_SFXVolume = vol;
    }

	/// <summary>
	/// Applies the current music settings to the tagged source right away: it rescales the last
	/// requested volume, stops playback when muted or off, and otherwise restarts it if it is not
	/// playing.
	/// </summary>
	void applyBGSoundVolume()
	{
		GameObject ambientsound = GameObject.FindGameObjectWithTag( "ambientsound" );
		if( null != ambientsound )
		{
			AudioSource lvlAmbientSrc = ambientsound.GetComponent<AudioSource>();
			lvlAmbientSrc.volume = getAppliedVolume( _levelAmbientVolume, _BGMVolume );
			if( _BGMMute || _BGMVolume == VolumeType.TYPE_OFF )
			{
				lvlAmbientSrc.Stop();
			}
			else if(!lvlAmbientSrc.isPlaying )
			{
				lvlAmbientSrc.Play();
			}
		}
	}

    public void MuteBgSound(bool isMute)
    {
        _BGMMute = isMute;
		applyBGSoundVolume();
	}

    public void SetBGSoundVolume(VolumeType vol)
	{
		_BGMVolume = vol;
		applyBGSoundVolume();
    }
	public void ApplySettings()
	{
		applyBGSoundVolume();
	}

    /// <summary>
    /// Pause and Resume set both mute flags outright. Resume unmutes even if the user had muted
    /// sound before Pause.
    /// </summary>
    public void Pause()
    {
        Mute3DSound(true);
        MuteBgSound(true);
    }

    public void Resume()
    {
        Mute3DSound(false);
        MuteBgSound(false);
    }
    #endregion
}
