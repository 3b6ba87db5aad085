/*
 * Runs an options screen that keeps three volume sliders, their percentage labels and three
 * AudioMixer parameters in step, and saves the slider values in PlayerPrefs. Init must be called
 * first with an IAudioPlayer: it loads the stored volumes and sets the initialized flag that gates
 * the UI sounds. OpenMenu hides the calling menu and shows this one, and CloseMenu or Escape
 * reverses that. Sliders run linear from 0 to 1, and the mixer gets that value as decibels clamped
 * at -80.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour
{
	private GameObject _previousMenu;

	[SerializeField]
	private AudioMixer _masterMixer;
	[SerializeField]
	private AudioSource _sfxAudio;
	[SerializeField]
	private IAudioPlayer _audioPlayer;

	[SerializeField]
	private Toggle fullScreenToggle;
	[SerializeField]
	private Slider musicSlider;
	[SerializeField]
	private Slider soundSlider;
	[SerializeField]
	private Slider ambientSlider;

	[SerializeField]
	private Text musicText;
	[SerializeField]
	private Text soundText;
	[SerializeField]
	private Text ambientText;

	private bool initialized = false;

	public void Init(IAudioPlayer audioPlayer)
	{
		_audioPlayer = audioPlayer;
		initialized = true;

		// When the key exists, the slider, label and mixer are set from it; otherwise only the
		// default 1.0 is stored, and the controls keep their scene values.
		if (PlayerPrefs.HasKey("MusicVolume"))
		{
			float value = PlayerPrefs.GetFloat("MusicVolume");
			// A stored value below 0.0001 counts as muted.
			if (value < 0.0001f)
				value = 0f;

			musicSlider.value = value;
			int percent = Mathf.FloorToInt(100.0f * value);
			musicText.text = percent + "%";

			// Convert to dBSPL
			value = Mathf.Log10(value) * 20;
			// Example: 0.5 gives 50% and about -6 dB, while 0 gives negative infinity from Log10,
			// which this clamp turns into -80.
			if (value < -80.0f)
				value = -80.0f;

			_masterMixer.SetFloat("MusicVolume", value);
		}
		else
		{
			PlayerPrefs.SetFloat("MusicVolume", 1.0f);
		}

		if (PlayerPrefs.HasKey("SFXVolume"))
		{
			float value = PlayerPrefs.GetFloat("SFXVolume");
			if (value < 0.0001f)
				value = 0f;

			soundSlider.value = value;
			int percent = Mathf.FloorToInt(100.0f * value);
			soundText.text = percent + "%";

			// Convert to dBSPL
			value = Mathf.Log10(value) * 20;
			if (value < -80.0f)
				value = -80.0f;

			_masterMixer.SetFloat("SFXVolume", value);
		}
		else
		{
			PlayerPrefs.SetFloat("SFXVolume", 1.0f);
		}

		if (PlayerPrefs.HasKey("EnvironmentVolume"))
		{
			float value = PlayerPrefs.GetFloat("EnvironmentVolume");
			if (value < 0.0001f)
				value = 0f;

			ambientSlider.value = value;
			int percent = Mathf.FloorToInt(100.0f * value);
			ambientText.text = percent + "%";

			// Convert to dBSPL
			value = Mathf.Log10(value) * 20;
			if (value < -80.0f)
				value = -80.0f;

			_masterMixer.SetFloat("EnvironmentVolume", value);
		}
		else
		{
			PlayerPrefs.SetFloat("EnvironmentVolume", 1.0f);
		}
	}

	/// <summary>
	/// Writes what the sliders show back to PlayerPrefs when the object is destroyed, so changes
	/// made in the menu are kept.
	/// </summary>
	private void OnDestroy()
	{
		PlayerPrefs.SetFloat("MusicVolume", musicSlider.value);
		PlayerPrefs.SetFloat("SFXVolume", soundSlider.value);
		PlayerPrefs.SetFloat("EnvironmentVolume", ambientSlider.value);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Update runs only while this object is active, so Escape closes the menu only while it is
	/// shown.
	/// </summary>
	private void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			CloseMenu();
		}
	}
	
	/// <summary>
	/// OpenMenu must have run first, since this reactivates the menu it stored.
	/// </summary>
	public void CloseMenu()
	{
		_previousMenu.SetActive(true);
		this.gameObject.SetActive(false);

		_audioPlayer.Play2DAudio(Variables.SFXTypes.UI, Variables.SFXActions.EndAttack);
	}

	public void OpenMenu(GameObject previousMenu)
	{
		_previousMenu = previousMenu;
		_previousMenu.SetActive(false);
		SetMenuValues();

		this.gameObject.SetActive(true);
	}

	private void SetMenuValues()
	{
		fullScreenToggle.isOn = Screen.fullScreen;
	}

	public void ToggleFullscreen(bool toggle)
	{
		Screen.fullScreen = toggle;
		// The initialized check keeps the sound off until Init has supplied _audioPlayer.
		if(initialized)
			_audioPlayer.Play2DAudio(Variables.SFXTypes.UI, Variables.SFXActions.StartAttack);
	}


	public void MusicValueChanged(float value)
	{
		int percent = Mathf.FloorToInt(100.0f * value);
		musicText.text = percent + "%";

		// Convert to dBSPL
		value = Mathf.Log10(value) * 20;
		if (value < -80.0f)
			value = -80.0f;

		_masterMixer.SetFloat("MusicVolume", value);
	}

	public void SoundValueChanged(float value)
	{
		int percent = Mathf.FloorToInt(100.0f * value);
		soundText.text = percent + "%";

		// Convert to dBSPL
		value = Mathf.Log10(value) * 20;
		if (value < -80.0f)
			value = -80.0f;

		_masterMixer.SetFloat("SFXVolume", value);

		// Previews the effect volume by playing _sfxAudio, without restarting a clip already
		// playing, only once initialized and while the menu is shown.
		if (!_sfxAudio.isPlaying && this.gameObject.activeSelf && initialized)
			_sfxAudio.Play();
	}

	public void AmbientValueChanged(float value)
	{
		int percent = Mathf.FloorToInt(100.0f * value);
		ambientText.text = percent + "%";

		// Convert to dBSPL
		value = Mathf.Log10(value) * 20;
		if (value < -80.0f)
			value = -80.0f;

		_masterMixer.SetFloat("EnvironmentVolume", value);
	}

	public void OnHover()
	{
		if(initialized)
			_audioPlayer.Play2DAudio(Variables.SFXTypes.UI, Variables.SFXActions.Move);
	}
}
