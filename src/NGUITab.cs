using UnityEngine;

/// <summary>
/// A tab is a button whose selected look its screen sets with SetSelected, one tab of a row at a
/// time.
/// </summary>
public class NGUITab : NGUIButton
{
}
