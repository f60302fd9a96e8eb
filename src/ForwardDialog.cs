/*
 * Shows a singleton modal message box with one confirm button, a confirm/cancel pair, or no
 * buttons. Awake hides the board and its collider, then wires each button to play the decision
 * sound and call OnButtonOk or OnButtonCancel. Every ShowDialog overload funnels into the
 * six-argument one. That method sets the message, sizes the frame from the printed text height,
 * places the text and buttons, labels them through ButtonTextId, stores the callbacks and shows
 * the dialog. A tap hides the dialog first and then runs the stored callback.
 */
using System;
using UnityEngine;

public class ForwardDialog : SingletonMonoBehaviour<ForwardDialog>
{
    [SerializeField]
    Collider2D boardCollider;

    [SerializeField] 
    UIWidget board;

    [SerializeField] 
    Transform btn_One;

    [SerializeField] 
    MyInputDetector btn_One_Positive;

    [SerializeField] 
    Transform btn_Two;

    [SerializeField] 
    MyInputDetector btn_Two_Positive;

    [SerializeField] 
    MyInputDetector btn_Two_Negative;

    [SerializeField] 
    Transform dialog;

    [SerializeField] 
    UIWidget dialog_frame;

    [SerializeField] 
    UILabel dialog_text;

    /// <summary>
    /// Values are used as indexes into ButtonTextId, so NULL must stay 0 and any new value needs an
    /// entry at the same position in that array.
    /// </summary>
    public enum ButtonText
    {
        NULL = 0,
        YES = 1,
        NO,
        CLOSE,
        BACK,
        TITLE,
        OK,
        QUIT,
        TOIAWASE,
        COPY,
        INITDATA,
        HEAL,
        STORE,
        HELP,
        OFFLINE,
    };

    /// <summary>
    /// Label ids are listed in ButtonText order, 15 entries for the 15 enum values; for example
    /// ButtonText.OK (6) selects BUTTON_OK and NULL (0) selects NONE.
    /// </summary>
    private static GraphicTextMap.ID[] ButtonTextId = new GraphicTextMap.ID[] {
        GraphicTextMap.ID.NONE,
        GraphicTextMap.ID.BUTTON_YES,
        GraphicTextMap.ID.BUTTON_NO,
        GraphicTextMap.ID.BUTTON_CLOSE,
        GraphicTextMap.ID.BUTTON_BACK,
        GraphicTextMap.ID.BUTTON_TITLE,
        GraphicTextMap.ID.BUTTON_OK,
        GraphicTextMap.ID.BUTTON_QUIT,
        GraphicTextMap.ID.BUTTON_TOIAWASE,
        GraphicTextMap.ID.DEV_BUTTON_COPY,
        GraphicTextMap.ID.BUTTON_INIT,
        GraphicTextMap.ID.DEV_BUTTON_HEAL,
        GraphicTextMap.ID.BUTTON_STORE,
        GraphicTextMap.ID.BUTTON_HELP,
        GraphicTextMap.ID.BUTTON_START,
    };

    private Vector3 orgPosition;

    /// <summary>
    /// OK shows the one-button group and OK_CANCEL the two-button group; NONE shows neither, so
    /// only an outside SetActive(false) closes that dialog.
    /// </summary>
    public enum TYPE
    {
        NONE,
        OK,
        OK_CANCEL,
    };

    private Action okAction;
    private Action cancelAction;

    public override void Awake()
    {
        base.Awake();

        // Without the board pieces the whole object is switched off and the buttons are never
        // wired.
        if(boardCollider == null || board == null)
        {
            gameObject.SetActive(false);
            return;
        }
        boardCollider.enabled = false;
        board.enabled = false;

        // The first callback plays the decision sound and the second routes to the shared handler;
        // the single button and the pair's positive button both end in OnButtonOk.
        btn_One_Positive.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
        }, () =>
        {
            OnButtonOk();
        });

        btn_Two_Positive.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
        }, () =>
        {
            OnButtonOk();
        });

        btn_Two_Negative.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
        }, () =>
        {
            OnButtonCancel();
        });
    }

    public void ShowDialog(string message)
    {
        ShowDialog(TYPE.OK, message, ButtonText.OK, ButtonText.NULL, null, null);
    }

    public void ShowDialog(string message, Action okAction)
    {
        ShowDialog(TYPE.OK, message, ButtonText.OK, ButtonText.NULL, okAction, null);
    }

    public void ShowDialog(string message, ButtonText okLabel, Action okAction)
    {
        ShowDialog(TYPE.OK, message, okLabel, ButtonText.NULL, okAction, null);
    }


    public void ShowDialog(string message, Action okAction, Action cancelAction)
    {
        ShowDialog(TYPE.OK_CANCEL, message, ButtonText.YES, ButtonText.NO, okAction, cancelAction);
    }

    public void ShowDialog(string message, ButtonText okLabel, ButtonText cancelLabel, Action okAction, Action cancelAction)
    {
        ShowDialog(TYPE.OK_CANCEL, message, okLabel, cancelLabel, okAction, cancelAction);
    }

    /// <summary>
    /// ダイアログ設定
    /// </summary>
    /// <param name="message"></param>
    public void ShowDialog(TYPE dialogType, string message, ButtonText okLabel, ButtonText cancelLabel, Action okAction = null, Action cancelAction = null)
    {
        // The text is assigned first so that printedSize below measures this message.
        dialog_text.text = message;

        // Example: a printed height of 60 gives bgheight 204 and text y 67, and the buttons sit at
        // y -47; with TYPE.NONE the height becomes 148 and the text y 29.
        int bgheight = 144 + (int)dialog_text.printedSize.y;
        float ty = bgheight / 2f - 35f;

        if (dialogType == TYPE.NONE)
        {
            bgheight -= 56;
            ty = bgheight / 2f - 45f;
        }

        dialog_frame.height = bgheight;
        dialog_text.transform.localPosition = Vector3.up * ty;

        btn_One.localPosition = (Vector3.down * (bgheight / 2f - 55)) + Vector3.back * 1;
        btn_Two.localPosition = (Vector3.down * (bgheight / 2f - 55)) + Vector3.back * 1;

        // Both groups get labels whatever the type; OK-only calls pass NULL for the cancel label,
        // which maps to NONE.
        btn_One_Positive.GetComponent<NGUIButton>().SetText(ButtonTextId[(int)okLabel]);
        btn_Two_Positive.GetComponent<NGUIButton>().SetText(ButtonTextId[(int)okLabel]);
        btn_Two_Negative.GetComponent<NGUIButton>().SetText(ButtonTextId[(int)cancelLabel]);

        // Clearing before adding means a null argument leaves no callback, so callbacks from an
        // earlier dialog never run for this one.
        this.okAction = null;
        this.cancelAction = null;

        this.okAction += okAction;
        this.cancelAction += cancelAction;

        btn_One.gameObject.SetActive( dialogType == TYPE.OK );
        btn_Two.gameObject.SetActive( dialogType == TYPE.OK_CANCEL);

        SetActive(true);
    }

    /// <summary>
    /// The dialog is hidden before the callback runs, so a callback that calls ShowDialog opens the
    /// next dialog and this handler does not close it again.
    /// </summary>
    private void OnButtonOk()
    {
        SetActive(false);

        if (okAction != null)
        {
            okAction();
        }
    }

    private void OnButtonCancel()
    {
        SetActive(false);

        if (cancelAction != null)
        {
            cancelAction();
        }
    }

    /// <summary>
    /// The board, its collider and the dialog root are toggled together; Awake's start state
    /// matches SetActive(false).
    /// </summary>
    public void SetActive(bool isActive)
    {
        boardCollider.enabled = isActive;
        board.enabled = isActive;
        dialog.gameObject.SetActive(isActive);
    }
}
