/*
 * Gives each subclass type one shared instance, found in the scene on first access or registered
 * in Awake, and keeps it across scene loads.
 */
using UnityEngine;

/// <summary>
/// [継承後]
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour
	where T : MonoBehaviour
{
	protected static T instance = null;
	
	public static T Instance {
		get {
			if ( instance != null ) return instance;
			
			T tmpInstance = FindObjectOfType( typeof ( T ) ) as T;
			if ( tmpInstance != null ) {
				Initialize( tmpInstance );
			}

			// This can still be null when no object of type T exists in the scene.
			return instance;
		}
	}
	
	static void Initialize( T tmpInstance ) {
		if ( instance == null ) {
			instance = tmpInstance;
		}
		else if ( instance != tmpInstance ) {
			// A different, newer instance replaces the stored one, and the older object's whole
			// GameObject is destroyed.
			DestroyImmediate( instance.gameObject );
			instance = tmpInstance;
		}

		DontDestroyOnLoad( instance.gameObject );
	}
	
	/// <summary>
	/// オーバーライド時は基底クラスのAwakeを呼び出してください
	/// </summary>
	public virtual void Awake() {
		Initialize( this as T );
	}
	
	/// <summary>
	/// GameObject生成
	/// </summary>
	public void CreateInstance() {
		GameObject go = new GameObject( typeof ( T ).ToString() );
		Initialize( go.AddComponent<T> () );
	}
}
