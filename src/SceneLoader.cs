/*
 * Shows a loading panel and loads a scene asynchronously after a two-second real-time delay.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using Photon;
using UnityEngine.EventSystems;

public class SceneLoader : MonoBehaviour
{
    [SerializeField]
    public string Scene
    {
        get;
        set;
    }

    public GameObject CurrentSelectedGameObject
    {
        get
        {
            return EventSystem.current.currentSelectedGameObject;
        }
        set
        {
            EventSystem.current.SetSelectedGameObject(value);
        }
    }

    public GameObject Panel;

    /// <summary>
    /// Pauses game time and clears the UI selection before loading. WaitForSecondsRealtime keeps
    /// the delay running while timeScale is 0.
    /// </summary>
    public void StartLoading(string scene)
    {
        GameManager.Instance.IsLoading = true;

        Time.timeScale = 0;
        Scene = scene;
        CurrentSelectedGameObject = null;
        Panel.SetActive(true);

        StartCoroutine(LoadNewScene());
    }

    /// <summary>
    /// This version leaves timeScale and IsLoading unchanged.
    /// </summary>
    public void PhotonStartLoading(string scene)
    {
        Scene = scene;
        Panel.SetActive(true);
        StartCoroutine(LoadNewScene());
    }

    IEnumerator LoadNewScene()
    {
        yield return new WaitForSecondsRealtime(2);
        AsyncOperation async = SceneManager.LoadSceneAsync(Scene);

        // While the load runs, each frame clears the selection, resets IsLoading and sets
        // timeScale back to 1.
        while (!async.isDone)
        {
            CurrentSelectedGameObject = null;
            GameManager.Instance.IsLoading = false;
            Time.timeScale = 1;
            yield return null;
        }
    }
}
