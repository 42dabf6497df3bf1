/*
 * Downloads a queue of resource zips in order and unpacks each into the writable path. ready
 * empties the queue and addResFile appends; download runs a coroutine on GameMgr over a copy, so
 * later ready or addResFile calls leave a running pass alone. Each file is downloaded to temp.zip,
 * read and deleted, CRC-checked, unzipped and reported as SINGLE_HANDLED; the first failure
 * reports its error event and ends the pass without FINISHED.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class DownloadMgr
{
    private static DownloadMgr s_instance;
    public static DownloadMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new DownloadMgr();
            }
            return s_instance;
        }
    }

    private List<ResCfgData> files = new List<ResCfgData>();

    public static void Dispose()
    {
        // Drops the singleton; the next Instance access builds a new one with an empty queue.
        s_instance = null;
    }

    public void ready()
    {
        files.Clear();
    }

    public void addResFile(string url, string name, int size, long crc, int isCfg)
    {
        files.Add(new ResCfgData { url = url, name = name, size = size, crc = crc, isCfg = isCfg });
    }

    public void download(Action<ResCfgData, int, DownloadEventType, float> handler)
    {
        GameMgr.Instance.StartCoroutine(Run(new List<ResCfgData>(files), handler));
    }

    private IEnumerator Run(List<ResCfgData> list, Action<ResCfgData, int, DownloadEventType, float> handler)
    {
        string path = FileUtils.Instance.WritablePath + "temp.zip";
        for (int i = 0; i < list.Count; i++)
        {
            ResCfgData cfg = list[i];
            // Per-iteration copy captured by the progress lambda, so each callback reports its own
            // file's index.
            int index = i;
            bool ok = false;
            _l.l("download res {0} from {1}", cfg.name, cfg.url);
            yield return FileUtils.Instance.DownloadFile(60, cfg.url, path,
                pro => handler(cfg, index, DownloadEventType.DOWNLOAD_PROGEESS, pro / 100f), ret => ok = ret);
            if (!ok)
            {
                handler(cfg, i, DownloadEventType.DOWNLOAD_ERROR, 0);
                yield break;
            }
            handler(cfg, i, DownloadEventType.DOWNLOAD_FINISHED, 1);
            handler(cfg, i, DownloadEventType.VERIFY_CRC, 1);
            byte[] bytes = FileUtils.Instance.GetBytesFromFile(path);
            // The temp file is removed before the CRC check, whatever its result, and the next
            // file reuses the same path.
            FileUtils.Instance.DelFile(path);
            if (CrcUtil.Crc32(bytes) != cfg.crc)
            {
                handler(cfg, i, DownloadEventType.CRC_ERROR, 0);
                yield break;
            }
            handler(cfg, i, DownloadEventType.UNZIP, 0);
            if (!ZipUtil.unApk(bytes, FileUtils.Instance.WritablePath, pro => { }))
            {
                handler(cfg, i, DownloadEventType.UNZIP_ERROR, 0);
                yield break;
            }
            handler(cfg, i, DownloadEventType.SINGLE_HANDLED, 1);
        }
        // A null cfg with the file count as index, e.g. 3 for three files; an empty queue yields
        // only this event.
        handler(null, list.Count, DownloadEventType.FINISHED, 1);
    }
}
