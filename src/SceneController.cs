/*
 * Keeps one SceneController alive across scene loads. NextScene records the new scene, loads it
 * and starts the fade-in only inside the Fade singleton's fade-out callback, so isRoomScene still
 * reports the old scene while the fade-out runs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Moves between scenes: fades out, loads the next scene and fades in; scenes wait on the fade
/// before they start.
/// </summary>
public class SceneController : MonoBehaviour
{
    public enum SCENE
    {
        TITLE,
        LOBBY,
        RESOURCE,
        ROOM,
        FRIEND,
        SHOP,
        RECORD,
        RANKING,
        OPTION,
        DEV_TEST,
    }

    /// <summary>
    /// Indexed by the SCENE value, so this list and the enum must stay in the same order; DEV_TEST
    /// loads the scene named Test.
    /// </summary>
    private static readonly string[] sceneNames = {
        "Title", "Lobby", "Resource", "Room", "Friend", "Shop", "Record", "Ranking", "Option", "Test",
    };

    public static SceneController instance;

    private SCENE currentScene;

    private void Awake()
    {
        // The first instance lives across loads, and any later copy destroys its own GameObject.
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
        } else {
            Destroy(gameObject);
        }
    }

    public void NextScene(SCENE scene)
    {
        SingletonMonoBehaviour<Fade>.Instance.FadeOut(() => {
            currentScene = scene;
            SceneManager.LoadScene(sceneNames[(int)scene]);
            SingletonMonoBehaviour<Fade>.Instance.FadeIn();
        });
    }

    public bool isRoomScene()
    {
        // currentScene starts at TITLE, the enum's zero value, until a NextScene fade-out has
        // finished.
        return currentScene == SCENE.ROOM;
    }
}
