/*
 * Loads the scene named in the inspector whenever NextScene is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSwitch : MonoBehaviour {

    [SerializeField] private string SceneName = "";

    public void NextScene()
    {
        SceneManager.LoadScene(SceneName);
    }
}
