using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Text encodings used by the app: base64 of UTF-8 text or bytes, MD5 hex digests of ids, and
/// Rijndael (AES) encryption of saved text with a password.
/// </summary>
public class Cipher
{
	public static string encode_base64(string text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	public static string encode_base64(byte[] bytes)
	{
		return Convert.ToBase64String(bytes);
	}

	public static string decode_base64(string text)
	{
		return Encoding.UTF8.GetString(Convert.FromBase64String(text));
	}

	public static byte[] decode_base64_tobyte(string text)
	{
		return Convert.FromBase64String(text);
	}

	/// <summary>
	/// Lower-case hex of the MD5 of the UTF-8 text (32 characters).
	/// </summary>
	public static string hash_md5(string text)
	{
		byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
		return Convert.ToHexString(hash).ToLowerInvariant();
	}

	/// <summary>
	/// The key is the SHA-256 of the password. The result is base64 of a random IV followed by the
	/// CBC cipher text of the UTF-8 text.
	/// </summary>
	public static string encrypt_rijndael(string text, string password)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
			aes.GenerateIV();
			byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV, PaddingMode.PKCS7);
			byte[] result = new byte[aes.IV.Length + data.Length];
			Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
			Buffer.BlockCopy(data, 0, result, aes.IV.Length, data.Length);
			return Convert.ToBase64String(result);
		}
	}

	public static string decrypt_rijndael(string text, string password)
	{
		byte[] all = Convert.FromBase64String(text);
		using (Aes aes = Aes.Create())
		{
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
			int ivLength = aes.BlockSize / 8;
			byte[] iv = new byte[ivLength];
			Buffer.BlockCopy(all, 0, iv, 0, ivLength);
			byte[] data = aes.DecryptCbc(new ReadOnlySpan<byte>(all, ivLength, all.Length - ivLength), iv, PaddingMode.PKCS7);
			return Encoding.UTF8.GetString(data);
		}
	}
}
