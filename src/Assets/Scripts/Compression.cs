/*
 * Compresses and decompresses raw Deflate data in memory. Failures are logged and turned into a
 * null result, so nothing throws to the caller. Output from CompressToByte can be read back by
 * DecompressToByte, or by DecompressToString when the original bytes were text. Null input gives
 * null from the byte methods and an empty string from DecompressToString.
 */
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace Assets.Scripts
{
    public static class Compression
    {
        public static byte[] CompressToByte(byte[] data)
        {
            byte[] compressed = null;
            if (data != null)
            {
                try
                {
                    MemoryStream ms = new MemoryStream();
                    // The final true leaves ms open after the deflate stream is disposed, so its
                    // bytes can still be read.
                    using (DeflateStream stream = new DeflateStream(ms, System.IO.Compression.CompressionLevel.Optimal, true))
                    {
                        stream.Write(data, 0, data.Length);
                        // Closing flushes the last compressed block into ms. Reading ms before
                        // this would return truncated data.
                        stream.Close();
                        compressed = ms.ToArray();
                    }
                }
                catch (System.Exception ex)
                {
                    LogHandler.LogError(string.Format("CompressToByte failed {0}", ex));
                }
            }
            return compressed;
        }

        public static byte[] DecompressToByte(byte[] data)
        {
            if (data == null)
                return null;
            byte[] decompressed = null;
            try
            {
                System.IO.MemoryStream inMs = new System.IO.MemoryStream(data);
                System.IO.MemoryStream outMs = new System.IO.MemoryStream();
                // This stream does not set leaveOpen, so disposing it also closes inMs. outMs is
                // separate and can still be read.
                using (System.IO.Compression.DeflateStream stream = new DeflateStream(inMs, CompressionMode.Decompress))
                {
                    stream.CopyTo(outMs);
                    stream.Close();
                    outMs.Seek(0, SeekOrigin.Begin);
                    decompressed = outMs.ToArray();
                }
            }
            catch (System.Exception ex)
            {
                LogHandler.LogError(string.Format("DecompressToByte failed {0}", ex));
                decompressed = null;
            }
            return decompressed;

        }

        /// <summary>
        /// Decompress a byte array to a string
        /// </summary>
        public static string DecompressToString(byte[] data, int index, int dataSize)
        {
            // Null data or a size of 0 or below returns this empty string. A failed decode returns
            // null instead.
            string value = string.Empty;
            if (data != null && dataSize > 0)
            {
                try
                {
                    // Only the slice from index for dataSize bytes is decoded. For example, index
                    // 4 and dataSize 100 covers bytes 4 to 103. A slice outside the array throws,
                    // and the catch returns null.
                    using (MemoryStream stream = new MemoryStream(data, index, dataSize))
                    {
                        using (DeflateStream deflate = new DeflateStream(stream, CompressionMode.Decompress, true))
                        {
                            using (StreamReader reader = new StreamReader(deflate))
                            {
                                value = reader.ReadToEnd();
                                deflate.Close();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    LogHandler.LogWarning(string.Format("DecompressToString failed {0}", ex));
                    value = null;
                }
            }
            return value;
        }
    }
}
