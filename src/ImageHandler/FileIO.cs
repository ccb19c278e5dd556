/*
 * Reads and writes detector images and settings. IniFile reads and writes INI keys through the
 * Win32 profile-string calls. TifHandler loads 16-bit unsigned TIFFs into a flat row-major ushort
 * array and saves such arrays as uncompressed TIFF. It reverses row order both ways, so index 0 in
 * memory is the top-left pixel. Its static helpers flip and rotate the same layout, and the
 * delegates give the signatures for status messages and image frames.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using FreeImageAPI;
using System.Threading.Tasks;

namespace ImageHandler {
    public delegate void DStatusCallback(string inMessageID, object inMessageContent);
    public delegate void DImageCallback(int inWidth, int inHeight, int inDPIx, int inDPIy, ushort[] inData, bool emptyOnly);

    public class IniFile
    {
        private string FilePath; //path to IniFile
        
        [DllImport("kernel32")]
        public static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Maximum characters read for one value; GetPrivateProfileString truncates longer values
        /// to fit.
        /// </summary>
        private int DefaultIniValueLength = 0x104;  // 260

        /// <summary>
        /// Constructs an INIFile Class.
        /// </summary>
        /// <param name="inFilePath">Path to the ini file.</param>
        public IniFile(string inFilePath) // PATH & FILENAME
        {
            FilePath = inFilePath;
        }

        public void WriteIniValue(string inSection, string inKey, string inValue)
        {
            WritePrivateProfileString(inSection, inKey, inValue, FilePath);
        }

        public string ReadIniValue(string inSection, string inKey, string defaultValue)
        {
            StringBuilder SB = new StringBuilder(DefaultIniValueLength);
            // When the section or key is absent, the Win32 call copies defaultValue into the
            // buffer, so the caller receives it.
            GetPrivateProfileString(inSection, inKey, defaultValue, SB, DefaultIniValueLength, FilePath);
            return SB.ToString();
        }

        public override string ToString()
        {
            return FilePath;
        }
    }

    public class TifHandler {
        public struct ImageData {
            public ushort[] Data;
            public int xSize, ySize, DPIx, DPIy;
        }
        
        public TifHandler() { }

        #region Flip and Rotate
        /// <summary>
        /// Row y of the result comes from source row inHeight-1-y; with 4 rows, row 0 comes from
        /// row 3. Each output element is written by exactly one iteration, so the nested parallel
        /// loops never overlap.
        /// </summary>
        public static T[] FlipVertical<T>(T[] inSource, int inWidth, int inHeight) {
            T[] outData = new T[inSource.Length];
            Parallel.For(0, inHeight, (y) => {
                int offsetDest = y * inWidth, offsetSource = (inHeight - (y + 1)) * inWidth;
                Parallel.For(0, inWidth, (x) => {
                    outData[offsetDest + x] = inSource[offsetSource + x];
                });
            });
            return outData;
        }

        public static T[] FlipHorizontal<T>(T[] inSource, int inWidth, int inHeight) {
            T[] outData = new T[inSource.Length];
            Parallel.For(0, inHeight, (y) => {
                // offsetSource points one past the row's end, so x = 0 reads the row's last pixel
                // and x = inWidth-1 reads its first.
                int offsetDest = y * inWidth, offsetSource = offsetDest + inWidth;
                Parallel.For(0, inWidth, (x) => {
                    outData[offsetDest + x] = inSource[offsetSource - (x + 1)];
                });
            });
            return outData;
        }
        // This code was written for 90 deg rotaions when the axis are mirrored from a standard rotation axis.
        public static T[] RotateLeft<T>(T[] inSource, int inWidth, int inHeight) {
            T[] theResult = new T[inSource.Length];
            Parallel.For(0, inHeight, (y) => {
                int offsetSource = y * inWidth;
                Parallel.For(0, inWidth, (x) => {
                    // Source pixel (x, y) goes to row inWidth-1-x, column y of an image inHeight
                    // wide. With width 3 and height 2, pixel (0,0) lands at index 4, the start of
                    // the bottom row, which is a counterclockwise turn.
                    theResult[y + (inWidth - (x + 1)) * inHeight] = inSource[offsetSource + x];
                });
            });
            return theResult;
        }

        public static T[] RotateRight<T>(T[] inSource, int inWidth, int inHeight) {
            T[] theResult = new T[inSource.Length];
            Parallel.For(0, inHeight, (y) => {
                int offsetSource = y * inWidth;
                int offsetDest = (inHeight - (y + 1));
                Parallel.For(0, inWidth, (x) => {
                    // Source pixel (x, y) goes to row x, column inHeight-1-y. With width 3 and
                    // height 2, pixel (0,0) lands at index 1, the top-right corner, which is a
                    // clockwise turn.
                    theResult[offsetDest + x * inHeight] = inSource[offsetSource + x];
                });
            });
            return theResult;
        }
        #endregion

        #region Tiff
        /// <summary>
        /// Returns null if the file is missing, the pixels are not 16-bit unsigned, or loading
        /// throws. The size parameters are set on success, but the DPI parameters change only when
        /// the file stores a positive resolution, so callers should preset them.
        /// </summary>
        public ushort[] ReadTif(string inFileName, ref int inXSize, ref int inYSize, ref int inDPIx, ref int inDPIy)
        {
            try{
                if (!File.Exists(inFileName)) return null; // guard condition.

                FREE_IMAGE_LOAD_FLAGS flags = FREE_IMAGE_LOAD_FLAGS.DEFAULT;
                FreeImageBitmap bitmap = new FreeImageBitmap(inFileName, flags);
                inXSize = bitmap.Width; inYSize = bitmap.Height;
                int iStart = 0, iEnd = inYSize;  // starting and ending rows

                ushort[] tempData = new ushort[inYSize * inXSize];
                if (bitmap.ImageType == FREE_IMAGE_TYPE.FIT_UINT16) {  // Makes sure the image is stored as 16-bit unsigned.
                    for (int y = iStart; y < iEnd; ++y) {
                        Buffer.BlockCopy(((MemoryArray<ushort>)bitmap.GetScanline<ushort>(y)).Data, 0, tempData, (y - iStart) * inXSize * sizeof(ushort), inXSize * sizeof(ushort));
                    }
                } else {
                    return null;
                }
                // A meter is 39.3700787 inches; for example, 5669 pixels per meter gives 143.99,
                // truncated to 143 DPI.
                if (bitmap.InfoHeader.biXPelsPerMeter > 0) inDPIx = (int)(bitmap.InfoHeader.biXPelsPerMeter / 39.3700787);  // CONVERT FROM PIXELSperMeter TO DPI
                if (bitmap.InfoHeader.biYPelsPerMeter > 0) inDPIy = (int)(bitmap.InfoHeader.biYPelsPerMeter / 39.3700787);

                // FreeImage numbers scanlines from the bottom, so the copied rows are reversed to
                // put the top row first.
                tempData = FlipVertical<ushort>(tempData, inXSize, inYSize);
                bitmap.Dispose(); bitmap = null;
                GC.Collect(); GC.WaitForPendingFinalizers();

                return tempData;
            } catch {
                return null;
            }
        }

        public void SaveTif(ushort[] inData, int inXSize, int inYSize, string FilePath) {
            string directoryname = Path.GetDirectoryName(FilePath);
            if (!Directory.Exists(directoryname))
                Directory.CreateDirectory(directoryname);

            FreeImageBitmap ThisImage = new FreeImageBitmap(inXSize, inYSize, FREE_IMAGE_TYPE.FIT_UINT16);
            ushort[] copy = null;
            int h = inYSize - 1; Scanline<ushort> ThisScanline;
            // y walks the input from its last row while yy fills scanlines from 0, the bottom.
            // Input row 0 therefore ends up at the top of the saved file, matching what ReadTif
            // expects.
            for (int y = h, yy = 0; y > -1; --y) {   // must flip image upsidedown...
                ThisScanline = ThisImage.GetScanline<ushort>(yy++);
                copy = ThisScanline.Data;
                Buffer.BlockCopy(inData, y * inXSize * sizeof(ushort), copy, 0, inXSize * sizeof(ushort));
                // Assigning Data writes the filled buffer back into the bitmap's scanline.
                ThisScanline.Data = copy;
            }
            ThisImage.Save(FilePath, FREE_IMAGE_FORMAT.FIF_TIFF, FREE_IMAGE_SAVE_FLAGS.TIFF_NONE); // uncompressed TIFF
            ThisImage.Dispose();
            ThisImage = null;
        }
        #endregion
    }
}
