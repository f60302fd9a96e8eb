/*
 * Sends HTTP requests with UnityWebRequest coroutines on a singleton that survives scene loads,
 * keeping one reusable request object per URL in requestList. Connect registers an object for a
 * new URL, or makes a fresh one of the same type when the stored one is still sending. It then
 * loads the object with the query and callbacks and starts its connect coroutine on the singleton.
 * connect posts the query as a form or sends a POST with no body, waits for the reply, then calls
 * the error callback with the response code or the success callback with the body text. ReConnect
 * reruns the stored object, Progress reads its download progress, and Clear and ClearAll dispose
 * stored objects and may drop them from the map.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class HTTPManager : MonoBehaviour
{
    /// <summary>
    /// 実行タイプ
    /// </summary>
    public enum RequestType : int
    {
        Normal = 0,
        AssetBundle = 1,
        Texture = 2,
        Audio = 3
    };

    /// <summary>
    /// Success receives the finished request and its body text; error receives only the HTTP
    /// response code.
    /// </summary>
    public delegate void RequestSuccess(UnityWebRequest request, string donwloadHandlerText);
    public delegate void RequestError(long responseCode);

    /// <summary>
    /// Set by the first Awake; every static method except ClearAll dereferences it without a check,
    /// so calls made before that Awake throw.
    /// </summary>
    private static HTTPManager instance = null;
    private Dictionary<string, HttpRequest> requestList;
    public static float wait = 0;

    public static HTTPManager Instance
    {
        get
        {
            return instance;
        }
    }

    private void Awake()
    {
        // The first instance persists across scene loads; any later copy destroys its own
        // GameObject, so one map serves the whole app.
        if (instance == null)
        {
            instance = this;
            instance.requestList = new Dictionary<string, HttpRequest>();
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// 接続開始
    /// </summary>
    /// <param name="_url"></param>
    /// <param name="_query"></param>
    public static bool Connect(string _url, Dictionary<string, string> _query, RequestSuccess _suuccessAction = null, RequestError _errorAction = null, RequestType requestType = RequestType.Normal)
    {
        HttpRequest request = null;

        // URLが登録されてないなら新規作成
        if (!instance.requestList.ContainsKey(_url))
        {
            switch (requestType)
            {
                // A NormalHttpRequest buffers the whole response body in memory.
                case RequestType.Normal:
                    instance.requestList.Add(_url, new NormalHttpRequest());
                    break;
                case RequestType.AssetBundle:
                    break;
                case RequestType.Texture:
                    break;
                case RequestType.Audio:
                    break;
                default:
                    instance.requestList.Add(_url, new HttpRequest());
                    break;
            }
        }

        // request取り出し
        request = instance.requestList[_url];
        // A send still running on this object keeps it; this call runs on an object of its own.
        if (request.isConnect)
        {
            // The extra object is not stored in requestList, so Progress, ReConnect and Clear for
            // this URL still act on the busy stored one.
            request = (HttpRequest)System.Activator.CreateInstance(request.GetType());
        }
        // create resets isConnect and replaces the URL, query and callbacks, so a reused stored
        // object drops the callbacks of its previous call.
        request.create(_url, _query, _suuccessAction, _errorAction);
        instance._Connect(request);

        return true;
    }

    /// <summary>
    /// Each subclass only chooses the DownloadHandler that connect installs; url is already set by
    /// create when createHandler runs.
    /// </summary>
    protected class NormalHttpRequest : HttpRequest
    {
        protected override void createHandler()
        {
            downloadHandler = new DownloadHandlerBuffer();
        }
    }
    protected class AssetBundleHttpRequest : HttpRequest
    {
        protected override void createHandler()
        {
            downloadHandler = new DownloadHandlerAssetBundle(url, 0);
        }
    }
    protected class TextrueHttpRequest : HttpRequest
    {
        protected override void createHandler()
        {
            downloadHandler = new DownloadHandlerTexture();
        }
    }
    protected class AudioClipHttpRequest : HttpRequest
    {
        protected override void createHandler()
        {
            downloadHandler = new DownloadHandlerAudioClip(url, AudioType.WAV);
        }
    }

    /// <summary>
    /// 接続再開
    /// </summary>
    /// <param name="_url"></param>
    /// <returns></returns>
    public static bool ReConnect(string _url)
    {
        // URLが登録されてないならfasle
        if (!instance.requestList.ContainsKey(_url))
        {
            return false;
        }

        // requestアクセス中なら何もせず中断
        HttpRequest request = instance.requestList[_url];
        if (request.isConnect)
        {
            // True here means the send already in flight was left alone, not that a new one
            // started.
            return true;
        }

        // The rerun reuses the URL, query and callbacks from the last create; connect builds a new
        // UnityWebRequest and handler for it.
        instance._Connect(request);

        return true;
    }

    /// <summary>
    /// 進捗状況
    /// </summary>
    /// <param name="_url"></param>
    /// <returns></returns>
    public static float Progress(string _url)
    {
        float progress = 1f; // 進んで無くても0じゃなくて1を渡す

        if (instance.requestList.ContainsKey(_url))
        {
            // Reads downloadProgress of the stored object, which also reports 1 when that object
            // holds no UnityWebRequest, for example before its first send or after destroy.
            progress = instance.requestList[_url].progress();
        }

        return progress;
    }

    /// <summary>
    /// リクエストキャンセル
    /// </summary>
    /// <param name="_url"></param>
    public static void Clear(string _url, bool remove)
    {
        instance._Clear(_url, remove);
    }

    /// <summary>
    /// リクエストキャンセル
    /// </summary>
    public static void ClearAll()
    {
        if (instance != null && instance.requestList != null)
        {
            // Entries are destroyed without removal while the keys are enumerated, because
            // removing during enumeration would break the loop; the map is emptied afterwards in
            // one step.
            var keys = instance.requestList.Keys;
            foreach (var key in keys)
            {
                Clear(key, false);
            }

            instance.requestList.Clear();
        }
    }

    private void _Connect(HttpRequest request)
    {
        if (request == null)
        {
            return;
        }
        // The coroutine runs on this persistent object, so a scene change does not stop it.
        StartCoroutine(request.connect());
    }

    private void _Clear(string url, bool remove)
    {
        if (instance.requestList.ContainsKey(url))
        {
            // destroy disposes the request and handler and drops the callbacks; with remove false
            // the entry stays so that ReConnect can send it again.
            instance.requestList[url].destroy();

            if (remove)
            {
                instance.requestList.Remove(url);
            }
        }
    }

    /// <summary>
    /// HttpRequest
    /// </summary>
    protected class HttpRequest
    {
        protected UnityWebRequest request;
        protected string url;
        protected Dictionary<string, string> query;
        protected RequestSuccess suuccessAction;
        protected RequestError errorAction;

        protected DownloadHandler downloadHandler = null;

        /// <summary>
        /// True from just before Send until the reply is handled; create and destroy reset it to
        /// false.
        /// </summary>
        public bool isConnect { get; private set; }

        public HttpRequest() { }

        public void create(string _url, Dictionary<string, string> _query, RequestSuccess _suuccessAction = null, RequestError _errorAction = null)
        {
            isConnect = false;
            url = _url;
            query = _query;
            suuccessAction = _suuccessAction;
            errorAction = _errorAction;
        }

        protected virtual void createHandler() { }

        /// <summary>
        /// Setting request to null lets a running connect coroutine see, after its yield, that it
        /// was released, so it stops without calling back.
        /// </summary>
        public void destroy()
        {
            isConnect = false;
            suuccessAction = null;
            errorAction = null;

            if (request != null)
            {
                request.Dispose();
            }
            request = null;

            if (downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
            downloadHandler = null;
        }

        public float progress()
        {
            float p = 1f;
            if (request != null)
            {
                p = request.downloadProgress;
            }
            return p;
        }

        public IEnumerator connect()
        {
            // The handler is built for each send because connect disposes it at the end.
            createHandler();

            // POSTパラメータあるなら
            if (query != null && query.Count > 0)
            {
                StringBuilder str = new StringBuilder();
                WWWForm form = new WWWForm();

                foreach (var key in query.Keys)
                {
                    // Example: key "photo_binary" is sent as binary field "photo" holding the
                    // bytes from Cipher.decode_base64_tobyte; every other key becomes a text
                    // field.
                    if (key.Contains("_binary"))
                    {
                        form.AddBinaryData(key.Replace("_binary", string.Empty), Cipher.decode_base64_tobyte(query[key]));
                    }
                    else
                    {
                        form.AddField(key, query[key]);

                        // ログ用にURL生成
                        if (MyDebug.DEVOUT)
                        {
                            if (str.Length > 0)
                            {
                                str.Append("&");
                            }
                            str.Append(key);
                            str.Append("=");
                            str.Append(query[key]);
                        }
                    }
                }

                request = UnityWebRequest.Post(url, form);

                
                MyDebug.Log("WWW ACCESS =>" + request.url + "?" + str.ToString());
            }
            // 通常
            else
            {
                request = UnityWebRequest.Get(url);
                request.method = "POST"; // わざと付けないとURLの"?"の後ろの引数が取得できない

                MyDebug.Log("WWW ACCESS =>" + request.url);
            }

            // The handler belongs to this object, so the request must not dispose it; connect and
            // destroy dispose it themselves.
            request.disposeDownloadHandlerOnDispose = false;
            request.downloadHandler = downloadHandler;

            // アクセス開始
            isConnect = true;

            UnityWebRequest sent = request;
            yield return request.Send();

            // destroy may have released this request while waiting
            if (request != sent)
            {
                yield break;
            }

            isConnect = false;

            // エラー記録
            if (request.responseCode != 200 || request.error != null)
            {
                MyDebug.Log("WWW ERROR =>" + request.url + " " + request.responseCode + " " + request.error);

                if (errorAction != null)
                {
                    errorAction(request.responseCode);
                }
            }
            // 問題なければ
            else
            {
                if (suuccessAction != null)
                {
                    // The body text is read here before the handler is disposed below, so
                    // callbacks must take what they need from request.downloadHandler during the
                    // call.
                    suuccessAction(request, downloadHandler.text);
                }
            }

            downloadHandler.Dispose();
            downloadHandler = null;
        }
    }
}
