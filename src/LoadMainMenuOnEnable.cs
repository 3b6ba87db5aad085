/*
 * Loads the "MainMenu" scene each time this component becomes enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadMainMenuOnEnable : MonoBehaviour
{
    private void OnEnable()
    {
        SceneManager.LoadScene("MainMenu");
    }
}
