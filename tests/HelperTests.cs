/*
 * Tests the static helpers of HelperMethods and a few small image-handler types. They cover
 * reading and writing raw little-endian files around a header, converting between arrays, strings
 * and unmanaged memory, a standard deviation, a leaf-folder search, enum descriptions and binning
 * geometry. xUnit runs each test in a new instance of the class, so every test gets a fresh
 * temporary folder from the constructor, and Dispose deletes that folder with everything in it.
 * The file path is only computed until a test writes to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ImageHandler;
using Xunit;

namespace GalleryTests
{
    public class HelperTests : IDisposable
    {
        /// <summary>
        /// A Guid in "N" form gives each instance its own folder, so parallel or leftover runs
        /// never share one.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "helpers" + Guid.NewGuid().ToString("N"));
        readonly string file;

        public HelperTests()
        {
            Directory.CreateDirectory(folder);
            file = Path.Combine(folder, "image.raw");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RawFilesAreReadPastTheHeader()
        {
            // The three header bytes of 9 are skipped, and the five bytes after them hold one
            // whole uint or two whole ushorts. The trailing 0x02 is too short for another value
            // and is left out. Read little-endian, 01 00 ff ff gives 0xffff0001, which as an int
            // is -65535.
            File.WriteAllBytes(file, new byte[] { 9, 9, 9, 0x01, 0x00, 0xff, 0xff, 0x02 });
            Assert.Equal(new uint[] { 0xffff0001 }, HelperMethods.RawToUint(file, 3));
            Assert.Equal(new[] { -65535 }, HelperMethods.RawToInt(file, 3));
            Assert.Equal(new ushort[] { 1, 0xffff }, HelperMethods.RawToUshort(file, 3));
            Assert.Equal(new short[] { 1, -1 }, HelperMethods.RawToShort(file, 3));
            // RawToByte takes no header length and returns the whole file.
            Assert.Equal(File.ReadAllBytes(file), HelperMethods.RawToByte(file));
        }

        [Fact]
        public void MissingRawFilesReadAsNull()
        {
            // No test has written the file at this point, so each reader sees a missing path and
            // returns null rather than throwing.
            Assert.Null(HelperMethods.RawToUint(file, 0));
            Assert.Null(HelperMethods.RawToInt(file, 0));
            Assert.Null(HelperMethods.RawToUshort(file, 0));
            Assert.Null(HelperMethods.RawToShort(file, 0));
            Assert.Null(HelperMethods.RawToByte(file));
        }

        [Fact]
        public void ArraysAreWrittenBehindAZeroedHeader()
        {
            // The 64 bytes of 7 show that the file is replaced rather than overwritten in place,
            // since none of them survive.
            File.WriteAllBytes(file, Enumerable.Repeat((byte)7, 64).ToArray());
            // Here 2 and 3 act as value count and header length: three zero bytes come first, then
            // only the first two values, little-endian, so the 5 is never written.
            HelperMethods.UshortToBinaryFile(new ushort[] { 0x0201, 0x0403, 5 }, file, 2, 3);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 2, 3, 4 }, File.ReadAllBytes(file));
            // One zero header byte, then -2 stored as fe ff, and the earlier content is gone.
            HelperMethods.ShortToBinaryFile(new short[] { -2 }, file, 1, 1);
            Assert.Equal(new byte[] { 0, 0xfe, 0xff }, File.ReadAllBytes(file));
            HelperMethods.UintToBinaryFile(new uint[] { 0x04030201 }, file, 1, 2);
            Assert.Equal(new byte[] { 0, 0, 1, 2, 3, 4 }, File.ReadAllBytes(file));

            IntPtr pointer = Marshal.AllocHGlobal(4);
            try
            {
                Marshal.Copy(new short[] { 1, -1 }, 0, pointer, 2);
                // The memory holds two shorts. With count 2 and one header byte, its four bytes 01
                // 00 ff ff follow a single zero.
                HelperMethods.IntPtrToBinaryFile(pointer, file, 2, 1);
                Assert.Equal(new byte[] { 0, 1, 0, 0xff, 0xff }, File.ReadAllBytes(file));
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
        }

        [Fact]
        public void ArraysConvert()
        {
            // With 1, the value comes from the second and third bytes, 01 02, giving 0x0201. The
            // leading 9 and the lone trailing 3 are not used.
            Assert.Equal(new ushort[] { 0x0201 }, HelperMethods.ByteToUshort(new byte[] { 9, 1, 2, 3 }, 1));

            IntPtr pointer = Marshal.AllocHGlobal(4);
            try
            {
                // Four bytes were allocated, exactly enough for the two ushorts copied in and read
                // back.
                HelperMethods.UshortToIntPtr(new ushort[] { 1, 0xffff }, ref pointer);
                Assert.Equal(new ushort[] { 1, 0xffff }, HelperMethods.IntPtrToUshort(pointer, 2));
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }

            // the first bit is the highest of its byte; the last byte is padded with zero bits
            var bits = new List<bool> { true, false, false, false, false, false, false, true, true, true };
            // The first eight flags give 1000 0001 = 0x81, and the last two fill the top of the
            // second byte, 1100 0000 = 0xc0.
            Assert.Equal(new byte[] { 0x81, 0xc0 }, HelperMethods.GetBytes(bits));
        }

        [Fact]
        public void StringsArePaddedAndCut()
        {
            Assert.Equal(new byte[] { 0x61, 0x62, 0, 0 }, HelperMethods.StringToByteArray("ab", 4));
            Assert.Equal(new byte[] { 0x61 }, HelperMethods.StringToByteArray("ab", 1));
            Assert.Equal("abc".ToCharArray(), HelperMethods.StringToCharArray("abc"));
            // Every null char is dropped, not just trailing ones, and a null array gives an empty
            // string.
            Assert.Equal("ab", HelperMethods.CharArrayToString(new[] { 'a', '\0', 'b', '\0' }));
            Assert.Equal("", HelperMethods.CharArrayToString(null));
            // ByteToString stops at the first zero byte, so the 0x63 after it is ignored.
            Assert.Equal("ab", HelperMethods.ByteToString(new byte[] { 0x61, 0x62, 0, 0x63 }));
            // pads to the length, but does not cut a longer string
            Assert.Equal(new byte[] { 0x61, 0x62, 0, 0 }, HelperMethods.StringToByte("ab", 4));
            Assert.Equal(new byte[] { 0x61, 0x62, 0x63 }, HelperMethods.StringToByte("abc", 2));
        }

        [Fact]
        public void StandardDeviationAndLeafFolders()
        {
            // The mean is 5, the squared deviations sum to 32, 32 / 8 = 4 and its root is 2, so
            // the divisor is the count, not the count minus one. The result is compared to nine
            // decimals, and an empty array gives 0.
            Assert.Equal(2.0, HelperMethods.std_dev_inplace(new ushort[] { 2, 4, 4, 4, 5, 5, 7, 9 }), 9);
            Assert.Equal(0.0, HelperMethods.std_dev_inplace(new ushort[0]));

            Directory.CreateDirectory(Path.Combine(folder, "a", "b"));
            Directory.CreateDirectory(Path.Combine(folder, "c"));
            // Only the deepest folders a/b and c qualify: a holds a subfolder and the root is
            // excluded. Both leaves are empty, so they need no files. The result is sorted so the
            // check does not depend on the order returned.
            Assert.Equal(new[] { Path.Combine(folder, "a", "b"), Path.Combine(folder, "c") },
                HelperMethods.GetSubdirectoriesContainingOnlyFiles(folder).OrderBy(path => path));
        }

        [Fact]
        public void EnumsConvertToTheirDescriptions()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(EGainMode));
            Assert.Equal("4.7 pF", converter.ConvertToString(EGainMode._4_7pF));
            // A value outside the enum converts to an empty string, not to its number.
            Assert.Equal("", converter.ConvertToString((EGainMode)99));
        }

        [Fact]
        public void EnumBindingSourceProvidesTheValues()
        {
            Assert.Equal(Enum.GetValues(typeof(EBinningMode)), new EnumBindingSourceExtension(typeof(EBinningMode)).ProvideValue(null));

            // For a nullable enum, the array holds one extra leading entry ahead of the two enum
            // values.
            var values = (Array)new EnumBindingSourceExtension(typeof(EBinningMode?)).ProvideValue(null);
            Assert.Equal(3, values.Length);
            Assert.Equal(new[] { EBinningMode.Average, EBinningMode.Accumulation }, values.Cast<EBinningMode>().Skip(1).ToArray());

            // A non-enum type fails at construction, while a missing type only fails when a value
            // is requested.
            Assert.Throws<ArgumentException>(() => new EnumBindingSourceExtension(typeof(int)));
            Assert.Throws<InvalidOperationException>(() => new EnumBindingSourceExtension().ProvideValue(null));
        }

        [Fact]
        public void BinningModeTakesSizeAndDpiFromThePixelPitch()
        {
            // The DPI is 25400, the micrometres in an inch, divided by the pitch: 25400 / 100 =
            // 254 and 25400 / 200 = 127. The sensor size is width times height.
            var mode = new BinningMode(100, 200, 3072, 2048);
            Assert.Equal(3072u * 2048u, mode.SensorSize);
            Assert.Equal(254u, mode.DPIx);
            Assert.Equal(127u, mode.DPIy);
        }
    }
}
