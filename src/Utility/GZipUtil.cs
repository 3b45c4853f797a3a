/*
 * Compresses UTF-8 text to gzip bytes and expands gzip bytes back, entirely in memory.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Utility
{
    public static class GZipUtil
    {
        public static byte[] GZipCompressByte(string text)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    gzip.Write(data, 0, data.Length);
                }
                // Read after the inner using ends, because disposing the GZipStream flushes its
                // last block and footer; ToArray still works on the closed MemoryStream.
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                // Input without a valid gzip header makes this throw InvalidDataException.
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
