using System.IO;
using System.IO.Compression;

/// <summary>
/// zlib inflate of the packed logic assemblies.
/// </summary>
public static class DataDeflate
{
    /// <summary>
    /// Inflates srcLen bytes of src into dst and returns the inflated length, or -1 on bad data or
    /// when dst is too small.
    /// </summary>
    public static int Inflate(byte[] src, int srcLen, byte[] dst, int dstLen)
    {
        try
        {
            using (ZLibStream z = new ZLibStream(new MemoryStream(src, 0, srcLen), CompressionMode.Decompress))
            {
                int len = 0, n;
                while (len < dstLen && (n = z.Read(dst, len, dstLen - len)) > 0)
                {
                    len += n;
                }
                if (len == dstLen && z.ReadByte() != -1)
                {
                    return -1;
                }
                return len;
            }
        }
        catch (InvalidDataException)
        {
            return -1;
        }
    }
}
