/*
 * Reads a whole file into a byte array, and writes one out, creating or overwriting the file.
 */
using System.IO;

namespace Utility
{
    public static class StreamUtil
    {
        public static byte[] WriteFileToByte(string path)
        {
            return File.ReadAllBytes(path);
        }

        public static void WriteByteToFile(byte[] data, string path)
        {
            File.WriteAllBytes(path, data);
        }
    }
}
