/*
 * Shows the text passed to SetInfo on its single label.
 */
using UnityEngine;

public class DialogDevLobbyInfo : DialogBase
{
    [SerializeField] private UILabel label;
    // ==================================================================.
    public void SetInfo(string text)
    {
        label.text = text;
    }
}
