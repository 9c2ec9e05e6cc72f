/*
 * Reads an image from the clipboard as a byte array and tries three sources in a fixed order. The
 * first is the custom preview-image format, whose data is returned as stored. The second is an
 * image that also lists PNG, HTML Format or Format17, which is re-encoded as PNG through
 * BitmapSourceExtension. Otherwise it takes the raw DeviceIndependentBitmap stream and puts a
 * BITMAPFILEHEADER in front of it, so the result is laid out as a complete bitmap file.
 * FromByteArray and ToByteArray move structs to and from bytes through unmanaged memory, and
 * GetImage logs any failure and returns null.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Messenger.Commons.Extensions;

namespace Messenger.Commons.Utils
{
  
    public class ClipboardUtils
    {
        /// <summary>
        /// Custom clipboard format name; GetImage checks it first and also uses it as the key for
        /// the byte data.
        /// </summary>
        public const string NorvanixPreviewImageFormat = "zenvoza preview image";

        /// <summary>
        /// Returns null when any step throws, including a null data object reaching the DIB path;
        /// the exception is logged first.
        /// </summary>
        public static byte[] GetImage()
        {
            try
            {
                var dataObj = Clipboard.GetDataObject() as DataObject;

                if (IsZenvozaPreviewImage(dataObj))
                {
                    // The data is cast straight to byte[], so data of any other type under this
                    // format throws and is caught below.
                    return (byte[])dataObj?.GetData(NorvanixPreviewImageFormat);
                }

                // This check runs before the DIB path, so an image that also offers one of the
                // listed formats comes back PNG-encoded rather than as a bitmap file.
                if (IsAlphaForamt(dataObj))
                {
                    return BitmapSourceExtension.ToBytes(dataObj.GetImage(), ImageFormat.PNG);
                }

                return GetConvertedDibImageBytes(dataObj);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }

            return null;
        }

        public static bool IsZenvozaPreviewImage(DataObject dataObject)
        {
            if (dataObject == null)
            {
                return false;
            }

            var formats = dataObject.GetFormats();

            if (formats == null)
            {
                return false;
            }

            return formats.Contains(NorvanixPreviewImageFormat);
        }

        /// <summary>
        /// True only when the object holds an image and lists at least one of the three names; LINQ
        /// Contains compares them exactly and is case-sensitive.
        /// </summary>
        public static bool IsAlphaForamt(DataObject dataObject)
        {
            if (dataObject == null)
            {
                return false;
            }

            if (!dataObject.ContainsImage())
            {
                return false;
            }

            string[] alphaChannelContainFormat =
            {
                "PNG",
                "HTML Format",
                "Format17"
            };

            var formats = dataObject.GetFormats();

            var result = false;

            foreach (var format in alphaChannelContainFormat)
            {
                if (formats.Contains(format))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Field order follows the Win32 BITMAPINFOHEADER. Default sequential layout makes the
        /// struct 40 bytes, and those bytes are read from the start of the DIB stream.
        /// </summary>
        private struct BITMAPINFOHEADER
        {
            public Int32 biSize;
            public Int32 biWidth;
            public Int32 biHeight;
            public Int16 biPlanes;
            public Int16 biBitCount;
            public Int32 biCompression;
            public Int32 biSizeImage;
            public Int32 biXPelsPerMeter;
            public Int32 biYPelsPerMeter;
            public Int32 biClrUsed;
            public Int32 biClrImportant;
        }

        /// <summary>
        /// Pack = 2 keeps the 14-byte layout (2+4+2+2+4). With default packing, bfSize would align
        /// to offset 4 and the struct would grow to 16 bytes, which would shift every following
        /// byte of the file.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct BITMAPFILEHEADER
        {
            /// <summary>
            /// Written into bfType as the file-type signature a bitmap file starts with.
            /// </summary>
            public static readonly Int16 BM = 0x4d42;
            public Int16 bfType;
            public Int32 bfSize;
            public Int16 bfReserved1;
            public Int16 bfReserved2;
            public Int32 bfOffBits;
        }

        /// <summary>
        /// Returns null when the clipboard has no DeviceIndependentBitmap stream. Otherwise it
        /// returns 14 header bytes followed by the whole DIB unchanged (info header, color table or
        /// masks, then pixels).
        /// </summary>
        public static byte[] GetConvertedDibImageBytes(DataObject dataObject)
        {
            byte[] result = null;

            using (MemoryStream memoryStream = dataObject.GetData("DeviceIndependentBitmap") as MemoryStream)
            {
                if (memoryStream == null)
                {
                    return null;
                }

                byte[] bytes = new byte[memoryStream.Length];

                memoryStream.Read(bytes, 0, bytes.Length);

                // Only the first 40 bytes are decoded. A DIB shorter than that makes Marshal.Copy
                // throw inside FromByteArray, which logs the error and returns a zeroed header.
                BITMAPINFOHEADER bitMapInfoHeader = FromByteArray<BITMAPINFOHEADER>(bytes);

                int totalHeaderSize = Marshal.SizeOf(typeof(BITMAPFILEHEADER));
                int headerStructSize = bitMapInfoHeader.biSize;
                // Example: a 40-byte header with biSizeImage 30000 gives bfSize = 14 + 40 + 30000
                // = 30054.
                var bitMapFileSize = totalHeaderSize + bitMapInfoHeader.biSize + bitMapInfoHeader.biSizeImage;

                // bfOffBits points past both headers and any color table. For 8 bits per pixel
                // with biClrUsed 0 it is 14 + 40 + 256*4 = 1078; for 24 bits uncompressed it is 14
                // + 40 + 0 = 54.
                byte[] bitMapBytes = ToByteArray<BITMAPFILEHEADER>(
                    new BITMAPFILEHEADER()
                    {
                        bfType = BITMAPFILEHEADER.BM,
                        bfSize = bitMapFileSize,
                        bfReserved1 = 0,
                        bfReserved2 = 0,
                        bfOffBits = totalHeaderSize + headerStructSize + GetColorTableSize(bitMapInfoHeader)
                    });

                using (MemoryStream finalBitMapBytes = new MemoryStream())
                {
                    // Exactly the 14 header bytes go first, so every byte of the DIB sits 14
                    // further along, which bfOffBits already counts.
                    finalBitMapBytes.Write(bitMapBytes, 0, totalHeaderSize);
                    finalBitMapBytes.Write(bytes, 0, bytes.Length);

                    finalBitMapBytes.Seek(0, SeekOrigin.Begin);

                    result = finalBitMapBytes.ToArray();
                }
            }
            return result;
        }

        /// <summary>
        /// Gives the byte count between the info header and the pixels. That is biClrUsed entries
        /// of 4 bytes each, or 2^biBitCount entries when biClrUsed is 0 and the depth is 1 to 8.
        /// Example: 4 bits per pixel with biClrUsed 0 gives 16 colors, so 64 bytes.
        /// </summary>
        private static int GetColorTableSize(BITMAPINFOHEADER header)
        {
            int colors = header.biClrUsed;

            if (colors == 0 && header.biBitCount > 0 && header.biBitCount <= 8)
            {
                colors = 1 << header.biBitCount;
            }

            // The 12 extra bytes are added only for a 40-byte header with compression value 3;
            // headers of any other size add nothing here.
            int masks = (header.biSize == 40 && header.biCompression == 3) ? 12 : 0;

            return masks + (colors * 4);
        }

        /// <summary>
        /// Copies the first Marshal.SizeOf(T) bytes into unmanaged memory and marshals them into a
        /// T. On any failure it logs the error and returns default(T). The finally block frees the
        /// buffer on both paths.
        /// </summary>
        private static T FromByteArray<T>(byte[] bytes) where T : struct
        {
            IntPtr ptr = IntPtr.Zero;

            try
            {
                int size = Marshal.SizeOf(typeof(T));
                ptr = Marshal.AllocHGlobal(size);

                Marshal.Copy(bytes, 0, ptr, size);

                object obj = Marshal.PtrToStructure(ptr, typeof(T));

                return (T)obj;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return default(T);
        }

        /// <summary>
        /// Works in the opposite direction to FromByteArray and returns null on failure. A null
        /// result makes the Write in GetConvertedDibImageBytes throw, and GetImage then logs that
        /// exception.
        /// </summary>
        private static byte[] ToByteArray<T>(T obj) where T : struct
        {
            IntPtr ptr = IntPtr.Zero;

            try
            {
                int size = Marshal.SizeOf(typeof(T));
                ptr = Marshal.AllocHGlobal(size);

                Marshal.StructureToPtr(obj, ptr, true);

                byte[] bytes = new byte[size];

                Marshal.Copy(ptr, bytes, 0, size);

                return bytes;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return null;
        }
    }
}
