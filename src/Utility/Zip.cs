using System.IO;

namespace BriraFen.Lbw.Database.Utility {

    /// <summary>
    /// Packed form is a 4-byte original length followed by gzip data, e.g. 10 input bytes give a
    /// header holding 10.
    /// </summary>
    public static class Zip {
        public static byte[] Compress(byte[] list) {
            using (MemoryStream mso = new MemoryStream()) {
                // leaveOpen is true so mso can still be read after the gzip stream is closed.
                using (System.IO.Compression.GZipStream gs = new System.IO.Compression.GZipStream(mso, System.IO.Compression.CompressionMode.Compress, true)) {
                    gs.Write(list, 0, list.Length);
                    // Closing flushes the gzip trailer into mso; reading earlier would give
                    // incomplete data.
                    gs.Close();
                    mso.Position = 0;
                    using (MemoryStream ms = new MemoryStream()) {
                        byte[] list1 = new byte[mso.Length];
                        mso.Read(list1, 0, list1.Length);
                        byte[] tmp = new byte[list1.Length + 4];
                        System.Buffer.BlockCopy(list1, 0, tmp, 4, list1.Length);
                        // Header uses BitConverter byte order, so Decompress must run with the
                        // same byte order.
                        System.Buffer.BlockCopy(System.BitConverter.GetBytes(list.Length), 0, tmp, 0, 4);
                        return tmp;
                    }
                }
            }
        }

        public static byte[] Decompress(byte[] list) {
            int v_length = 0;
            byte[] list1 = null;
            // Empty input yields an empty array instead of reading a header.
            if (list.Length > 0) {
                v_length = System.BitConverter.ToInt32(list, 0);
                using (MemoryStream mso = new MemoryStream()) {
                    mso.Write(list, 4, list.Length - 4);
                    // Output size comes only from the stored length header.
                    list1 = new byte[v_length];
                    mso.Position = 0;
                    using (System.IO.Compression.GZipStream gs = new System.IO.Compression.GZipStream(mso, System.IO.Compression.CompressionMode.Decompress)) {
                        // A read may return fewer bytes than asked for, so it repeats until the
                        // output is full or the data ends.
                        int offset = 0;
                        int count;
                        while (offset < list1.Length && (count = gs.Read(list1, offset, list1.Length - offset)) > 0) {
                            offset += count;
                        }
                    }
                }
            } else {
                list1 = new byte[0];
            }
            return list1;
        }

        public static byte[] String2Byte(string compressed_base64) {
            byte[] compressed = System.Convert.FromBase64String(compressed_base64);
            byte[] stream = Decompress(compressed);
            return stream;
        }

        public static string ByteToString(byte[] stream) {
            byte[] list = Compress(stream);
            string compressed_base64 = System.Convert.ToBase64String(list);
            return compressed_base64;
        }
    }
}
