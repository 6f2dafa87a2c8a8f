using System.IO;
using DalriLor;
using Xunit;

namespace Privobex.Tests
{
    public class DalriLorTests
    {
        [Fact]
        public void IconsOfBothSetsOpenTheirImagesBySize()
        {
            foreach (var icon in new[] { Icon.GetF3SilkIcon("placeholder.png"), Icon.GetVirtuallnkIcon("placeholder.png") })
            {
                foreach (var size in new[] { 16, 32 })
                {
                    var bytes = new byte[24];
                    using (var image = icon.OpenImage(new IconDimensions(size, size)))
                        image.Read(bytes, 0, bytes.Length);

                    Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { bytes[0], bytes[1], bytes[2], bytes[3] });
                    // In a PNG, the IHDR chunk holds the width at bytes 16-19 and the height at
                    // 20-23, big-endian; below 256 the last byte is the whole value.
                    Assert.Equal(size, bytes[19]);
                    Assert.Equal(size, bytes[23]);
                }
            }

            // A size with no image throws, as does an unknown name.
            Assert.Throws<FileNotFoundException>(() => Icon.GetF3SilkIcon("placeholder.png").OpenImage(new IconDimensions(24, 24)));
            Assert.Throws<FileNotFoundException>(() => Icon.GetVirtuallnkIcon("missing.png").OpenImage(new IconDimensions(16, 16)));
        }
    }
}
