/*
 * Provides MD5 hex hashing, salted AES-128 string encryption and a salted XOR scheme for text
 * files that packs many files into one length-prefixed, optionally GZip-compressed blob. Every key
 * is derived by wrapping the caller's key in the fixed salts and hashing it with the shared MD5
 * instance or with SHA-512, so encryption and decryption match only when the salts, key and
 * default arguments are the same. EncryptFiles calls EncryptFile once per entry without
 * compression and compresses the whole blob once. DecryptFiles reverses this and hands each entry
 * to DecryptFile.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace CaGameLib
{
    public class Encryptor
    {
        /// <summary>
        /// All string-to-byte conversions, including key derivation, use UTF-8, so both sides must
        /// encode the same way.
        /// </summary>
        static readonly Encoding encoding = Encoding.UTF8;
        /// <summary>
        /// Entries 0 and 1 wrap the key for the AES key and the XOR key; entries 2 and 3 wrap the
        /// IV. Changing any value or their order makes data already encrypted unreadable.
        /// </summary>
        static readonly string[] salts = { "SALT_PLACEHOLDER_1", "SALT_PLACEHOLDER_2", "SALT_PLACEHOLDER_3", "SALT_PLACEHOLDER_4" };

        /// <summary>
        /// One instance per Encryptor, reused by every hash method and by the AES key and IV
        /// derivation.
        /// </summary>
        readonly MD5 md5;

        #region AES
        const CipherMode AES_MODE = CipherMode.CBC; //The best compromise of security and performance (ECB is unsecure).
        const PaddingMode AES_PADDING = PaddingMode.PKCS7; //The most wide-spread padding (ISO-10126 is also supported in .NET).
        const int AES_128_KEY_SIZE = 128; //Valid AES key size in bits (CBC-128 for hand-helds > CBC-MAX for powerful servers).
        #endregion

        #region Constructor

        public Encryptor()
        {
            md5 = MD5.Create();
        }

        #endregion

        #region Methods

        //-------------------------hash-------------------------

        public string MD5Hash(string input)
        {
            // BitConverter renders the 16-byte digest as "AB-CD-…". Removing the hyphens and
            // lowercasing gives 32 lowercase hex characters.
            return BitConverter.ToString(MD5HashArray(input)).Replace("-", "").ToLower();
        }

        public string MD5Hash(long input)
        {
            // Hashes the decimal text, so MD5Hash(42) equals MD5Hash("42").
            return MD5Hash(input.ToString());
        }

        public byte[] MD5HashArray(string input)
        {
            return md5.ComputeHash(encoding.GetBytes(input));
        }

        //------------------------------------------------------

        //aes-----------------------

        public string AESEncrypt128(string src, string key, string iv, CipherMode cipherMode = AES_MODE, PaddingMode paddingMode = AES_PADDING, int keySize = AES_128_KEY_SIZE)
        {
            RijndaelManaged rijndael;
            
                rijndael = new RijndaelManaged();
                rijndael.Mode = cipherMode;
                rijndael.Padding = paddingMode;
                rijndael.KeySize = keySize;
            // An MD5 digest is 16 bytes, which is a 128-bit key. The key is assigned after KeySize
            // because setting KeySize discards any key already set.
            rijndael.Key = MD5HashArray(salts[0] + key + salts[1]);
            // The IV is also a 16-byte digest, which matches the AES block size that CBC requires.
            rijndael.IV = MD5HashArray(salts[2] + iv + salts[3]);

            using (RijndaelManaged encryptor = rijndael)
            {
                using (ICryptoTransform ict = encryptor.CreateEncryptor())
                {
                    byte [] ec = encoding.GetBytes(src);
                    // The whole UTF-8 input is encrypted in one final block with PKCS7 padding up
                    // to a multiple of 16. For example, a 5-byte string becomes 16 cipher bytes
                    // and 24 Base64 characters.
                    return Convert.ToBase64String(ict.TransformFinalBlock(ec, 0, ec.Length));
                }
            }
        }
        
        public string AESDecrypt128(string src, string key, string iv, CipherMode cipherMode = AES_MODE, PaddingMode paddingMode = AES_PADDING, int keySize = AES_128_KEY_SIZE)
        {
            RijndaelManaged rijndael;
            
                rijndael = new RijndaelManaged();
                rijndael.Mode = cipherMode;
                rijndael.Padding = paddingMode;
                rijndael.KeySize = keySize;
            // The key and IV are derived exactly as in AESEncrypt128, so the same key and iv
            // strings and the same defaults decrypt its output. Errors from Base64 decoding or
            // decryption are not caught here.
            rijndael.Key = MD5HashArray(salts[0] + key + salts[1]);
            rijndael.IV = MD5HashArray(salts[2] + iv + salts[3]);

            using (RijndaelManaged decryptor = rijndael)
            {
                using (ICryptoTransform ict = decryptor.CreateDecryptor())
                {
                    var s = Convert.FromBase64String(src);
                    var d = ict.TransformFinalBlock(s, 0, s.Length);
                    return encoding.GetString(d);
                }
            }
        }
        //------------------------------------------------------

        //file--------------------------
        public byte[] EncryptFile(string path, string key, bool compress = true)
        {
            byte[] buffer = new byte[16 * 1024]; //read block size is 16K
            // A single zero byte, compressed when compress is set, is the result for an empty key,
            // an unlisted extension, a missing file or any exception. DecryptFile recognises this
            // byte and returns an empty string.
            byte[] output = new byte[1];
            if (compress) output = Compress(output);
            if (string.IsNullOrEmpty(key))
            {
                return output;
            }
            // Any exception is swallowed, which leaves output as the sentinel.
            try
            {
                var fi = new FileInfo(path);
                var ext = fi.Extension.ToLower();
                // Only these five extensions are encrypted; the comparison ignores case because
                // the extension is lowercased first.
                if (ext != ".json" && ext != ".atlas" && ext != ".xml" && ext != ".txt" && ext != ".csv")
                {
                    return output;
                }
                if (fi.Exists)
                {
                    byte[] temp;
                    using (var src = File.OpenRead(path))
                    {
                        using (var ms = new MemoryStream())
                        {
                            int read;
                            while ((read = src.Read(buffer, 0, buffer.Length)) > 0) //read file
                            {
                                ms.Write(buffer, 0, read);
                            }
                            temp = ms.ToArray();
                            // SHA-512 yields a 64-byte XOR key, and byte i is XORed with xorkey[i
                            // % 64]; byte 70, for example, uses xorkey[6]. Applying the same XOR
                            // in DecryptFile restores the original bytes.
                            byte[] xorkey = (new SHA512Managed()).ComputeHash(encoding.GetBytes(salts[0] + key + salts[1]));
                            int xorkeylen = xorkey.Length;

                            for (int i = 0, imax = temp.Length; i < imax; i++) //encrypt
                            {
                                temp[i] = (byte)(temp[i] ^ xorkey[i % xorkeylen]);
                            }
                        }
                    }
                    if (compress) output = Compress(temp);
                    else output = temp;
                }
            }
            catch (Exception)
            {
            }
            return output;
        }

        public string DecryptFile(byte[] source, string key, bool decompress = true)
        {
            byte[] decompressed;
            if (decompress) decompressed = DeCompress(source);
            else decompressed = source;
            // A null buffer, an empty key or the one-zero-byte sentinel from EncryptFile gives an
            // empty string.
            if (decompressed == null || string.IsNullOrEmpty(key) || (decompressed.Length == 1 && decompressed[0] == 0))
            {
                return string.Empty;
            }
            byte[] output = new byte[decompressed.Length];
            // The XOR key is derived exactly as in EncryptFile, and XOR is its own inverse.
            byte[] xorkey = (new SHA512Managed()).ComputeHash(encoding.GetBytes(salts[0] + key + salts[1]));
            int xorkeylen = xorkey.Length;

            for (int i = 0, imax = output.Length; i < imax; i++) //decrypt
            {
                output[i] = (byte)(decompressed[i] ^ xorkey[i % xorkeylen]);
            }
            return encoding.GetString(output);
        }

        public byte[] EncryptFiles(KeyValuePair<string,string>[] path, string key, bool compress = true)
        {
            byte[] output = new byte[1];
            if (compress) output = Compress(output);

            // remove dup
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            foreach(var data in path)
            {
                // Duplicate names are dropped and the first is kept. DecryptFiles adds names to a
                // dictionary, so they must be unique.
                if (!list.Exists(n => n.Key == data.Key)) list.Add(data);
            }
            path = list.ToArray();

            int filecount = path.Length;
            if (filecount == 0) return output;

            // The count is stored in a single byte. More than 127 files, or none, returns only the
            // sentinel.
            if (filecount > 127) return output;

            if (string.IsNullOrEmpty(key)) return output;

            byte[][] input = new byte[filecount][];
            int len = 0;
            // Layout: a 4-byte total length, a 1-byte count, then for each file a 2-byte name
            // length, the UTF-8 name, a 4-byte data length and the data.
            len += 4; //total length
            len += 1; //filecount
            for(int i=0;i<filecount;i++)
            {
                len += 2; //key length
                len += encoding.GetBytes(path[i].Key).Length; //key
                // Entries are left uncompressed because the whole blob is compressed once at the
                // end. A rejected file contributes the one-byte sentinel.
                input[i] = EncryptFile(path[i].Value, key, false); 
                len += 4; //input length
                len += input[i].Length; //input
            }
            // For example, one file named "a" with 3 encrypted bytes gives len = 4 + 1 + 2 + 1 + 4
            // + 3 = 15.
            output = new byte[len];
            int index = 0;
            Buffer.BlockCopy(BitConverter.GetBytes(len), 0, output, index, 4);
            index += 4;
            // Copies only the first byte of the short, which holds the count; DecryptFiles reads
            // it back with ReadByte.
            Buffer.BlockCopy(BitConverter.GetBytes((short)((byte)filecount)), 0, output, index, 1);
            index += 1;
            for (int i = 0; i<filecount;i++)
            {
                byte[] keyarr = encoding.GetBytes(path[i].Key);
                Buffer.BlockCopy(BitConverter.GetBytes((short)keyarr.Length), 0, output, index, 2);
                index += 2;
                Buffer.BlockCopy(keyarr, 0, output, index, keyarr.Length);
                index += keyarr.Length;
                Buffer.BlockCopy(BitConverter.GetBytes(input[i].Length), 0, output, index, 4);
                index += 4;
                Buffer.BlockCopy(input[i], 0, output, index, input[i].Length);
                index += input[i].Length;
            }
            if (compress) output = Compress(output);
            return output;
        }

        public Dictionary<string, string> DecryptFiles(byte[] source, string key, bool decompress = true)
        {
            Dictionary<string, string> decrypted = new Dictionary<string, string>();
            byte[] decompressed;
            if (decompress) decompressed = DeCompress(source);
            else decompressed = source;
            // Fewer than 4 bytes gives an empty dictionary. The sentinel from EncryptFiles
            // decompresses to one byte and stops here.
            if (decompressed.Length < 4) return decrypted;

            using (var ms = new MemoryStream(decompressed))
            {
                using (var br = new BinaryReader(ms, encoding))
                {
                    var l = br.ReadInt32();
                    // The stored total length must equal the buffer length, otherwise nothing is
                    // returned.
                    if (l != decompressed.Length) return decrypted;
                    var count = br.ReadByte();
                    if (count <= 0) return decrypted;
                    for (int i = 0; i < count; i++)
                    {
                        int keylen = br.ReadInt16();
                        string key2 = encoding.GetString(br.ReadBytes(keylen));
                        var len = br.ReadInt32();
                        var file = br.ReadBytes(len);
                        // Each entry was stored uncompressed, so it is decrypted without
                        // decompression; sentinel entries become empty strings.
                        var save = DecryptFile(file, key, false);
                        decrypted.Add(key2, save);
                    }
                }
            }
            return decrypted;
        }
        //------------------------------------

        //zip---------------------------------
        /// <summary>
        /// GZip Compress
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        byte[] Compress(byte[] input)
        {
            byte[] output;
            using (var ms = new MemoryStream())
            {
                using (GZipStream zipStream = new GZipStream(ms, CompressionMode.Compress))
                {
                    zipStream.Write(input, 0, input.Length);
                }
                // ToArray runs after the GZipStream is disposed so the GZip footer has been
                // flushed. MemoryStream.ToArray still works after the stream is closed.
                output = ms.ToArray();
            }
            return output;
        }

        /// <summary>
        /// GZip Decompress
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        byte[] DeCompress(byte[] input)
        {
            byte[] output;
            const int size = 4096;
            using (GZipStream stream = new GZipStream(new MemoryStream(input), CompressionMode.Decompress))
            {
                byte[] buffer = new byte[size];
                using (MemoryStream ms = new MemoryStream())
                {
                    int count;
                    // Reads in 4096-byte chunks until Read returns 0.
                    while ((count = stream.Read(buffer, 0, size)) > 0)
                    {
                        ms.Write(buffer, 0, count);
                    }
                    output = ms.ToArray();
                }
            }
            return output;
        }
        //------------------------------------

        #endregion
    }
}
