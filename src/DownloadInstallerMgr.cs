/*
 * Downloads one installer package and checks its CRC-32. downloadRes only stores the target and
 * handler; start clears isDownLoadFinished and runs a coroutine on GameMgr that writes temp.apk in
 * the writable path. The handler sees progress, then DOWNLOAD_ERROR, or DOWNLOAD_FINISHED,
 * VERIFY_CRC and finally FINISHED or CRC_ERROR; the file stays on disk.
 */
using System;
using System.Collections;

public class DownloadInstallerMgr
{
    private static DownloadInstallerMgr s_instance;
    public static DownloadInstallerMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new DownloadInstallerMgr();
            }
            return s_instance;
        }
    }

    public bool isDownLoadFinished = true;
    private ResCfgData cfg;
    private Action<ResCfgData, DownloadEventType, float, long> handler;

    public void downloadRes(string url, string name, int size, long crc, Action<ResCfgData, DownloadEventType, float, long> handler)
    {
        cfg = new ResCfgData { url = url, name = name, size = size, crc = crc };
        this.handler = handler;
    }

    public void start()
    {
        isDownLoadFinished = false;
        GameMgr.Instance.StartCoroutine(Run());
    }

    private IEnumerator Run()
    {
        string path = FileUtils.Instance.WritablePath + "temp.apk";
        bool ok = false;
        _l.l("download installer {0} from {1}", cfg.name, cfg.url);
        yield return FileUtils.Instance.DownloadFile(600, cfg.url, path,
            pro => handler(cfg, DownloadEventType.DOWNLOAD_PROGEESS, pro / 100f, (long)cfg.size * pro / 100), ret => ok = ret);
        isDownLoadFinished = true;
        if (!ok)
        {
            handler(cfg, DownloadEventType.DOWNLOAD_ERROR, 0, 0);
            yield break;
        }
        handler(cfg, DownloadEventType.DOWNLOAD_FINISHED, 1, cfg.size);
        handler(cfg, DownloadEventType.VERIFY_CRC, 1, cfg.size);
        bool crcOk = CrcUtil.Crc32File(path) == cfg.crc;
        handler(cfg, crcOk ? DownloadEventType.FINISHED : DownloadEventType.CRC_ERROR, 1, cfg.size);
    }
}
