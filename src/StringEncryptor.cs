/*
 * Encrypts and decrypts strings with a password: the text is UTF-16 encoded, then
 * Rijndael-encrypted with a key and IV derived from the password and a fixed salt, and the result
 * is Base64 text. Both directions must use the same password, salt and derivation order.
 */
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Text;
using System.IO;
using System;
using System.Windows.Forms;
using PCSWMM.Print;
using PCSWMM.Enums;

public class StringEncryptor
{
    private static byte[] EncryptBytes(byte[] data, byte[] key, byte[] iv)
    {
        MemoryStream stream = new MemoryStream();
        Rijndael rijndael = Rijndael.Create();
        rijndael.Key = key;
        rijndael.IV = iv;
        // Closing the CryptoStream writes the final padded block; reading the MemoryStream before
        // that would miss it.
        CryptoStream stream2 = new CryptoStream(stream, rijndael.CreateEncryptor(), CryptoStreamMode.Write);
        stream2.Write(data, 0, data.Length);
        stream2.Close();
        return stream.ToArray();
    }
    public static string EncryptString(string plainText, string password)
    {
        byte[] bytes = Encoding.Unicode.GetBytes(plainText);
        PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
        // Successive GetBytes calls continue one derived stream, so the first 32 bytes are the key
        // and the next 16 the IV; swapping the calls would give different values.
        return Convert.ToBase64String(EncryptBytes(bytes, passwordDeriveBytes.GetBytes(0x20), passwordDeriveBytes.GetBytes(0x10)));
    }

    private static byte[] DecryptBytes(byte[] data, byte[] key, byte[] iv)
    {
        MemoryStream stream = new MemoryStream();
        Rijndael rijndael = Rijndael.Create();
        rijndael.Key = key;
        rijndael.IV = iv;
        CryptoStream stream2 = new CryptoStream(stream, rijndael.CreateDecryptor(), CryptoStreamMode.Write);
        stream2.Write(data, 0, data.Length);
        stream2.Close();
        return stream.ToArray();
    }
    /// <summary>
    /// Any failure, such as bad Base64 or a wrong password that breaks the padding, returns null
    /// instead of throwing.
    /// </summary>
    public static string DecryptString(string cipherText, string password)
    {
        try
        {
            byte[] buffer = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            byte[] src = DecryptBytes(buffer, passwordDeriveBytes.GetBytes(0x20), passwordDeriveBytes.GetBytes(0x10));
            // Decodes as UTF-16 to match the encoding used in EncryptString.
            return Encoding.Unicode.GetString(src);
        }
        catch
        {
            return null;
        }
    }

}
