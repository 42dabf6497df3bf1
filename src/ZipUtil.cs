/*
 * Extracts every entry of an in-memory zip under dir, creating folders and overwriting files of
 * the same name. After each entry it reports the share done, e.g. 0.25, 0.5, 0.75 and 1.0 for four
 * entries; entries that are neither folder nor file are counted but not written. Any exception is
 * logged with the folder and returns false, and files already written stay on disk.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

// Unpacks a zip held in memory; runs on a worker thread, so it touches no engine object.
public static class ZipUtil
{
    public static bool unApk(byte[] zip, string dir, Action<double> progress)
    {
        try
        {
            using (var zf = new ZipFile(new MemoryStream(zip)))
            {
                long i = 0;
                foreach (ZipEntry entry in zf)
                {
                    string path = Path.Combine(dir, entry.Name);
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(path);
                    }
                    else if (entry.IsFile)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        using (var input = zf.GetInputStream(entry))
                        using (var output = File.Create(path))
                        {
                            input.CopyTo(output);
                        }
                    }
                    progress?.Invoke((double)++i / zf.Count);
                }
            }
            return true;
        }
        catch (Exception e)
        {
            _l.e("unApk error:" + dir);
            _l.e(e);
            return false;
        }
    }
}
