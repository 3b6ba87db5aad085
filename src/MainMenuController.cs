using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

/// <summary>
/// Drives the start menu and plays UI sounds from a fixed pool of _maximumSFXSounds audio sources
/// built at startup.
/// </summary>
public class MainMenuController : MonoBehaviour, IAudioPlayer
{

	[SerializeField]
	private GameObject _mainMenu;
	[SerializeField]
	private OptionsMenu _optionsMenu;

	[SerializeField]
	private GameObject _UICrossFade;
	[SerializeField]
	private GameObject _spriteCrossFade;
	[SerializeField]
	private GameObject _player;

	[SerializeField]
	private string SceneName = "SCN_Main";		//Name of the scene to be loaded when we hit start

	[Header("Audio Data")]
	[SerializeField]
	private int _maximumSFXSounds = 5;
	[SerializeField]
	private AudioMixerGroup _SFXUIMixerGroup;

	private List<AudioSource> _playingSFXSounds;
	private List<AudioSource> _idleSFXSounds;

	//This bool is used to make sure the scene loading in NextScene is only started once.
	//This bool is set to true once the player has hit start.
	bool loadingScene = false;

	void Start()
	{
		Cursor.visible = true;

		InitSFXSounds();

		// The pool is built first because every Play2DAudio call indexes into the pool lists.
		_optionsMenu.Init(this);
    }

	//This function is called when the player hits start
	//The scene is not immediately activated. The crossfades are shown first and the "loadingScene" bool is set to true.
	public void NextScene()
	{
		// Guards against a second press starting another load and coroutine.
		if (loadingScene)
			return;

		loadingScene = true;

		Play2DAudio(Variables.SFXTypes.UI, Variables.SFXActions.WakeUp);
		_UICrossFade.SetActive(true);

		StartCoroutine(LoadGameAsync());
	}

	IEnumerator LoadGameAsync()
	{
		_player.gameObject.SetActive(true);

		AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(SceneName);

        // With activation held off, Unity keeps progress at 0.9, so the loop waits for 0.9 rather
        // than isDone.
        asyncLoad.allowSceneActivation = false;
        //While the asynchronous operation to load the new scene is not yet complete, continue waiting until it's done.
        while (asyncLoad.progress < 0.9f)
        {
            yield return null;
        }

		_spriteCrossFade.SetActive(true);

		// Gives the sprite crossfade half a second before the new scene replaces this one.
		yield return new WaitForSeconds(.5f);

		asyncLoad.allowSceneActivation = true;
	}
	
	public void LoadOptionsMenu()
	{
		Play2DAudio(Variables.SFXTypes.UI, Variables.SFXActions.StartAttack);
		_optionsMenu.OpenMenu(_mainMenu);
	}

	public void QuitGame()
	{
		Play2DAudio(Variables.SFXTypes.UI, Variables.SFXActions.EndAttack);
		Application.Quit();
	}

	public void OnHoverSound()
	{
		Play2DAudio(Variables.SFXTypes.UI, Variables.SFXActions.Move);
	}

	#region SFX
	/// <summary>
	/// A source returns to idle only when it is stolen here, so once all sources have been used,
	/// every new sound cuts off the oldest one.
	/// </summary>
	public void Play2DAudio(Variables.SFXTypes type, Variables.SFXActions action)
	{
		//If we have no idle sounds, we stop the oldest still-playing SFX to make room for the new one
		if (_idleSFXSounds.Count <= 0)
		{
			StopOldestSFXSound();
		}

		AudioClip clip = GetUIClip(action);

		if (clip == null)
			return;

		// A spatialBlend of 0 plays fully 2D, so the position does not affect what is heard.
		PlaySFX(clip, 0f, Vector3.zero);
	}

	private void InitSFXSounds()
	{
		_playingSFXSounds = new List<AudioSource>();
		_idleSFXSounds = new List<AudioSource>();

		// _maximumSFXSounds must be at least 1, or the first play has no source to take.
		for (int i = 0; i < _maximumSFXSounds; i++)
		{
			GameObject soundObject = new GameObject();
			soundObject.transform.SetParent(transform);
			soundObject.name = "Sound" + i;

			AudioSource soundSource = soundObject.AddComponent<AudioSource>();
			soundSource.playOnAwake = false;
			soundSource.outputAudioMixerGroup = _SFXUIMixerGroup;
			// Distance and rolloff only take effect if a caller passes a spatialBlend above 0.
			soundSource.maxDistance = 30;
			soundSource.rolloffMode = AudioRolloffMode.Linear;
			_idleSFXSounds.Add(soundSource);
		}
	}
	
	//This function gets called in the instance where we reach the maximum number of SFX sounds at the same time.
	//When we stop this oldest SFX, it gets moved back into the _idleSFXSounds
	private void StopOldestSFXSound()
	{
		// Index 0 is the oldest because PlaySFX appends to the end.
		AudioSource sound = _playingSFXSounds[0];
		_playingSFXSounds.RemoveAt(0);
		sound.Stop();
		_idleSFXSounds.Add(sound);
	}
	
	private AudioClip GetUIClip(Variables.SFXActions action)
	{
		AudioClip clip = null;
		switch (action)
		{
			case Variables.SFXActions.StartAttack:
				clip = Resources.Load<AudioClip>("SFX/UI/SFX_UI_Confirm");
				break;
			case Variables.SFXActions.EndAttack:
				clip = Resources.Load<AudioClip>("SFX/UI/SFX_UI_Back");
				break;
			case Variables.SFXActions.Move:
				clip = Resources.Load<AudioClip>("SFX/UI/SFX_UI_Hover");
				break;
			case Variables.SFXActions.WakeUp:
				clip = Resources.Load<AudioClip>("SFX/UI/SFX_UI_Start");
				break;
			// Unmapped actions give null, and Play2DAudio then plays nothing.
			default:
				break;
		}
		return clip;
	}
	private void PlaySFX(AudioClip clip, float spatialBlend, Vector3 location)
	{
		// Callers must ensure that an idle source exists.
		AudioSource sound = _idleSFXSounds[0];
		_idleSFXSounds.RemoveAt(0);

		sound.transform.position = location;
		sound.clip = clip;
		sound.spatialBlend = spatialBlend;
		sound.Play();

		_playingSFXSounds.Add(sound);
	}
	#endregion
}
