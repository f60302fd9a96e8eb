/*
 * Lets the player choose between camera and album for a stored LocalUserObject: SetTargetObject
 * keeps the target, and each button passes it to cameraAction or libraryAction when that action is
 * set. Without a SetTargetObject call the actions receive null.
 */
using UnityEngine;

/// <summary>
/// カメラ・アルバム選択ダイアログ
/// </summary>
public class DialogLobbyLocalIconSelect : DialogBase
{
    [SerializeField]
    private MyInputDetector btn_selectCamera;
    [SerializeField]
    private MyInputDetector btn_selectLibrary;

    /// <summary>
    /// カメラ反応時
    /// </summary>
    public System.Action<LocalUserObject> cameraAction;

    /// <summary>
    /// アルバム反応時
    /// </summary>
    public System.Action<LocalUserObject> libraryAction;

    private LocalUserObject targetObject;

    protected override void OverStart()
    {
        btn_selectCamera.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        },
        () =>
        {
            if (cameraAction != null)
            {
                cameraAction(targetObject);
            }
        }
        );

        btn_selectLibrary.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        },
        () =>
        {
            if (libraryAction != null)
            {
                libraryAction(targetObject);
            }
        }
        );
    }

    /// <summary>
    /// The stored object is read at tap time, so calling this after OverStart still reaches both
    /// actions.
    /// </summary>
    public void SetTargetObject(LocalUserObject targetObject)
    {
        this.targetObject = targetObject;
    }
}
