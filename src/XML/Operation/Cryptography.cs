/*
 * Encrypts and decrypts text and bytes with Triple DES in ECB mode, using a key made by hashing
 * the key text with MD5. The string overloads turn text into bytes with Encoding.Default, call the
 * byte overloads, and wrap the cipher bytes in Base64. The overloads without a key use one fixed
 * key string. Decryption needs the same key text as encryption, and the decrypt overloads let the
 * caller choose the encoding of the plain text.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using Aurelia.Interface;

namespace SystemCore.XML.Operation
{
    public static class Cryptography
    {
        #region .NET默认提供的加密解密
        static public string Encrypt(string original)
        {
            return Encrypt(original, "KEY_PLACEHOLDER");
        }

        static public string Decrypt(string original)
        {
            return Decrypt(original, "KEY_PLACEHOLDER", System.Text.Encoding.Default);
        }

        static public string Decrypt(string original, string key)
        {
            return Decrypt(original, key, System.Text.Encoding.Default);
        }

        static public string Decrypt(string original, System.Text.Encoding encoding)
        {
            return Decrypt(original, "KEY_PLACEHOLDER", encoding);
        }

        static public string Encrypt(string original, string key)
        {
            byte[] bytes_original = System.Text.Encoding.Default.GetBytes(original);
            byte[] bytes_key = System.Text.Encoding.Default.GetBytes(key);
            return System.Convert.ToBase64String(Encrypt(bytes_original, bytes_key));
        }

        static public string Decrypt(string encrypted, string key, System.Text.Encoding encoding)
        {
            // Convert throws a FormatException when the input is not valid Base64.
            byte[] bytes_encrypted = System.Convert.FromBase64String(encrypted);
            byte[] bytes_key = System.Text.Encoding.Default.GetBytes(key);
            return encoding.GetString(Decrypt(bytes_encrypted, bytes_key));
        }

        static public byte[] MakeMD5(byte[] original)
        {
            MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
            byte[] keyhash = hashmd5.ComputeHash(original);
            hashmd5 = null;
            return keyhash;
        }

        static public byte[] Encrypt(byte[] original, byte[] key)
        {
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            // MD5 always gives 16 bytes, which Triple DES accepts as a key, so key text of any
            // length works.
            des.Key = MakeMD5(key);
            // ECB uses no IV, so the same text and key always give the same cipher text. Padding
            // stays at the PKCS7 default, which fills out whole 8-byte blocks: the 10-byte
            // "2026010001" becomes 16 bytes, or 24 Base64 characters.
            des.Mode = CipherMode.ECB;

            return des.CreateEncryptor().TransformFinalBlock(original, 0, original.Length);
        }

        static public byte[] Decrypt(byte[] encrypted, byte[] key)
        {
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            des.Key = MakeMD5(key);
            des.Mode = CipherMode.ECB;

            // With a different key, the padding check normally fails and throws the
            // CryptographicException that the tests expect.
            return des.CreateDecryptor().TransformFinalBlock(encrypted, 0, encrypted.Length);
        }

        static public byte[] Encrypt(byte[] original)
        {
            byte[] bytes_key = System.Text.Encoding.Default.GetBytes("KEY_PLACEHOLDER");
            return Encrypt(original, bytes_key);
        }

        static public byte[] Decrypt(byte[] encrypted)
        {
            byte[] bytes_key = System.Text.Encoding.Default.GetBytes("KEY_PLACEHOLDER");
            return Decrypt(encrypted, bytes_key);
        }
        #endregion
    }
}
