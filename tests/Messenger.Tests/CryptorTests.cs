using Messenger.Commons;
using Xunit;

namespace Messenger.Tests
{
    public class CryptorTests
    {
        [Fact]
        public void Encrypt256_reads_back_with_its_key_only()
        {
            Cryptor cryptor = new Cryptor();
            string key = cryptor.CreateIV(32);
            string cipher = cryptor.Encrypt256("user@company.example");

            Assert.Equal(32, key.Length);
            Assert.NotEqual("user@company.example", cipher);
            Assert.Equal("user@company.example", new Cryptor().Decrypt256(cipher, key));

            string otherKey = new Cryptor().CreateIV(32);
            Assert.NotEqual(key, otherKey);
            string wrong;
            try { wrong = new Cryptor().Decrypt256(cipher, otherKey); }
            catch (System.Security.Cryptography.CryptographicException) { wrong = null; }
            Assert.NotEqual("user@company.example", wrong);
        }

        [Fact]
        public void Local_file_encryption_round_trips()
        {
            Cryptor cryptor = new Cryptor();
            string data = "{\"org\":[1,2,3]}";
            string stored = cryptor.LocalFileEncrypt(data);

            Assert.NotEqual(data, stored);
            Assert.Equal(data, new Cryptor().LocalFileDecrypt(stored));
        }
    }
}
