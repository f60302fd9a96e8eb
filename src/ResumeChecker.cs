/*
 * Reacts to the app moving to and from the background. On pause it saves the screen sleep timeout
 * and switches to the system setting; on resume it restores the saved value and starts a
 * coroutine. For a logged-in user, that coroutine can wait for any HTTP call to finish, send a
 * resume request and wait for its reply. It then runs a one-shot callback.
 */
using UnityEngine;
using System;
using System.Collections;

public class ResumeChecker : SingletonMonoBehaviour<ResumeChecker>
{
	//再開時に行いたい処理
	public Action resumeAction;
	//再開時にconnectするかどうか
	public bool resumeConnect = false;

	/// <summary>
	/// The value -3 marks that no pause has happened yet, so a resume before any pause leaves the
	/// sleep timeout unchanged.
	/// </summary>
	int prevPauseType = -3;
	void OnApplicationPause( bool isPause )
	{
		//裏に行く時にスリープ設定を保存して、システム設定に戻す
		if (isPause) {
			prevPauseType = Screen.sleepTimeout;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		} else {
			//復帰時は保存しておいたスリープ設定を戻す
			if (prevPauseType != -3)
			Screen.sleepTimeout = prevPauseType;
		}
		//復帰時の処理を開始
		if( !isPause )
			StartCoroutine( "OnResume" );
	}

	IEnumerator OnResume()
	{
		//まだログインできてなくても何もしない
		if (UserStatus.Instance.id_user <= 0)
			yield break;

		//----------コネクトするなら----------------
		if( resumeConnect )
		{
			//-----------HTTPコネク中は待機-------------
			while ( SingletonMonoBehaviour<HttpConnecter>.instance.connecting )
				yield return null;

			//-----------1フレーム待機-------------
			yield return null;

			// Either callback clears this flag, so the wait below ends whether the request
			// succeeds or fails.
			bool wait = true;
			//----------コネクト呼ぶ----------------
			HttpConnecter.ConnectResume(
				//----------成功時----------------
				r=>{ wait = false; },
				//----------失敗時----------------
				(r,c)=>{ wait = false; }
			);

			//----------終わるまで待機----------------
			while ( wait )
				yield return null;
		}

		//復帰時に行いたい処理がある？
		if( resumeAction != null )
		{
			//復帰時に行いたい処理を実行
			resumeAction();

			//他の処理で複数回実行されないように、このタイミングで削除しとく
			resumeAction = null;
		}
	}
}
