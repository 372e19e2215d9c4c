/*
 * Checks that CryptoUtils.EncryptData encrypts 20 bytes in place and pads them to 32, and that
 * DecryptData brings back the original bytes followed by 12 zero bytes.
 */
using System.Linq;
using Xunit;

namespace VELNOTIX.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void EncryptPadsToTheBlockSizeAndDecryptGivesTheDataBack()
        {
            byte[] original = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
            byte[] data = (byte[])original.Clone();

            Assert.True(CryptoUtils.EncryptData(ref data));
            Assert.Equal(32, data.Length);
            Assert.NotEqual(original, data.Take(20).ToArray());

            Assert.True(CryptoUtils.DecryptData(ref data));
            Assert.Equal(original.Concat(new byte[12]).ToArray(), data);
        }
    }
}
