/*
 * Packs a byte array as a 4-byte length prefix followed by GZip data and unpacks it again, with
 * Base64 wrappers for text. Compress stores the original length ahead of the compressed bytes.
 * Decompress reads that prefix to size its output before inflating the rest.
 */
using System.IO;
using System.IO.Compression;

namespace BriraFen.Lbw.Database.Utility {

    public static class Zip {
        public static byte[] Compress(byte[] data) {
            using (MemoryStream mso = new MemoryStream()) {
                // Passing true leaves mso open after gs.Close, so the stream can still be read
                // once closing has flushed the GZip trailer into it.
                using (GZipStream gs = new GZipStream(mso, CompressionMode.Compress, true)) {
                    gs.Write(data, 0, data.Length);
                    gs.Close();
                    mso.Position = 0;
                    byte[] compressed = new byte[mso.Length];
                    mso.Read(compressed, 0, compressed.Length);
                    // For example, 1000 input bytes that compress to 30 give a 34-byte result
                    // whose first four bytes encode 1000.
                    byte[] packed = new byte[compressed.Length + 4];
                    System.Buffer.BlockCopy(compressed, 0, packed, 4, compressed.Length);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(data.Length), 0, packed, 0, 4);
                    return packed;
                }
            }
        }

        public static byte[] Decompress(byte[] packed) {
            int length = 0;
            byte[] data = null;
            if (packed.Length > 0) {
                // Reads the length prefix that Compress wrote with BitConverter.GetBytes.
                length = System.BitConverter.ToInt32(packed, 0);
                using (MemoryStream mso = new MemoryStream()) {
                    mso.Write(packed, 4, packed.Length - 4);
                    data = new byte[length];
                    mso.Position = 0;
                    using (GZipStream gs = new GZipStream(mso, CompressionMode.Decompress)) {
                        // A read may return fewer bytes than asked for, so it repeats until the
                        // output is full or the data ends.
                        int offset = 0;
                        int count;
                        while (offset < data.Length && (count = gs.Read(data, offset, data.Length - offset)) > 0) {
                            offset += count;
                        }
                    }
                }
            } else {
                data = new byte[0];
            }
            return data;
        }

        /// <summary>
        /// Reverses ByteToString by decoding the Base64 text and then unpacking the bytes.
        /// </summary>
        public static byte[] String2Byte(string compressed_base64) {
            byte[] compressed = System.Convert.FromBase64String(compressed_base64);
            return Decompress(compressed);
        }

        public static string ByteToString(byte[] data) {
            return System.Convert.ToBase64String(Compress(data));
        }
    }
}
