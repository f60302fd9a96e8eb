/// <summary>
/// ギフトダイアログ
/// </summary>
public class DialogGift : DialogMessageBase
{
    /// <summary>
    /// SetTexts receives the gift's date, title and body text in that order.
    /// </summary>
    public void SetInfo(Gift.GiftData giftData)
    {
        SetTexts(giftData.date, giftData.title, giftData.text);
    }
}
