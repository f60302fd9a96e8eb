using UnityEngine;

/// <summary>
/// Base of the app's error reporter: one instance that survives scene loads. A subclass catches
/// the logs and sends the reports.
/// </summary>
public class BugReporter : MonoBehaviour {
    protected static BugReporter _instance;

    public static BugReporter Instance {
        get {
            return _instance;
        }
    }

    void Awake() {
        if (_instance != null && _instance != this) {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy() {
        if (_instance == this) {
            _instance = null;
        }
    }
}
