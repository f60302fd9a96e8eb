/*
 * Opens the platform touch-screen keyboard and mirrors its text into an optional label, reporting
 * the outcome through endAction as a confirmed flag plus the final text. Every OpenKeyboard
 * overload starts CheckKeyboardMobile, which polls the keyboard once per frame and cuts the text
 * to limitLength when that is positive. After the keyboard closes, it restores the label on cancel
 * and calls endAction. ResumeChecker.Instance.resumeConnect is off for the whole session and its
 * saved value is restored at the end; StopAllCoroutine ends a session early and sets it to true.
 * CheckKeyboardEditor does the same job by reading keys from Input each frame.
 */
using System;
using UnityEngine;
using System.Collections;

public class KeyboardManager : SingletonMonoBehaviour<KeyboardManager>
{
    private TouchScreenKeyboard keyboard;

    public void OpenKeyboard(string initialText, int limitLength, Action<bool, string> endAction, TouchScreenKeyboardType keyboardtype = TouchScreenKeyboardType.Default)
    {
        OpenKeyboard(initialText, null, limitLength, endAction, TouchScreenKeyboardType.Default);
    }

    /// <summary>
    /// The label supplies the initial text and is updated live while the keyboard is open.
    /// </summary>
    public void OpenKeyboard(UILabel targetLabel, int limitLength, Action<bool, string> endAction, TouchScreenKeyboardType keyboardtype = TouchScreenKeyboardType.Default)
    {
        OpenKeyboard(targetLabel.text, targetLabel, limitLength, endAction, TouchScreenKeyboardType.Default);
    }

    public void OpenKeyboard(string initialiText, UILabel targetLabel, int limitLength, Action<bool, string> endAction, TouchScreenKeyboardType keyboardtype = TouchScreenKeyboardType.Default)
    {
        StartCoroutine(CheckKeyboardMobile(initialiText, targetLabel, limitLength, endAction, keyboardtype));
    }

    //Unity上のキーボード処理
    /*
     Unity上のキーボードは、コントロールキー、かな表示時には、入力に対応していない
     入力検知がキーアップなので、日本語入力時はenterキーの後ろに｜がついた形になる
     */
    private IEnumerator CheckKeyboardEditor(string initialiText, UILabel targetLabel, int limitLength, Action<bool, string> endAction)
    {
        string currentText = initialiText;

        // Each frame, Return ends input, a Backspace key-up drops the last character, and any
        // other typed characters are appended while Backspace is not held.
        while (true)
        {
            string input = string.Empty;

            // Enterキーで終了
            if (Input.GetKeyUp(KeyCode.Return))
            {
                break;
            }

            // 1文字削除
            if (Input.GetKeyUp(KeyCode.Backspace))
            {
                if (!string.IsNullOrEmpty(currentText))
                {
                    int length = currentText.Length;
                    currentText = currentText.Substring(0, length - 1);
                }
            }
            // 追加
            else
            {
                input = Input.inputString;
                if (!string.IsNullOrEmpty(input)
                    && !Input.GetKey(KeyCode.Backspace)
                    && !Input.GetKeyDown(KeyCode.Backspace)
                    )
                {
                    currentText += input;

                    //リミットチェック
                    if (limitLength > 0 && currentText.Length > limitLength)
                    {
                        // Example: with a limit of 5, text "abcd" plus typed "ef" becomes "abcde".
                        currentText = currentText.Substring(0, limitLength);
                    }
                }
            }

            if (targetLabel != null)
            {
                targetLabel.color = Color.white;
                // While editing, labels that support encoding show the text after a tag prefix;
                // the assignment after the loop shows it without the prefix.
                if (targetLabel.supportEncoding)
                {
                    targetLabel.text = "[FF0000]" + currentText;
                }
                else
                {
                    targetLabel.text = currentText;
                }
            }

            yield return null;
        }

        //改行は削除する
        if (currentText.Contains("\n"))
        {
            // Return pressed in the frames before its key-up can add \n or \r through inputString,
            // so both are stripped.
            currentText = currentText.Replace("\n", string.Empty);
        }
        if (currentText.Contains("\r"))
        {
            currentText = currentText.Replace("\r", string.Empty);
        }
        if (!string.IsNullOrEmpty(currentText))
        {
            currentText = currentText.Substring(0, currentText.Length);
        }

        if (targetLabel != null)
        {
            targetLabel.text = currentText;
        }

        if (endAction != null)
        {
            // The editor path always reports success, since it only ends on Return.
            endAction(true, currentText);
        }
    }

    private IEnumerator CheckKeyboardMobile(string initialiText, UILabel targetLabel, int limitLength, Action<bool, string> endAction, TouchScreenKeyboardType keyboardtype)
    {
        // iOSでキーボードを開くとネットにつながらなくなるので、その対応
        bool currentResumeConnect = ResumeChecker.Instance.resumeConnect;
        // The previous value is saved and restored only after endAction returns.
        ResumeChecker.Instance.resumeConnect = false;

        keyboard = TouchScreenKeyboard.Open(initialiText, keyboardtype, true, false, false, false, string.Empty);

        string currentText = initialiText;

        while (!keyboard.done)
        {
            string keyboardText = keyboard.text;
            // When the text is over the limit, currentText stays truncated and keeps differing
            // from keyboard.text, so it is cut again every frame; for example, with a limit of 5,
            // "abcdefg" keeps "abcde".
            if (currentText.CompareTo(keyboardText) != 0)
            {
                currentText = keyboardText;

                //リミットチェック
                if (limitLength > 0 && currentText.Length > limitLength)
                {
                    currentText = currentText.Substring(0, limitLength);
                }

                //表示
                if (targetLabel != null)
                {
                    targetLabel.text = currentText;
                }
            }

            yield return null;
        }

        // キャンセルされたら元に戻す
        if (keyboard.wasCanceled && targetLabel != null)
        {
            // On cancel the label returns to the initial text, while endAction still receives
            // false with the last truncated text.
            targetLabel.text = initialiText;
        }

        if (endAction != null)
        {
            endAction(!keyboard.wasCanceled, currentText);
        }

        ResumeChecker.Instance.resumeConnect = currentResumeConnect;
    }

    /// <summary>
    /// Stopping here skips endAction and the saved-value restore, so resumeConnect is set to true
    /// instead.
    /// </summary>
    public void StopAllCoroutine()
    {
        base.StopAllCoroutines();
        ResumeChecker.Instance.resumeConnect = true;
    }
}
