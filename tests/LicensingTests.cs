using System;
using Privobex.ProGet.Licensing;
using Xunit;

namespace Privobex.Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// Wrong length, a "1" or empty text is refused before any CRC check.
        /// </summary>
        [Theory]
        [InlineData("AAAAAAAA-AAAAAAAA-AAAAAAAA-AAAAAAA")]
        [InlineData("AAAAAAAA-AAAAAAAA-AAAAAAAA-AAAAAAAAA")]
        [InlineData("AAAAAAAA-AAAAAAAA-AAAAAAAA-AAAAAAA1")]
        [InlineData("")]
        public void TextThatIsNoKeyIsRefused(string key)
        {
            Assert.Throws<FormatException>(() => new ProGetLicenseKey(key));
        }

        [Theory]
        [InlineData("AAAAAAAA-AAAAAAAA-AAAAAAAA-AAAAAAAA")]
        [InlineData("abcdefgh ijklmnop\tqrstuvwx-yz234567")]
        public void WellFormedKeyWhoseCrcDoesNotMatchIsRefused(string key)
        {
            var ex = Assert.Throws<InvalidOperationException>(() => new ProGetLicenseKey(key));
            Assert.Contains("CRC", ex.Message);
        }
    }
}
