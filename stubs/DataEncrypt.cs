// Stand-in for the product's DataEncrypt. The product encrypts its packed logic assembly to hide it from
// readers; this project writes no decoder for that, so here the bytes are left unchanged and the packed
// files are plain zlib streams.
public class DataEncrypt
{
    public void DecryptHashTableData(ref byte[] data, uint seed) { }
}
