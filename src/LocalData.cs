/*
 * Reads and writes whole files as byte arrays, giving null or false for an empty path, a missing
 * file or null data; Save deletes any existing file first and reports whether the file exists
 * afterward.
 */
using UnityEngine;
using System.IO;

public class LocalData
{
    public static byte[] Load(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        if (!File.Exists(path))
        {
            return null;
        }

        return File.ReadAllBytes(path);
    }

    public static bool Save(string path, byte[] data)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        if (data == null)
        {
            return false;
        }

        if (File.Exists(path))
        {
            File.Delete(path);
        }

        File.WriteAllBytes(path, data);

        return File.Exists(path);
    }
}
