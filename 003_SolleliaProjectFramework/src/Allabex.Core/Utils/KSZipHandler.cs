/*
 * Compresses a byte array into gzip format and restores it again, using in-memory streams only.
 * Compress and Decompress are inverses, so bytes passed through both come back unchanged.
 */
using System.IO;
using System.IO.Compression;

namespace Allabex.Core.Utils
{
    /// <summary>
    /// Сжатие передаваемых данных (gzip).
    /// </summary>
    public static class KSZipHandler
    {
        /// <summary>
        /// Сжимает данные.
        /// </summary>
        public static byte[] Compress(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                {
                    zip.Write(data, 0, data.Length);
                }
                // ToArray runs only after the gzip stream is disposed, because disposing writes
                // the final block and trailer. ToArray still works on the closed MemoryStream.
                return output.ToArray();
            }
        }

        /// <summary>
        /// Распаковывает данные.
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                zip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
