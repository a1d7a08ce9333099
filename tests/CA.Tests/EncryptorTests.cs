/*
 * Checks Encryptor's hashing and cipher helpers by round trips. An MD5 hex digest of a string and
 * of a long must agree. An AES-128 string encrypted with a key and IV must differ from its plain
 * text and decrypt back to it. Resource files packed singly or as a keyed set must unpack to their
 * text. The file checks first write three small files to a fresh temp folder, and only the .json
 * and .txt ones come back with content.
 */
using System.Collections.Generic;
using System.IO;
using CaGameLib;
using Xunit;

namespace CA.Tests
{
    // J43: Encryptor's MD5, AES-128 and XOR/GZip resource files.
    public class EncryptorTests
    {
        [Fact]
        public void Md5AndAesRoundTrip()
        {
            var enc = new Encryptor();
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", enc.MD5Hash("abc"));
            // A long is hashed as its decimal text, so 42L must give the same digest as "42".
            Assert.Equal(enc.MD5Hash("42"), enc.MD5Hash(42L));
            string cipher = enc.AESEncrypt128("user@ca / pw123", "key", "iv");
            Assert.NotEqual("user@ca / pw123", cipher);
            Assert.Equal("user@ca / pw123", enc.AESDecrypt128(cipher, "key", "iv"));
        }

        [Fact]
        public void FilesPackAndUnpack()
        {
            var enc = new Encryptor();
            string dir = Directory.CreateTempSubdirectory("ca-enc").FullName;
            File.WriteAllText(Path.Combine(dir, "a.json"), "{\"a\":1}");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "hello");
            File.WriteAllText(Path.Combine(dir, "c.png"), "not packed");

            byte[] one = enc.EncryptFile(Path.Combine(dir, "a.json"), "k");
            Assert.Equal("{\"a\":1}", enc.DecryptFile(one, "k"));
            // A wrong key must still return a string, with no exception, and that string must
            // differ from the plain text.
            Assert.NotEqual("{\"a\":1}", enc.DecryptFile(one, "other"));
            // A .png path is not packed, so its round trip gives the empty string instead of its
            // content.
            Assert.Equal(string.Empty, enc.DecryptFile(enc.EncryptFile(Path.Combine(dir, "c.png"), "k"), "k"));

            byte[] pack = enc.EncryptFiles(new[] {
                new KeyValuePair<string, string>("a", Path.Combine(dir, "a.json")),
                new KeyValuePair<string, string>("b", Path.Combine(dir, "b.txt")),
                new KeyValuePair<string, string>("a", Path.Combine(dir, "b.txt")) }, "k");
            var files = enc.DecryptFiles(pack, "k");
            Assert.Equal(2, files.Count);
            Assert.Equal("{\"a\":1}", files["a"]);
            Assert.Equal("hello", files["b"]);

            // an empty pack unpacks to nothing
            Assert.Empty(enc.DecryptFiles(enc.EncryptFiles(new KeyValuePair<string, string>[0], "k"), "k"));
        }
    }
}
