using System.IO;

// CRC-32 of bytes or of a file (-1 when the file is missing).
public static class CrcUtil
{
    public static long Crc32(byte[] data)
    {
        var crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
        crc.Update(data);
        return crc.Value;
    }

    public static long Crc32File(string path)
    {
        return File.Exists(path) ? Crc32(File.ReadAllBytes(path)) : -1;
    }
}
