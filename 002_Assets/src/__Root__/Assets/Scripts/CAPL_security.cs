/*
 * Stores strings in PlayerPrefs in encrypted form under a hashed entry name. SaveStringEnc and
 * LoadStringEnc derive the entry name the same way: they MD5-hash the key and read the hash bytes
 * as UTF-8 text, so one key always maps to one entry. Values pass through AES_encrypt and
 * AES_decrypt, which share the same fixed key and IV and produce or accept Base64 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace CA.common.security
{
    /// <summary>
    /// Summary description for CAEnc.
    /// </summary>
    public static class CAEnc
    {
        public static void SaveStringEnc(string _key, string _value)
        {
            // An empty key writes nothing, and LoadStringEnc returns empty text for it, so the two
            // methods stay symmetric.
            if (string.IsNullOrEmpty(_key))
            {
                return;
            }

            MD5 md5 = MD5.Create();
            var hashKey = md5.ComputeHash(Encoding.UTF8.GetBytes(_key));
            string rootKey = Encoding.UTF8.GetString(hashKey);
            // A null value is stored as the encryption of empty text, so loading it back returns
            // an empty string rather than null.
            if (string.IsNullOrEmpty(_value))
            {
                _value = string.Empty;
            }

            PlayerPrefs.SetString(rootKey, AES_encrypt(_value));
            PlayerPrefs.Save();
        }

        public static string LoadStringEnc(string _key)
        {
            if (string.IsNullOrEmpty(_key))
            {
                return string.Empty;
            }

            MD5 md5 = MD5.Create();
            var hashKey = md5.ComputeHash(Encoding.UTF8.GetBytes(_key));
            string rootKey = Encoding.UTF8.GetString(hashKey);
            string source = PlayerPrefs.GetString(rootKey);
            // A missing entry reads as empty text without calling AES_decrypt.
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            return AES_decrypt(source);
        }

        /* ENCODING STRING INPUT */
        public static string AES_encrypt(string Input)
        {
            var AES = new RijndaelManaged();
            string strKey = "KEY_PLACEHOLDER!";
            AES.KeySize = 256;
            AES.BlockSize = 128;
            AES.Mode = CipherMode.CBC;
            AES.Padding = PaddingMode.PKCS7;
            AES.Key = Encoding.UTF8.GetBytes(strKey);
            AES.IV = new byte[16];

            var encrypt = AES.CreateEncryptor(AES.Key, AES.IV);
            byte[] xBuff = null;
            using (var ms = new MemoryStream())
            {
                // Disposing the CryptoStream before ToArray flushes the final padded block into
                // ms; reading ms inside the inner using would miss that block.
                using (var cs = new CryptoStream(ms, encrypt, CryptoStreamMode.Write))
                {
                    byte[] xXml = Encoding.UTF8.GetBytes(Input);
                    cs.Write(xXml, 0, xXml.Length);
                }
                xBuff = ms.ToArray();
            }
            return Convert.ToBase64String(xBuff);
        }/* end function */

        /* DECODING STRING INPUT */
        public static string AES_decrypt(string Input)
        {
            var AES = new RijndaelManaged();
            string strKey = "KEY_PLACEHOLDER!";
            AES.KeySize = 256;
            AES.BlockSize = 128;
            AES.Mode = CipherMode.CBC;
            AES.Padding = PaddingMode.PKCS7;
            AES.Key = Encoding.UTF8.GetBytes(strKey);
            AES.IV = new byte[16];

            var decrypt = AES.CreateDecryptor();
            byte[] xBuff = null;
            using (var ms = new MemoryStream())
            {
                // Decryption also writes through the stream, so the plaintext collects in ms and
                // the padding is checked and removed when the stream is disposed.
                using (var cs = new CryptoStream(ms, decrypt, CryptoStreamMode.Write))
                {
                    // Input must be Base64 text produced by AES_encrypt; other text makes
                    // FromBase64String or the padding check throw.
                    byte[] xXml = Convert.FromBase64String(Input);
                    cs.Write(xXml, 0, xXml.Length);
                }

                xBuff = ms.ToArray();
            }
            return Encoding.UTF8.GetString(xBuff);
        }/* end function */
    }
}
