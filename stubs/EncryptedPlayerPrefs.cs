// Stand-in for EncryptedPlayerPrefs: values kept in UnityEngine.PlayerPrefs, AES-encrypted with this stand-in's own key.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Set stores Base64 of a fresh random IV followed by the AES-CBC ciphertext. Get splits the first
/// 16 bytes back off as the IV. Ints go through the same strings as invariant-culture text.
/// </summary>
public static class EncryptedPlayerPrefs
{
    static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("stand-in prefs key"));

    public static void SetString(string key, string value)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = Key;
            byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(value ?? ""), aes.IV);
            byte[] all = new byte[aes.IV.Length + data.Length];
            aes.IV.CopyTo(all, 0);
            data.CopyTo(all, aes.IV.Length);
            PlayerPrefs.SetString(key, Convert.ToBase64String(all));
        }
    }

    // Absent keys, and values this class did not write, read as the default.
    public static string GetString(string key, string defaultValue = "")
    {
        string stored = PlayerPrefs.GetString(key, "");
        if (stored == "") return defaultValue;
        try
        {
            byte[] all = Convert.FromBase64String(stored);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(all.AsSpan(16), all.AsSpan(0, 16)));
            }
        }
        catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentException) { return defaultValue; }
    }

    public static void SetInt(string key, int value) { SetString(key, value.ToString(CultureInfo.InvariantCulture)); }

    public static int GetInt(string key, int defaultValue = 0)
    {
        int v;
        return int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
    }
}
