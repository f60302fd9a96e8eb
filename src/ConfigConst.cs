/// <summary>
/// Mutable static limits for sound, vibration default, and name and keyword lengths.
/// </summary>
public class ConfigConst
{
    public static byte SOUND_MAX = 5;
    public static byte VIB_DEFAULT = 1;

    public static int USERNAME_LENGTH = 6;
    public static int ROOMKEYWORD_LENGTH = 8;
}
