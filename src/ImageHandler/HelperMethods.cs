using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;

namespace ImageHandler
{
    // static class in case we want to use extension e.g. pStruct.ByteToAnything();
    public static class HelperMethods
    {
        #region Enumerable Methods
        /// <summary>
        /// Gets the subdirectory containing only files from the input directory.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetSubdirectoriesContainingOnlyFiles(string path)
        {
            // Returns leaf directories at any depth, meaning those with no subdirectories, whether
            // or not they hold files. The starting directory itself is never returned.
            return Directory.GetDirectories(path, "*", SearchOption.AllDirectories)
                .Where(subdirectory => Directory.GetDirectories(subdirectory).Length == 0);
        }
        #endregion

        #region Arrays
        /// <summary>
        /// Packs 8 bools per byte with the first bool in the most significant bit. The last byte is
        /// padded with false in its low bits, so [true, false, true] gives 0xA0.
        /// </summary>
        public static byte[] GetBytes(List<bool> bitList)
        {
            // This is the ceiling of Count/8: 9 bools give 2 bytes. An empty list still yields one
            // zero byte, because -1/8 is 0 in integer division.
            int theByteLength = (bitList.Count - 1) / 8 + 1;
            byte[] theBytes = new byte[theByteLength];
            for (int i = 0; i < theByteLength; i++)
            {
                int theCount = Math.Max(Math.Min(8, bitList.Count - i * 8), 0);
                List<bool> subList = bitList.GetRange(i * 8, theCount);
                while (subList.Count < 8) subList.Add(false);
                subList.Reverse();
                System.Collections.BitArray ba = new System.Collections.BitArray(subList.ToArray());
                ba.CopyTo(theBytes, i);
            }
            return theBytes;
        }

        /// <summary>
        /// Converts string to byte array. Pads or truncates.
        /// </summary>
        public static byte[] StringToByteArray(string inData, int inLength)
        {
            // Convert.ToByte throws OverflowException for any char above 255. Padding chars are
            // '\0' and become 0.
            char[] cData = StringToCharArray(inData, inLength);
            byte[] retArray = new byte[inLength];
            for (int i = 0; i < inLength; i++) retArray[i] = Convert.ToByte(cData[i]);
            return retArray;
        }

        /// <summary>
        /// Converts string to char array. Pads or truncates.
        /// </summary>
        public static char[] StringToCharArray(string str, int maxcount = 0)
        {
            char[] retarr = str.ToCharArray();
            if (maxcount == 0) return retarr; // no changes to be made
            else // truncate or pad to maxcount;
            {
                char[] largerArray = new char[maxcount];
                for (int i = 0; i < Math.Min(retarr.Length, maxcount); i++) largerArray[i] = retarr[i]; // copy contents from retarr up to maxcount
                return largerArray;
            }
        }

        /// <summary>
        /// Drops every '\0', including embedded ones, instead of stopping at the first. A null
        /// input gives "".
        /// </summary>
        public static string CharArrayToString(char[] theInput)
        {
            if (theInput == null) return "";
            string output = "";
            for (int i = 0; i < theInput.Length; i++)
                if (theInput[i] != '\0') output += theInput[i];
            return output;
        }
        #endregion

        #region File IO (Raw)

        /// <summary>
        /// Converts Raw to uint[]. null if fails
        /// </summary>
        public static uint[] RawToUint(string theFileName, int theHeaderBytes)
        {
            // Skips theHeaderBytes, then reads little-endian 32-bit values. Trailing bytes that
            // don't fill a value are ignored, so 1030 bytes with a 4-byte header give 256 values.
            // A header larger than the file makes the array length negative, which throws and
            // returns null.
            if (!File.Exists(theFileName)) return null;

            try
            {
                byte[] theFileBytes;
                int theTotalByteLength;
                // read the image
                using (FileStream fileStream = new FileStream(theFileName, FileMode.Open, FileAccess.Read))
                {
                    // The length is cast to int and the whole file is held in memory at once.
                    theTotalByteLength = (int)fileStream.Length;
                    theFileBytes = new byte[theTotalByteLength];
                    fileStream.Read(theFileBytes, 0, theTotalByteLength);
                }
                int theImageLength = (theTotalByteLength - theHeaderBytes) / sizeof(int); // because 32bit integer uses 4 bytes;

                uint[] theData = new uint[theImageLength];
                // have to close memorystream otherwise next read will give System.IO.IOException
                using (MemoryStream theMemoryStream = new MemoryStream(theFileBytes))
                {
                    using (BinaryReader theReader = new BinaryReader(theMemoryStream))
                    {
                        theReader.ReadBytes(theHeaderBytes);
                        for (int j = 0; j < theImageLength; j++) theData[j] = theReader.ReadUInt32();
                    }
                }
                return theData;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts Raw to Int32[]. Null if fails
        /// </summary>
        public static int[] RawToInt(string theFileName, int theHeaderBytes)
        {
            // Same layout as RawToUint, but the values are signed.
            if (!File.Exists(theFileName)) return null;

            try
            {
                byte[] theFileBytes;
                int theTotalByteLength;
                // read the image
                using (FileStream fileStream = new FileStream(theFileName, FileMode.Open, FileAccess.Read))
                {
                    theTotalByteLength = (int)fileStream.Length;
                    theFileBytes = new byte[theTotalByteLength];
                    fileStream.Read(theFileBytes, 0, theTotalByteLength);
                }
                int theImageLength = (theTotalByteLength - theHeaderBytes) / sizeof(int); // because signed 32bit integer uses 4 bytes;

                int[] theData = new int[theImageLength];
                // have to close memorystream otherwise next read will give System.IO.IOException
                using (MemoryStream theMemoryStream = new MemoryStream(theFileBytes))
                {
                    using (BinaryReader theReader = new BinaryReader(theMemoryStream))
                    {
                        theReader.ReadBytes(theHeaderBytes);
                        for (int j = 0; j < theImageLength; j++) theData[j] = theReader.ReadInt32();
                    }
                }
                return theData;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts Raw to Uint16[]. Null if fails
        /// </summary>
        public static UInt16[] RawToUshort(string theFileName, int theHeaderBytes)
        {
            // Same as RawToUint with 2-byte values: 1030 bytes and a 4-byte header give 513
            // values.
            if (!File.Exists(theFileName)) return null;

            try
            {
                byte[] theFileBytes;
                int theTotalByteLength;
                // read the image
                using (FileStream fileStream = new FileStream(theFileName, FileMode.Open, FileAccess.Read))
                {
                    theTotalByteLength = (int)fileStream.Length;
                    theFileBytes = new byte[theTotalByteLength];
                    fileStream.Read(theFileBytes, 0, theTotalByteLength);
                }
                int theImageLength = (theTotalByteLength - theHeaderBytes) / sizeof(UInt16);

                UInt16[] theData = new UInt16[theImageLength];
                // have to close memorystream otherwise next read will give System.IO.IOException
                using (MemoryStream theMemoryStream = new MemoryStream(theFileBytes))
                {
                    using (BinaryReader theReader = new BinaryReader(theMemoryStream))
                    {
                        theReader.ReadBytes(theHeaderBytes);
                        for (int j = 0; j < theImageLength; j++) theData[j] = theReader.ReadUInt16();
                    }
                }
                return theData;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Population standard deviation, dividing by N, computed as sqrt(mean of squares - mean
        /// squared). For [1, 3] that is sqrt(5 - 4) = 1. inData is only read, and an empty array
        /// gives 0.
        /// </summary>
        public static double std_dev_inplace(UInt16[] inData)
        {
            Int32 theSize = inData.Length;
            if (theSize == 0) return 0;

            double theSum = 0, sumSquared = 0;
            for (int i = 0; i < theSize; i++)
            {
                theSum += inData[i];
                sumSquared += (double)inData[i] * inData[i];
            }
            double theAverage = theSum / theSize;

            return Math.Sqrt((sumSquared / theSize) - (theAverage * theAverage));
        }

        /// <summary>
        /// Converts Raw to Int16[]. Null if fails
        /// </summary>
        public static Int16[] RawToShort(string theFileName, int theHeaderBytes)
        {
            // Same as RawToUshort, but the values are signed.
            if (!File.Exists(theFileName)) return null;

            try
            {
                byte[] theFileBytes;
                int theTotalByteLength;
                // read the image
                using (FileStream fileStream = new FileStream(theFileName, FileMode.Open, FileAccess.Read))
                {
                    theTotalByteLength = (int)fileStream.Length;
                    theFileBytes = new byte[theTotalByteLength];
                    fileStream.Read(theFileBytes, 0, theTotalByteLength);
                }
                int theImageLength = (theTotalByteLength - theHeaderBytes) / sizeof(Int16);

                Int16[] theData = new Int16[theImageLength];
                // have to close memorystream otherwise next read will give System.IO.IOException
                using (MemoryStream theMemoryStream = new MemoryStream(theFileBytes))
                {
                    using (BinaryReader theReader = new BinaryReader(theMemoryStream))
                    {
                        theReader.ReadBytes(theHeaderBytes);
                        for (int j = 0; j < theImageLength; j++) theData[j] = theReader.ReadInt16();
                    }
                }
                return theData;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts Raw to byte[]. null if fails
        /// </summary>
        public static byte[] RawToByte(string theFileName)
        {
            if (!File.Exists(theFileName)) return null;

            try
            {
                byte[] theFileBytes;
                int theTotalByteLength;
                // read the image
                using (FileStream fileStream = new FileStream(theFileName, FileMode.Open, FileAccess.Read))
                {
                    theTotalByteLength = (int)fileStream.Length;
                    theFileBytes = new byte[theTotalByteLength];
                    fileStream.Read(theFileBytes, 0, theTotalByteLength);
                }

                return theFileBytes;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region File IO (Conversions)
        /// <summary>
        /// Converts byte to UInt16.
        /// </summary>
        public static UInt16[] ByteToUshort(byte[] data, int theHeaderBytes)
        {
            UInt16[] theData;
            int theTotalByteLength = data.Length;

            try
            {
                int theImageLength = (theTotalByteLength - theHeaderBytes) / sizeof(UInt16);

                theData = new UInt16[theImageLength];
                // have to close memorystream otherwise next read will give System.IO.IOException
                using (MemoryStream theMemoryStream = new MemoryStream(data))
                {
                    using (BinaryReader theReader = new BinaryReader(theMemoryStream))
                    {
                        theReader.ReadBytes(theHeaderBytes);
                        for (int j = 0; j < theImageLength; j++) theData[j] = theReader.ReadUInt16();
                    }
                }
                return theData;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts IntPtr to UInt16[]. Assume destination IntPtr has enough allocated space.
        /// </summary>
        public static UInt16[] IntPtrToUshort(IntPtr inData, int inLength)
        {
            Int16[] SourceArr = new Int16[inLength];
            UInt16[] DesArr = new UInt16[inLength];

            Marshal.Copy(inData, SourceArr, 0, inLength);
            Buffer.BlockCopy(SourceArr, 0, DesArr, 0, 2 * inLength); //Since we know each Int16 = 2 byte = UInt16
            return DesArr;
        }

        /// <summary>
        /// Copies UInt16[] to IntPtr.
        /// </summary>
        public static void UshortToIntPtr(UInt16[] inData, ref IntPtr outAllocatedIntPtr)
        {
            Int32 inLength = inData.Length;

            Int16[] SourceArr = new Int16[inLength];

            Buffer.BlockCopy(inData, 0, SourceArr, 0, 2 * inLength); //Since we know each Int16 = 2 byte = UInt16

            Marshal.Copy(SourceArr, 0, outAllocatedIntPtr, inData.Length);
        }
        #endregion

        /// <summary>
        /// Assumes that Marshalled inputData is always UInt16[]. 
        /// Takes a pointer, dumps bytes to headerfile and the rest to an array.
        /// </summary>
        public static void IntPtrToBinaryFile(IntPtr theImagePtr, string filename, int SensorSize, int HeaderBytes)
        {
            // must delete existing file before writing new file. Otherwise, side effects after writing to an existing file!
            if (File.Exists(filename))
            {
                File.Delete(filename);
                Thread.Sleep(100); // try to give OS some time to delete
            }
            UshortToBinaryFile(IntPtrToUshort(theImagePtr, SensorSize), filename, SensorSize, HeaderBytes);
        }

        /// <summary>
        /// Writes a zeroed header of HeaderBytes followed by SensorSize UInt16 values.
        /// </summary>
        public static void UshortToBinaryFile(UInt16[] theImage, string filename, int SensorSize, int HeaderBytes)
        {
            // must delete existing file before writing new file. Otherwise, side effects after writing to an existing file!
            if (File.Exists(filename))
            {
                File.Delete(filename);
                Thread.Sleep(100); // try to give OS some time to delete
            }

            byte[] headerDummy = new byte[HeaderBytes];
            for (int i = 0; i < HeaderBytes; i++) headerDummy[i] = 0;
            using (BinaryWriter writer = new BinaryWriter(File.Open(filename, FileMode.Create)))
            {
                writer.Write(headerDummy);
                for (int i = 0; i < SensorSize; i++)
                    writer.Write(theImage[i]);
            }
        }

        /// <summary>
        /// Writes a zeroed header of HeaderBytes followed by SensorSize Int16 values.
        /// </summary>
        public static void ShortToBinaryFile(Int16[] theImage, string filename, int SensorSize, int HeaderBytes)
        {
            // must delete existing file before writing new file. Otherwise, side effects after writing to an existing file!
            if (File.Exists(filename))
            {
                File.Delete(filename);
                Thread.Sleep(100); // try to give OS some time to delete
            }

            byte[] headerDummy = new byte[HeaderBytes];
            for (int i = 0; i < HeaderBytes; i++) headerDummy[i] = 0;
            using (BinaryWriter writer = new BinaryWriter(File.Open(filename, FileMode.Create)))
            {
                writer.Write(headerDummy);
                for (int i = 0; i < SensorSize; i++)
                    writer.Write(theImage[i]);
            }
        }

        /// <summary>
        /// Four bytes per value, matching the layout RawToUint reads.
        /// </summary>
        public static void UintToBinaryFile(uint[] theImage, string filename, int SensorSize, int HeaderBytes)
        {
            // must delete existing file before writing new file. Otherwise, side effects after writing to an existing file!
            if (File.Exists(filename))
            {
                File.Delete(filename);
                Thread.Sleep(100); // try to give OS some time to delete
            }

            byte[] headerDummy = new byte[HeaderBytes];
            for (int i = 0; i < HeaderBytes; i++) headerDummy[i] = 0;
            using (BinaryWriter writer = new BinaryWriter(File.Open(filename, FileMode.Create)))
            {
                writer.Write(headerDummy);
                for (int i = 0; i < SensorSize; i++)
                    writer.Write(theImage[i]);
            }
        }

        /// <summary>
        /// Converts a byte array to a string, stopping at first \0
        /// </summary>
        public static string ByteToString(byte[] bytes)
        {
            char[] theArray = System.Text.Encoding.Default.GetString(bytes).ToCharArray();
            int theByteLength = 0;
            foreach (char theChar in theArray)
            {
                if (theChar.ToString() == "\0") break; // needed because byte 0 is actually the string terminator character
                theByteLength++;
            }
            char[] theNewArray = new char[theByteLength];
            for (int i = 0; i < theByteLength; i++) theNewArray[i] = theArray[i];
            return new string(theNewArray);
        }

        /// <summary>
        /// Converts a string into a byte array.
        /// This method pads 0 to length (but doesn't truncate to allow large folder name)
        /// </summary>
        public static byte[] StringToByte(string str, int length = -1)
        {
            byte[] newByte = System.Text.Encoding.UTF8.GetBytes(str);
            int byteLength = newByte.Length;

            if (length > byteLength)
            {
                byte[] tempByte = new byte[length];

                for (int i = 0; i < byteLength; i++)
                    tempByte[i] = newByte[i];

                return tempByte;
            }

            return newByte;
        }
    }
}
