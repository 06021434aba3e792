// Stand-in for Prime31's shared utilities (namespaces P31, P31.Utilities, P31.Utility). The game
// uses only the gzip helpers of P31.Utility, which decompress for real with .NET's GZipStream;
// from P31 and P31.Utilities it uses nothing, so they are only declared.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace P31
{
}

namespace P31.Utilities
{
}

namespace P31.Utility
{
    public static class GZipExtensions
    {
        public static byte[] GunZipBytes(this byte[] compressed)
        {
            using (MemoryStream input = new MemoryStream(compressed))
            {
                using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
                {
                    using (MemoryStream output = new MemoryStream())
                    {
                        gzip.CopyTo(output);
                        return output.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// The decompressed bytes read as UTF-8 text.
        /// </summary>
        public static string GunZip(this byte[] compressed)
        {
            return Encoding.UTF8.GetString(compressed.GunZipBytes());
        }
    }
}
