/*
 * Base class for the slide-in selection boards. A derived class fills selectRoot, then
 * OpenSelectBoard records the message target, resets the scroll view and tweens the board into
 * place, enabling taps once the tween ends. Closing disables taps at once, tweens the board a
 * further screen height down, then hides it and may send a named message to the stored target.
 */
using UnityEngine;

public class RoomSelectController : BaseMonoBehaviour
{
    [SerializeField]
    protected Camera selectCamera;

    [SerializeField]
    protected Transform selectAllOffset;

    [SerializeField]
    protected NGUIScrollView selectScroll;

    [SerializeField]
    protected NGUIDragScrollView boardCollider;

    [SerializeField]
    protected Transform selectRoot;

    [SerializeField]
    protected MyInputDetector btn_close;

    protected bool enableSelect;
    protected GameObject messageTarget;

    //閉じるボタンで選択ボードを閉じる
    private void Awake()
    {
        // The close button goes through the virtual CallCloseSelectBoard, so a subclass can hide
        // its extra panels and send its own close message.
        if(btn_close != null)
        {
            btn_close.EntryTapAction(
                () =>
                {
                },
                () =>
                {
                    CallCloseSelectBoard();
                });
        }
    }

    //--------------------------------------------------
    // パブリック関数
    //--------------------------------------------------
    protected void OpenSelectBoard(GameObject messageTarget)
    {
        this.messageTarget = messageTarget;

        boardCollider.scrollView = selectScroll;

        // This moves the scroll view's y position into the panel's clip offset. For example, a
        // scroll view at y -100 with clip offset (0, 0) ends at y 0 with clip offset (0, -100).
        float baseOffset = selectScroll.transform.localPosition.y;
        selectScroll.transform.localPosition = Vector3.zero;
        Vector2 newOffset = selectScroll.GetComponent<UIPanel>().clipOffset + Vector2.up * baseOffset;
        selectScroll.GetComponent<UIPanel>().clipOffset = newOffset;

        btn_close.gameObject.SetActive(true);
        selectCamera.enabled = true;
        selectScroll.gameObject.SetActive(true);

        MyTween.Add(selectAllOffset.gameObject, 0.25f, 0f, MyTween.Loop.ONCE).Move(
            Vector3.down * (280f),
            MyTween.EaseExpoOut, Space.Self).OnFinish += () =>
        {
            enableSelect = true;
        };
    }

    /**
     * 感情・吹き出しボードを閉じる
     */
    protected void CloseSelectBoard(string messageName)
    {
        enableSelect = false;
        // enableSelect goes false before the tween starts, so no tap is handled while the board is
        // closing.
        MyTween.Add(selectAllOffset.gameObject, 0.25f, 0f, MyTween.Loop.ONCE).Move(
            Vector3.down * (280f + SingletonMonoBehaviour<UIForward>.Instance.ScreenHeight),
            MyTween.EaseExpoIn, Space.Self).OnFinish += () =>
        {
            btn_close.gameObject.SetActive(false);
            selectCamera.enabled = false;
            selectScroll.gameObject.SetActive(false);
            if(!string.IsNullOrEmpty(messageName))
                messageTarget.SendMessage(messageName);
        };
    }

    //選択ボードを閉じる
    protected virtual void CallCloseSelectBoard()
    {
        CloseSelectBoard(string.Empty);
    }

    public void ForceCloseBoard()
    {
        // This runs only while the board is showing and passes null, so no message is sent.
        // Because it bypasses CallCloseSelectBoard, subclass panels are not hidden.
        if(selectScroll.gameObject.activeSelf)
            CloseSelectBoard(null);
    }
}
