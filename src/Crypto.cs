using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES (CBC) for the achievements file. The key string is hashed to a 256-bit key, and a fresh IV
/// is written in front of the encrypted text.
/// </summary>
public static class Crypto
{
	public static byte[] Encrypt(string text, string key)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
			byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
			byte[] data = new byte[aes.IV.Length + cipher.Length];
			aes.IV.CopyTo(data, 0);
			cipher.CopyTo(data, aes.IV.Length);
			return data;
		}
	}

	public static string DecryptFile(string path, string key)
	{
		byte[] data = File.ReadAllBytes(path);
		using (Aes aes = Aes.Create())
		{
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
			int ivLength = aes.BlockSize / 8;
			byte[] text = aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, data.Length - ivLength), new ReadOnlySpan<byte>(data, 0, ivLength));
			return Encoding.UTF8.GetString(text);
		}
	}
}
