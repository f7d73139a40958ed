/*
 * Pins down the extension helpers by example: integer to byte conversions in both byte orders,
 * sub-arrays and the checksum, padded and packed text conversions, and array reads from a
 * BinaryReader. The drawing helpers are checked pixel by pixel on small bitmaps.
 */
using System.Drawing;
using System.IO;
using Obrevex.Extensions;
using Xunit;

namespace ObrevexCALCnet.Tests
{
    /// <summary>
    /// The helpers of ObrevexExtensions.
    /// </summary>
    public class ExtensionsTests
    {
        [Fact]
        public void ByteOrderBigEndianReversesNativeOrder()
        {
            // With true the most significant byte comes first; without it, and via GetBytes, the
            // least significant byte comes first, as asserted here.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, 0x01020304.ToByteArray(true));
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, 0x01020304.ToByteArray());
            Assert.Equal(new byte[] { 1, 2 }, ((short)0x0102).ToByteArray(true));
            Assert.Equal(new byte[] { 2, 1 }, ((short)0x0102).ToByteArray());
            Assert.Equal(new byte[] { 2, 1 }, ((short)0x0102).GetBytes());

            byte[] b = { 9, 1, 2, 3, 4 };
            // The index is where reading starts: from 1, the bytes 1, 2 give 0x0102 big-endian and
            // 0x0201 otherwise; ToUInt takes four bytes the same way.
            Assert.Equal(0x0102, b.ToUShort(1, true));
            Assert.Equal(0x0201, b.ToUShort(1));
            Assert.Equal(0x01020304u, b.ToUInt(1, true));
            Assert.Equal(0x04030201u, b.ToUInt(1));
            // The reads leave the source array unchanged.
            Assert.Equal(new byte[] { 9, 1, 2, 3, 4 }, b);
        }

        [Fact]
        public void SubArrayAndChecksum()
        {
            // SubArray takes a start index and a count.
            Assert.Equal(new byte[] { 2, 3 }, new byte[] { 1, 2, 3, 4 }.SubArray(1, 2));
            byte[] ff = new byte[300];
            for (int i = 0; i < ff.Length; i++)
            {
                ff[i] = 0xFF;
            }
            // 300 × 255 = 76500, and 76500 − 65536 = 10964, so the expected value is the byte sum
            // kept to 16 bits.
            Assert.Equal(10964, ff.Checksum());
        }

        [Fact]
        public void TextAndHexConversions()
        {
            // A length pads with zero bytes or with the given character, and cuts longer text down
            // to that length.
            Assert.Equal(new byte[] { 0x41, 0x42, 0, 0 }, "AB".ToByteArray(4));
            Assert.Equal(new byte[] { 0x41, 0x42, 0x2A }, "AB".ToByteArray(3, '*'));
            Assert.Equal(new byte[] { 0x41, 0x42 }, "ABCD".ToByteArray(2));
            // Two hex digits make one byte in either letter case, and AsString gives uppercase hex
            // back.
            Assert.Equal(new byte[] { 0x0A, 0x1F, 0xFF }, "0A1Fff".ToPackedByteArray());
            Assert.Equal("0A1FFF", "0A1FFF".ToPackedByteArray().AsString());
            Assert.Equal("AB", new byte[] { 0x41, 0x42 }.ToAsciiString());
            Assert.Equal("\u00e9", new byte[] { 0xC3, 0xA9 }.ToUtf8String());
        }

        [Fact]
        public void ReadArrayLeavesDefaultsPastTheEnd()
        {
            var reader = new BinaryReader(new MemoryStream(new byte[] { 1, 0, 2, 0 }));
            // The four bytes hold two little-endian shorts, 1 and 2; the third element stays 0
            // instead of the read failing.
            Assert.Equal(new short[] { 1, 2, 0 }, reader.ReadArray<short>(3));
        }

        [Fact]
        public void DrawRectAndFloodFill()
        {
            var pen = new Pen(Color.Red);
            int red = Color.Red.ToArgb();
            using (var bitmap = new Bitmap(10, 10))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    // The border lands on x 2 and 7 and on y 2 and 7, so the last two arguments
                    // act as the far corner, not as a width and height.
                    g.DrawRect(pen, 2, 2, 7, 7);
                }
                Assert.Equal(red, bitmap.GetPixel(2, 4).ToArgb());
                Assert.Equal(red, bitmap.GetPixel(7, 4).ToArgb());
                Assert.Equal(red, bitmap.GetPixel(4, 2).ToArgb());
                Assert.Equal(red, bitmap.GetPixel(4, 7).ToArgb());
                Assert.NotEqual(red, bitmap.GetPixel(4, 4).ToArgb());

                // Starting the fill on the red border recolours nothing inside it.
                bitmap.FloodFill(pen, 2, 2);
                Assert.NotEqual(red, bitmap.GetPixel(4, 4).ToArgb());

                // Starting inside, the fill spreads to the border and stops there, leaving (0,0)
                // and (9,5) outside untouched.
                bitmap.FloodFill(pen, 4, 4);
                Assert.Equal(red, bitmap.GetPixel(3, 3).ToArgb());
                Assert.Equal(red, bitmap.GetPixel(6, 6).ToArgb());
                Assert.NotEqual(red, bitmap.GetPixel(0, 0).ToArgb());
                Assert.NotEqual(red, bitmap.GetPixel(9, 5).ToArgb());
            }
        }

        [Fact]
        public void FillRectAndCirclesStayInTheirArea()
        {
            int blue = Color.Blue.ToArgb();
            using (var bitmap = new Bitmap(21, 21))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.FillRect(Brushes.Blue, 2, 2, 5, 5);
                Assert.Equal(blue, bitmap.GetPixel(3, 3).ToArgb());
                // (1,3) and (3,6) stay clear, so the fill starts at 2 and ends before 6; a width
                // of 5 from 2 would have covered 6.
                Assert.NotEqual(blue, bitmap.GetPixel(1, 3).ToArgb());
                Assert.NotEqual(blue, bitmap.GetPixel(3, 6).ToArgb());

                g.FillCircle(Brushes.Blue, 14, 14, 4);
                // (14,11) is 3 from the centre and filled; (14,19) at 5 and (10,10) at about 5.7
                // lie beyond the radius of 4.
                Assert.Equal(blue, bitmap.GetPixel(14, 14).ToArgb());
                Assert.Equal(blue, bitmap.GetPixel(14, 11).ToArgb());
                Assert.NotEqual(blue, bitmap.GetPixel(14, 19).ToArgb());
                Assert.NotEqual(blue, bitmap.GetPixel(10, 10).ToArgb());

                g.DrawCircle(Pens.Blue, 5, 15, 4);
                // DrawCircle only outlines: (1,15), 4 left of the centre, is on the outline while
                // the centre stays clear.
                Assert.Equal(blue, bitmap.GetPixel(1, 15).ToArgb());
                Assert.NotEqual(blue, bitmap.GetPixel(5, 15).ToArgb());
            }
        }
    }
}
