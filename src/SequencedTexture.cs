/*
 * Loads every texture from an asset bundle in StreamingAssets, then flips a UI texture through
 * them at a fixed interval. LoadBundle must finish before Play, and Play with no textures only
 * sets isEnd. Update picks each frame from the time elapsed since Play and sets isEnd once that
 * index runs past the array.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// バンドル内の連番テクスチャをアニメーションするクラス
/// </summary>
public class SequencedTexture : MonoBehaviour {

    [SerializeField] UITexture mainTex;

    Texture[] sequence;

    /// <summary>
    /// スプライト切り替わり時間(秒)
    /// </summary>
    [SerializeField] float spanTime;


    /// <summary>
    /// 再生開始時間
    /// </summary>
    float startTime;
    bool isStart;

    public bool isEnd { get; private set; }
    int sequenceIndex;

    /// <summary>
    /// バンドルの読み込み
    /// </summary>
    public IEnumerator LoadBundle(string filename)
    {
        string filepath = Application.streamingAssetsPath + "/" + filename;
        
        AssetBundle bundle = null;
        {
            AssetBundleCreateRequest resultAssetbundle = AssetBundle.LoadFromFileAsync(filepath);
            while (!resultAssetbundle.isDone)
            {
                yield return null;
            }
            bundle = resultAssetbundle.assetBundle;
        }

        AssetBundleRequest assets = bundle.LoadAllAssetsAsync<Texture>();
        yield return new WaitWhile(() => !assets.isDone);

        if (assets.allAssets != null)
        {
			int count = assets.allAssets.Length;
			sequence = new Texture[count];
			for(int i=0;i<count;i++){
				sequence[i] = assets.allAssets[i] as Texture;
			}
        }
        // Unloading with false frees the bundle but keeps the loaded textures, which sequence
        // still references.
        bundle.Unload(false);
    }

    string targetOs()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return "/ios/";
        else return "/android/";
    }

    void Awake()
    {
		// The texture stays hidden until Play shows it with the first frame.
		mainTex.gameObject.SetActive (false);
    }

    void Update()
    {
        if (isStart)
        {
            // The frame index comes from elapsed time rather than a counter. For example, spanTime
            // 0.1 and 0.35 seconds elapsed give index 3, and frames are skipped when updates come
            // slower than spanTime.
            int index = Mathf.FloorToInt((Time.time - startTime) / spanTime);
            if (sequence.Length > index)
            {
				mainTex.mainTexture = sequence[index];
            }
            else
            {
                // The last texture stays shown and isStart stays true, so this is set again every
                // frame until Play runs again.
                isEnd = true;
            }
        }

    }

    /// <summary>
    /// スプライトシーケンス再生
    /// </summary>
    public void Play()
    {
		if ( sequence != null && sequence.Length > 0) {
            isStart = true;
            isEnd = false;
            //ここで開始時間を更新
            startTime = Time.time;
            sequenceIndex = 0;
			mainTex.mainTexture = sequence [0];
			mainTex.gameObject.SetActive (true);
        }
        else
        {
            isEnd = true;
        }
    }
}
