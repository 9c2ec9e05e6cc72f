using System;
using System.Security.Cryptography;
using System.Text;

namespace Messenger.Commons
{
    /// <summary>
    /// AES-256, CBC mode, PKCS7 padding, text as UTF-8 and ciphertext as Base64.
    /// A key is a 32-character ASCII string: its 32 UTF-8 bytes are the AES key and its first 16
    /// bytes are the IV. CreateIV makes a fresh random key, keeps it in this instance for
    /// Encrypt256 and returns it so that the request can carry it beside the encrypted values
    /// (the server decrypts with it, and Auth decrypts the reply with Decrypt256(content, key)).
    /// Decrypting with another key does not give the plain text back: it almost always throws
    /// CryptographicException (bad padding); in the rare case the padding happens to check out it
    /// returns different text.
    /// </summary>
    public class Cryptor
    {
        private const string KeyChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// The program's own key for its local cache files (const.data). It only keeps the cache
        /// from being plain text on disk; it is not shared with any server.
        /// </summary>
        private const string LocalFileKey = "M73lXGDWy55BxZPqxP5LcfRvP9qOBeP8";

        private string _key;

        /// <summary>
        /// Returns length random letters and digits and keeps them as this instance's key.
        /// AES-256 needs length 32.
        /// </summary>
        public string CreateIV(int length)
        {
            StringBuilder key = new StringBuilder(length);
            byte[] oneByte = new byte[1];

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                while (key.Length < length)
                {
                    rng.GetBytes(oneByte);
                    // 248 = 4 * 62: higher values are dropped so every character is equally likely.
                    if (oneByte[0] < 248)
                    {
                        key.Append(KeyChars[oneByte[0] % KeyChars.Length]);
                    }
                }
            }

            _key = key.ToString();
            return _key;
        }

        /// <summary>
        /// Encrypts with the key made by the last CreateIV call on this instance.
        /// </summary>
        public string Encrypt256(string plain)
        {
            if (_key == null)
            {
                throw new InvalidOperationException("CreateIV must be called before Encrypt256.");
            }

            return Encrypt(plain, _key);
        }

        public string Decrypt256(string cipher, string key)
        {
            return Decrypt(cipher, key);
        }

        public string LocalFileEncrypt(string data)
        {
            return Encrypt(data, LocalFileKey);
        }

        public string LocalFileDecrypt(string data)
        {
            return Decrypt(data, LocalFileKey);
        }

        private static string Encrypt(string plain, string key)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(plain);

            using (Aes aes = CreateAes(key))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                return Convert.ToBase64String(cipherBytes);
            }
        }

        private static string Decrypt(string cipher, string key)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipher);

            using (Aes aes = CreateAes(key))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                return Encoding.UTF8.GetString(plainBytes);
            }
        }

        private static Aes CreateAes(string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            if (keyBytes.Length != 32)
            {
                throw new ArgumentException("An AES-256 key must be 32 bytes long.", "key");
            }

            byte[] iv = new byte[16];
            Array.Copy(keyBytes, iv, iv.Length);

            Aes aes = Aes.Create();
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = keyBytes;
            aes.IV = iv;
            return aes;
        }
    }
}
