/*
 * Exposes scene loading and unloading by build index or by name, URL opening and quitting as
 * public instance methods, each forwarding straight to SceneManager or Application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ApplicationHelper : MonoBehaviour
{
    public void LoadLevel(int index)
    {
        SceneManager.LoadScene(index);
    }

    public void LoadLevel(string levelName)
    {
        SceneManager.LoadScene(levelName);
    }

    public void UnloadLevel(int index)
    {
        SceneManager.UnloadScene(index);
    }

    public void UnloadLevel(string levelName)
    {
        SceneManager.UnloadScene(levelName);
    }

    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    public void Quit()
    {
        Application.Quit();
    }
}
