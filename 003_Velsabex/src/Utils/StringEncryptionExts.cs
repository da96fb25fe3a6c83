/*
 * Encrypts and decrypts strings with Windows DPAPI under the current user's scope. The UTF-16
 * bytes of the text are protected, and the ciphertext is carried as Base64. Blank input and failed
 * decryption both give null.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Velsabex.Utils;

public class StringEncryptionExts
{
    /// <summary>
    /// Extra entropy is passed to both Protect and Unprotect. The bytes must be identical on both
    /// sides, or values stored earlier no longer decrypt.
    /// </summary>
    private static readonly byte[] Entropy =
        Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

    /// <summary>
    /// Encrypt plain text
    /// </summary>
    /// <returns>encrypted data string base 64</returns>
    public static string Encrypt(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return null;
        }

        var encrypted = ProtectedData.Protect(Encoding.Unicode.GetBytes(input), Entropy, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(encrypted);
    }

    /// <summary>
    /// Decrypt encrypted data string base 64
    /// </summary>
    /// <returns>plain text</returns>
    public static string Decrypt(string encryptedDataBase64)
    {
        if (string.IsNullOrWhiteSpace(encryptedDataBase64))
        {
            return null;
        }

        // Bad Base64, data protected for another user, or altered data all throw here. The error
        // is logged and null is returned, the same result as for blank input.
        try
        {
            var decrypted =
                ProtectedData.Unprotect(Convert.FromBase64String(encryptedDataBase64), Entropy, DataProtectionScope.CurrentUser);
            return Encoding.Unicode.GetString(decrypted);
        }
        catch (Exception exception)
        {
            Program.Log.Error(exception);
            return null;
        }
    }
}
