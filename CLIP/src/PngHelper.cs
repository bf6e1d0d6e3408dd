using System;
using System.IO;
using System.Text;
using ViDi2.Logging;
using ViDi2.Training.UI.ViewModels;

namespace CLIP
{
    internal static class PngHelper
    {
        /// <summary>
        /// Obtain the width and height of image (PNG) file. (For binary file)
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>(width, height) / (-1, -1) if not PNG or failed to obtain file size information.</returns>
        public static (int, int) GetImageSize(string filePath)
        {
            byte[] header = new byte[48];
            FileStream fileStream = null;
            BinaryReader binaryReader = null;
            int width = -1;
            int height = -1;

            try
            {
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                binaryReader = new BinaryReader(fileStream);

                binaryReader.Read(header, 0, 48);

                var sb = new StringBuilder();
                foreach (var b in header)
                    sb.Append(b.ToString("X2"));
                // The first eight bytes must match the PNG signature; a file shorter than that
                // leaves zeros in the buffer and fails this check.
                if (sb.ToString().StartsWith("89504E470D0A1A0A"))
                {
                    // 幅情報は16,17,18,19Byteに格納（6Byte目からスタート）
                    width = (header[18] << 8) + header[19];
                    // 高さ情報は20,21,22,23Byteに格納（6Byte目からスタート）
                    height = (header[22] << 8) + header[23];

                    binaryReader.Close();
                }
                // Returns (-1, -1) for any file without the PNG signature.
                return (width, height);
            }
            catch (Exception e)
            {
                // Any I/O failure, such as a missing or locked file, is logged and reported as
                // (-1, -1) instead of thrown.
                ViDiLogManager.GetLogger(typeof(DatabaseOverviewViewModelBase)).Error(e);
                return (-1, -1);
            }
            finally
            {
                fileStream?.Dispose();
                binaryReader?.Dispose();
            }
        }

        /// <summary>
        /// Determine the file as PNG and its colour type byte is zero (For binary file.)
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>True if file is PNG file with colour type zero, otherwise false.</returns>
        public static bool IsPngHeader(string filePath)
        {
            byte[] header = new byte[48];
            FileStream fileStream = null;
            BinaryReader binaryReader = null;
            try
            {
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                binaryReader = new BinaryReader(fileStream);
                binaryReader.Read(header, 0, 48);

                var sb = new StringBuilder();
                foreach (var b in header)
                    sb.Append(b.ToString("X2"));
                if (sb.ToString().StartsWith("89504E470D0A1A0A"))
                {
                    // Colour type byte of the IHDR chunk is zero.
                    if (header[25] == 0)
                    {
                        return true;
                    }
                    else
                    {
                        binaryReader.Close();
                        return false;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                // Read failures are logged and treated as not matching.
                ViDiLogManager.GetLogger(typeof(DatabaseOverviewViewModelBase)).Error(e);
                return false;
            }
            finally
            {
                fileStream?.Dispose();
                binaryReader?.Dispose();
            }
        }
    }
}
