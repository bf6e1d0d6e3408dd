using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using CLIPLib.Format;
using Google.Protobuf;

namespace CLIPLib
{
    /// <summary>
    /// Reads and writes the encrypted label and mask files, and turns mask images into label buffers.
    /// </summary>
    public static class CLIPLib
    {
        /// <summary>
        /// Key and IV of the file format's AES encryption.
        /// </summary>
        private static readonly byte[] Key =
        {
            0x3A, 0x91, 0x5C, 0x07, 0xE2, 0x4F, 0xB8, 0x16, 0x6D, 0xC3, 0x29, 0x80, 0xF5, 0x1E, 0x72, 0xAB,
            0x44, 0x0D, 0x9F, 0x63, 0xD8, 0x25, 0xBE, 0x71, 0x0A, 0xE7, 0x5B, 0x92, 0x38, 0xC6, 0x1F, 0x84
        };

        private static readonly byte[] IV =
        {
            0x7E, 0x12, 0xA5, 0x3C, 0xD9, 0x60, 0x0B, 0xF4, 0x87, 0x2E, 0xC1, 0x58, 0x9A, 0x33, 0xE6, 0x4D
        };

        /// <summary>
        /// Writes the message to the path, encrypted.
        /// </summary>
        public static void EncryptFile(CLIPFormat format, string path)
        {
            using (var aes = Aes.Create())
            using (var file = File.Create(path))
            using (var crypto = new CryptoStream(file, aes.CreateEncryptor(Key, IV), CryptoStreamMode.Write))
            {
                format.WriteTo(crypto);
            }
        }

        /// <summary>
        /// Returns the decrypted message of the file at the path.
        /// </summary>
        public static Stream DecryptFile(string path)
        {
            var result = new MemoryStream();
            using (var aes = Aes.Create())
            using (var file = File.OpenRead(path))
            using (var crypto = new CryptoStream(file, aes.CreateDecryptor(Key, IV), CryptoStreamMode.Read))
            {
                crypto.CopyTo(result);
            }
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Returns the image as PNG bytes, or null for no image.
        /// </summary>
        public static byte[] ImageToByteArray(Image image)
        {
            if (image == null)
            {
                return null;
            }
            using (var ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Whether any pixel differs from the background value.
        /// </summary>
        public static bool CheckHasRegions(Bitmap image, int backGroundPixel)
        {
            return GetGreyLevels(image).Any(x => x != backGroundPixel);
        }

        /// <summary>
        /// One byte a pixel, stride = width: 255 where the pixel differs from the background, 0 elsewhere;
        /// and how many pixels differ.
        /// </summary>
        public static (IntPtr, int) GetLabelBuffer(Bitmap image, int backGroundPixel)
        {
            var levels = GetGreyLevels(image);
            return (ToBuffer(levels, x => x != backGroundPixel), levels.Count(x => x != backGroundPixel));
        }

        /// <summary>
        /// One label buffer for each distinct pixel value other than the background, keyed by that value.
        /// </summary>
        public static IReadOnlyDictionary<int, IntPtr> GetLabelBuffers(Bitmap image, int backGroundPixel)
        {
            var levels = GetGreyLevels(image);
            return levels.Where(x => x != backGroundPixel).Distinct()
                .ToDictionary(value => (int)value, value => ToBuffer(levels, x => x == value));
        }

        /// <summary>
        /// The grey level of each pixel, row by row.
        /// </summary>
        private static byte[] GetGreyLevels(Bitmap image)
        {
            var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly,
                PixelFormat.Format32bppArgb);
            var argb = new byte[data.Stride * image.Height];
            Marshal.Copy(data.Scan0, argb, 0, argb.Length);
            image.UnlockBits(data);

            var levels = new byte[image.Width * image.Height];
            for (var y = 0; y < image.Height; y++)
            {
                for (var x = 0; x < image.Width; x++)
                {
                    var i = y * data.Stride + x * 4;
                    // BGRA order; the luma of a grey pixel is its value.
                    levels[y * image.Width + x] = (byte)((argb[i + 2] * 299 + argb[i + 1] * 587 + argb[i] * 114 + 500) / 1000);
                }
            }
            return levels;
        }

        private static IntPtr ToBuffer(byte[] levels, Func<byte, bool> isLabel)
        {
            var buffer = Marshal.AllocHGlobal(levels.Length);
            Marshal.Copy(levels.Select(x => isLabel(x) ? (byte)255 : (byte)0).ToArray(), 0, buffer, levels.Length);
            return buffer;
        }

        internal static byte[] Serialize(object format)
        {
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, format);
                return ms.ToArray();
            }
        }

        internal static T Deserialize<T>(byte[] item)
        {
            using (var ms = new MemoryStream(item))
            {
                return (T)new BinaryFormatter { Binder = FormatBinder }.Deserialize(ms);
            }
        }

        /// <summary>
        /// Lets the formatter create only the types that the label and mask formats hold.
        /// </summary>
        internal static readonly SerializationBinder FormatBinder = new AllowedTypesBinder();

        private sealed class AllowedTypesBinder : SerializationBinder
        {
            private static readonly Type[] Generics = { typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), typeof(ReadOnlyCollection<>) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Unexpected type in the file: " + typeName);
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type == EqualityComparer<string>.Default.GetType() || type == typeof(PointF) || type == typeof(string)
                    || type.IsPrimitive || type.Assembly == typeof(CLIPLib).Assembly)
                {
                    return true;
                }
                return type.IsGenericType && Generics.Contains(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
            }
        }

        /// <summary>
        /// The payload of the encrypted file at the path.
        /// </summary>
        internal static byte[] ReadLabelingInfo(string filePath)
        {
            using (var inputStream = DecryptFile(filePath))
            {
                return CLIPFormat.Parser.ParseFrom(inputStream).LabelingInfo.ToByteArray();
            }
        }
    }
}
