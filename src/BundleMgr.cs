/*
 * Loads Unity AssetBundles by name into a singleton cache and indexes the prefab, image and audio
 * paths inside each bundle, so that LoadPrefab, LoadSprite, LoadTexture2D and LoadAudioClip can
 * find an asset from its lowercased path. Bundles fetched at runtime are described by
 * DynamicResData records, which are kept in a JSON file in the writable path. LoadDynamicBundle
 * uses those records to check a local copy by CRC, downloads it with retries when needed, and then
 * loads it. Every real load goes through onLoadBundle, which marks names in flight in m_prebundles
 * so that concurrent requests wait instead of loading twice. In DESIGN run mode most methods
 * return at once, and the coroutines must be driven by a MonoBehaviour such as the one behind
 * GameMgr.StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using LitJson;
using UnityEngine;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

public class BundleMgr
{
    static BundleMgr s_instance;

    /// <summary>
    /// Loaded bundles keyed by the name callers use; a name is added only after its load succeeds,
    /// and the Load methods read only from here.
    /// </summary>
    Dictionary<string, AbObject> m_bundles = new Dictionary<string, AbObject>();
    /// <summary>
    /// Names whose load is in progress, each mapped to a handler; the mere presence of a key makes
    /// other onLoadBundle calls for that name wait.
    /// </summary>
    Dictionary<string, Action> m_prebundles = new Dictionary<string, Action>();
    /// <summary>
    /// Lowercase asset path to the name of the bundle that holds it, filled by onLoadBundle; the
    /// first bundle to register a path keeps it. The image and audio maps below follow the same
    /// rule.
    /// </summary>
    Dictionary<string, string> _prefabs = new Dictionary<string, string>();
    Dictionary<string, string> _images = new Dictionary<string, string>();
    Dictionary<string, string> _audioClips = new Dictionary<string, string>();
    /// <summary>
    /// Caches bundle name to file name, for example "ui/main" to the MD5 string of "ui_main" plus
    /// ".abc", so the hash is computed once per name.
    /// </summary>
    Dictionary<string, string> _abFileNames = new Dictionary<string, string>();

    /// <summary>
    /// Records keyed by ResName; LoadDynamicBundle looks them up by the hashed file name, so a
    /// record is found only when its ResName equals that name.
    /// </summary>
    public Dictionary<string, DynamicResData> dynamicResDatas = new Dictionary<string, DynamicResData>();

    private BundleMgr()
    {
        // Runs once per instance, so it runs again after Dispose when Instance builds a new
        // object.
        CEnc.SetKey(API.GetKey());
    }

    public static BundleMgr Instance
    {
        get
        {
            // Created lazily on first access; Dispose sets this back to null, so the next access
            // starts with empty maps.
            if (s_instance == null)
            {
                s_instance = new BundleMgr();
            }
            return s_instance;
        }
    }

    public IEnumerator LoadDynamicRes()
    {
        // onloadData is given a file URI built from the writable path, not a plain path.
        Uri p = new Uri(Path.Combine(FileUtils.Instance.WritablePath, "downloadRes.dat"));

        yield return FileUtils.Instance.onloadData(p.AbsoluteUri, txt =>
        {
            // An empty file leaves the current records untouched.
            if (_v.isEmpty(txt))
            {
                return;
            }

            List<DynamicResData> resData = JsonMapper.ToObject<List<DynamicResData> >(txt);
            if (_v.isNotEmpty(resData))
            {
                // Records are replaced only when the parsed list is non-empty; Dictionary.Add
                // throws if the file holds the same ResName twice.
                dynamicResDatas.Clear();
                foreach (var dynamicRes in resData)
                {
                    dynamicResDatas.Add(dynamicRes.ResName, dynamicRes);
                }
            }
        }, () =>
        {
            // Failure callback: dynamicResDatas keeps whatever it held before.
            _l.l("未发现动态资源文件：" + p.AbsoluteUri);
        });
        yield return new WaitForEndOfFrame();
    }

    public void PutDynamicRes(DynamicResData data)
    {
        // Inserts or overwrites in memory only; SaveDynamicRes must run for the change to reach
        // the file.
        dynamicResDatas[data.ResName] = data;
    }

    public void SaveDynamicRes()
    {
        List<DynamicResData> resData = new List<DynamicResData>();
        resData.AddRange(dynamicResDatas.Values);
        // Writes every record as one JSON list, the same shape LoadDynamicRes parses.
        string jsonStr = JsonMapper.ToJson(resData);
        // Built by plain concatenation, so WritablePath must end with a separator for this to name
        // the file LoadDynamicRes reads through Path.Combine.
        var saveFilePath = FileUtils.Instance.WritablePath + "downloadRes.dat";
        _l.l("Save DynamicRes:" + saveFilePath);
        FileUtils.Instance.WriteFile(saveFilePath, jsonStr);
    }

    public void PutAndSaveDynamicRes(DynamicResData data)
    {
        dynamicResDatas[data.ResName] = data;
        SaveDynamicRes();
    }

    public bool ContainsDynamicRes(string fileName)
    {
        return dynamicResDatas.ContainsKey(fileName);
    }

    public DynamicResData GetDynamicRes(string fileName)
    {
        // Absent names give null rather than throwing.
        if (dynamicResDatas.ContainsKey(fileName))
        {
            return dynamicResDatas[fileName];
        }
        else
        {
            return null;
        }
    }

    public IEnumerator LoadDynamicBundle(string assetBundleName, Action<int, int> processHandler)
    {
        // 0 error, 1 process, 2 success
        _l.l("LoadDynamicBundle:{0}", assetBundleName);
        // DESIGN mode or an already loaded bundle reports (2, 100) without loading; only this
        // branch checks processHandler for null, and the others call it directly.
        if (GameMgr.RunModeData.RunMode == ClientRunMode.DESIGN || m_bundles.ContainsKey(assetBundleName))
        {
            if (_v.isNotNull(processHandler))
            {
                processHandler(2, 100);
            }

            yield return new WaitForEndOfFrame();
            yield break;
        }

        if (GameMgr.RunModeData.RunMode == ClientRunMode.DEBUG)
        {
            yield return onLoadBundle(assetBundleName, () => { processHandler(2, 100); }, () => { processHandler(0, 0); });
        }
        else
        {
            // 正式环境下
            var abFileName = assetBundleName;
            // The same hashing rule as onLoadBundle's RELEASE branch, so both share one cache
            // entry and resolve the same file.
            if (_abFileNames.ContainsKey(assetBundleName))
            {
                abFileName = _abFileNames[assetBundleName];
            }
            else
            {
                abFileName = assetBundleName.Replace("/", "_");
                abFileName = Md5Util.GetFromString(abFileName) + ".abc";
                _abFileNames.Add(assetBundleName, abFileName);
            }

            DynamicResData dynamicRes = GetDynamicRes(abFileName);

            // Without a record there is no download source, so the call fails with (0, 0).
            if (_v.isNull(dynamicRes))
            {
                processHandler(0, 0);
                yield break;
            }

            var loadSuccess = false;
            // The Downloaded flag is tried first; if that load fails, loadSuccess stays false and
            // the network path runs, which rechecks the local file by CRC before it downloads
            // anything.
            if (dynamicRes.Downloaded)
            {
                yield return onLoadBundle(assetBundleName, () =>
                {
                    loadSuccess = true;
                    processHandler(2, 100);
                });
            }

            if (!loadSuccess)
            {
                yield return RequestDynamicResInfoByNet(dynamicRes, false, abFileName, assetBundleName,
                    processHandler);
            }

            yield return new WaitForEndOfFrame();
        }
    }
    
    /// <summary>
    /// Makes sure resdata/ResName matches the record's CRC, downloading it when it does not, and
    /// then loads the bundle; every outcome ends in processHandler with state 0 or 2.
    /// </summary>
    IEnumerator RequestDynamicResInfoByNet(DynamicResData dynamicRes, bool needCheckLocalAb, string abFileName, string assetBundleName,
        Action<int, int> processHandler)
    {
        var hasLocalResAndCheckCrc = false;
        // First check: a local copy with a matching CRC skips the download, and the record is then
        // marked Downloaded and saved to disk.
        yield return CheckLoadLocalDynamicAb("[local] ", dynamicRes, () =>
        {
            hasLocalResAndCheckCrc = true;
        });
        if (hasLocalResAndCheckCrc)
        {
            dynamicRes.Downloaded = true;
            PutAndSaveDynamicRes(dynamicRes);
            yield return onLoadBundle(assetBundleName, () => { processHandler(2, 100); },
                () =>
                {
                    _l.e("hasLocalRes:true,");
                    processHandler(0, 0); //error
                });
            yield break;
        }
        
        // Joined by plain concatenation, so Domain and Path must carry their own trailing
        // separators.
        var downloadUrl = dynamicRes.Domain + dynamicRes.Path + dynamicRes.ResName;
        var currentResLocalFileName = FileUtils.Instance.WritablePath + "resdata/" + dynamicRes.ResName;

        var downloadSuccess = false;
        
        // Up to three attempts. Attempt i passes 10 * i as the first argument, so 10, 20 and 30,
        // and each failure waits 1.5 s before the next try.
        var downloadCount = 3;
        for (var i = 1; i < downloadCount+1; i++)
        {
            _l.l("currentResLocalFileName, index:{2}, {1} ==> {0}", currentResLocalFileName, downloadUrl, i);
            // 如果本地已经存在下载文件
            if (File.Exists(currentResLocalFileName))
            {
                File.Delete(currentResLocalFileName);
            }

            downloadSuccess = false;
            yield return FileUtils.Instance.DownloadFile(10 * i, downloadUrl, currentResLocalFileName,
                pro => { processHandler(1, pro); }, (ret) => { downloadSuccess = ret; });
            if (downloadSuccess)
            {
                break;
            }

            // Only reached after a failure, because success breaks out first; the wait also
            // follows the last failed attempt.
            yield return new WaitForSeconds(1.5f);
        }

        if (!downloadSuccess)
        {
            processHandler(0, 0);
            _l.e("download fail:" + downloadUrl);
            yield break;
        }
        
        hasLocalResAndCheckCrc = false;
        // Second check: the downloaded file is trusted only if its CRC matches; on a mismatch the
        // call fails with (0, 0) and Downloaded is not set.
        yield return CheckLoadLocalDynamicAb("[net] ", dynamicRes, () =>
        {
            hasLocalResAndCheckCrc = true;
        });

        if (hasLocalResAndCheckCrc)
        {
            dynamicRes.Downloaded = true;
            PutAndSaveDynamicRes(dynamicRes);

            yield return onLoadBundle(assetBundleName, () => { processHandler(2, 100); },
                () =>
                {
                    _l.e("hasLocalRes:true,"+downloadUrl);
                    processHandler(0, 0); //error
                });
        }
        else
        {
            _l.e("hasLocalResAndCheckCrc error ,"+downloadUrl);
            processHandler(0, 0); //error
        }

        yield return new WaitForEndOfFrame();
    }
    
    /// <summary>
    /// Calls callbackSuccess only when a copy of resdata/ResName exists and its CRC32, as a decimal
    /// string, equals dynamicRes.Crc. The writable path is checked first, and StreamingAssets is
    /// read only when no file exists there, so a writable copy with the wrong CRC fails without
    /// trying StreamingAssets.
    /// </summary>
    IEnumerator CheckLoadLocalDynamicAb(string msg, DynamicResData dynamicRes, Action callbackSuccess)
    {
        var nameStr = dynamicRes.Name;
        var relativelyPathStr = "resdata/" + dynamicRes.ResName;
        var uriStr = FileUtils.Instance.GetFullPath(relativelyPathStr);
        if (FileUtils.Instance.ExistFile(uriStr))
        {
            _l.l(msg+"persistentDataPath src:{0},virt dir:{1}", nameStr, uriStr);
            var data = FileUtils.Instance.GetBytesFromFile(uriStr);
            // A null or zero-length read counts as a failed check, and callbackSuccess is not
            // called.
            if (_v.isNotNull(data) && data.Length != 0)
            {
                var crc = CrcUtil.Crc32(data);
                var crcStr = crc.ToString();
                if (dynamicRes.Crc == crcStr)
                {
                    _l.l(msg + "persistentDataPath: file exists and same.");
                    callbackSuccess();
                }
                else
                {
                    _l.e(msg + "persistentDataPath: file exists but not same. res crc:{0} != file crc:{1}", dynamicRes.Crc, crcStr);
                }
            }
            else
            {
                _l.l(msg+"Load Local Dynamic Ab Fail:{0},{1}", uriStr, nameStr);
            }
        }
        else
        {
            uriStr = Path.Combine(Application.streamingAssetsPath, relativelyPathStr);
            _l.l(msg+"streamingAssetsPath src:{0},virt dir:{1}", nameStr, uriStr);
            // The success lambda gets the data and compares its CRC the same way as the
            // writable-path branch.
            yield return FileUtils.Instance.onloadData(uriStr, (path1, data) =>
            {
                var crc = CrcUtil.Crc32(data);
                var crcStr = crc.ToString();
                // 读取流文件内容成功，计算CRC比较
                if (dynamicRes.Crc == crcStr)
                {
                    _l.l(msg+"CheckLoadLocalDynamicAb: file exists and same.");
                    callbackSuccess();
                }
                else
                {
                    _l.e(msg+"CheckLoadLocalDynamicAb: file exists but not same. res crc:{0} != file crc:{1}", dynamicRes.Crc, crcStr);
                }
            }, () => {
                _l.l(msg+"streamingAssetsPath Load Local Dynamic Ab Fail:{0},{1}", uriStr, nameStr);
            });
        }
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Bundle names registered by AddDotUnloadBundle, each held once.
    /// </summary>
    HashSet<string> unloadBundles = new HashSet<string>();

    public void AddDotUnloadBundle(string bundleName)
    {
        if (unloadBundles.Contains(bundleName))
        {
            return;
        }
        unloadBundles.Add(bundleName);
    }

    /// <summary>
    /// Loads the named bundles one after another, calling process with a running count 1, 2, 3 for
    /// each bundle handled and calling finished after the loop. In DESIGN mode it only counts. With
    /// isForce, a loaded bundle is unloaded and then read again from disk.
    /// </summary>
    public IEnumerator LoadBundles(string[] assetBundleName, Action<int> process, Action finished, bool isForce)
    {
        var count = 1;
        if (GameMgr.RunModeData.RunMode == ClientRunMode.DESIGN)
        {
            foreach (var item in assetBundleName)
            {
                process(count++);
            }

            finished();
            yield return new WaitForEndOfFrame();
            yield break;
        }

        // 正常情况
        foreach (var item in assetBundleName)
        {
            //强制模式，不管如何，都会卸载再加载，作用在替换资源后强行刷新.
            if (isForce && m_bundles.ContainsKey(item))
            {
                UnloadBundle(item);
            }

            // A bundle that is already loaded still advances the count.
            if (m_bundles.ContainsKey(item))
            {
                process(count++);
                continue;
            }

            // A failed load calls no handler, so process is skipped for that name while finished
            // still runs at the end.
            yield return onLoadBundle(item, () =>
            {
                process(count++);
            });
        }
        finished();
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Starts onLoadBundle on GameMgr's coroutine host and returns at once. In DESIGN mode or when
    /// the bundle is already cached, it calls the callback directly if one is given.
    /// </summary>
    public void LoadBundle(string assetBundleName, Action callback)
    {
        if (GameMgr.RunModeData.RunMode == ClientRunMode.DESIGN)
        {
            if (_v.isNotNull(callback))
            {
                callback();
                return;
            }
        }
        else if (m_bundles.ContainsKey(assetBundleName))
        {
            if (_v.isNotNull(callback))
            {
                callback();
                return;
            }
        }
        else
        {
            GameMgr.Instance.StartCoroutine(onLoadBundle(assetBundleName, callback));
        }
    }

    /// <summary>
    /// Coroutine form without a callback; it simply yields until the load ends, whether it succeeds
    /// or fails.
    /// </summary>
    public IEnumerator LoadBundle(string assetBundleName)
    {
        if (GameMgr.RunModeData.RunMode == ClientRunMode.DESIGN)
        {
            yield break;
        }

        if (m_bundles.ContainsKey(assetBundleName))
        {
            yield break;
        }

        yield return onLoadBundle(assetBundleName, ()=>
        {
            
        });
    }

    protected IEnumerator onLoadBundle(string name, Action handler)
    {
        yield return onLoadBundle(name, handler, null);
    }

    /// <summary>
    /// Main loader. It marks the name in m_prebundles, resolves the file name, prefers a copy in
    /// the writable path over StreamingAssets, loads the bundle asynchronously, indexes its assets,
    /// stores it and calls handler. The mark is removed on failure and on success, so waiters at
    /// the top always leave their loop.
    /// </summary>
    protected IEnumerator onLoadBundle(string name, Action handler, Action loadFail)
    {
        // While the same name is loading, this call waits for that load to end, then calls its own
        // handler if the bundle is loaded, else its loadFail.
        if (m_prebundles.ContainsKey(name))
        {
            // Replaces the stored handler, but the first call still invokes its own handler; this
            // waiter calls its own after the loop.
            m_prebundles[name] = handler;
            _l.e("preloadBundle 正在加载中!" + name);
            while (m_prebundles.ContainsKey(name))
            {
                yield return null;
            }
            if (m_bundles.ContainsKey(name))
            {
                handler();
            }
            else if (loadFail != null)
            {
                loadFail();
            }
            yield break;
        }

        m_prebundles.Add(name, handler);
        AbObject bundle;

        if (!m_bundles.ContainsKey(name))
        {
            var t = Time.realtimeSinceStartup;
            bundle = new AbObject();

            // Outside RELEASE, the file name is the bundle name itself unless a hashed name was
            // cached earlier, for example by LoadDynamicBundle.
            string abFileName = name;
            if (_abFileNames.ContainsKey(name))
            {
                abFileName = _abFileNames[name];
            }
            else if (GameMgr.RunModeData.RunMode == ClientRunMode.RELEASE)
            {
                abFileName = name.Replace("/", "_");
                abFileName = Md5Util.GetFromString(abFileName) + ".abc";
                _abFileNames.Add(name, abFileName);
            }

            // Example in RELEASE: "ui/main" becomes "resdata/" plus the MD5 string of "ui_main"
            // plus ".abc".
            abFileName = "resdata/" + abFileName;

            // 加载顺序， 先看read path是否存在文件， 不存在就是 StreamingAssets目录下加载数据
            var uriStr = FileUtils.Instance.GetFullPath(abFileName);
            if (FileUtils.Instance.ExistFile(uriStr))
            {
                _l.l("write path, src:{0},virt dir:{1}", name, uriStr);
            }
            else
            {
                uriStr = Path.Combine(Application.streamingAssetsPath, abFileName);
                _l.l("src:{0},virt dir:{1}", name, uriStr);
            }

            AssetBundleCreateRequest asyncTask = AssetBundle.LoadFromFileAsync(uriStr);
            yield return asyncTask;

            var ab = asyncTask.assetBundle;
            if (ab == null)
            {
                _l.e("LoadFromFileAsync fail:" + uriStr);
                m_prebundles.Remove(name);
                if (loadFail != null)
                {
                    loadFail();
                }
                yield break;
            }
            bundle.Name = name;
            bundle.Put(ab);
            string[] asserts = ab.GetAllAssetNames();
            // Each asset path is sorted by its ending, as prefab, png/jpg or wav/mp3; other types
            // are not indexed, and a path already claimed by an earlier bundle stays with that
            // bundle.
            foreach (var item in asserts)
            {
                if (item.EndsWith("prefab") && !_prefabs.ContainsKey(item))
                {
                    if (_l.isDebug)
                    {
                        _l.l("add prefab:{0}", item);
                    }

                    _prefabs.Add(item, name);
                    continue;
                }

                if (!_images.ContainsKey(item) && (item.EndsWith("png") || item.EndsWith("jpg")))
                {
                    if (_l.isDebug)
                    {
                        _l.l("add image:{0}", item);
                    }

                    _images.Add(item, name);
                    continue;
                }

                if ((item.EndsWith("wav") || item.EndsWith("mp3")) && !_audioClips.ContainsKey(item))
                {
                    if (_l.isDebug)
                    {
                        _l.l("add audio clip:{0}", item);
                    }

                    _audioClips.Add(item, name);
                    continue;
                }
            }

            _l.l("LoadFromFileAsync name:{0} ==> {2},usd time:{1}", name, Time.realtimeSinceStartup - t, abFileName);

            // Only from here is the bundle visible to the Load methods and to the ContainsKey
            // checks that skip loading.
            m_bundles.Add(name, bundle);
        }
        else
        {
            // Already loaded: nothing is read, but the mark is cleared and the handler still runs.
            bundle = m_bundles[name];
        }

        m_prebundles.Remove(name);
        handler();
    }

    //prefab拆分
    public GameObject LoadPrefab(string prefabName)
    {
        if (GameMgr.RunModeData.RunMode == ClientRunMode.DESIGN)
        {
            return null;
        }

        // Index keys come from GetAllAssetNames and are compared after lowercasing; unlike
        // LoadSprite, no "Assets/" prefix is added, so the caller must pass the full asset path.
        prefabName = prefabName.ToLower();
        if (_prefabs.ContainsKey(prefabName))
        {
            string bundleName = _prefabs[prefabName];
            if (m_bundles.ContainsKey(bundleName))
            {
                // The index can still name a bundle that UnloadBundle has removed; in that case
                // this falls through to null.
                return m_bundles[bundleName].LoadAsset<GameObject>(prefabName);
            }
        }
        else
        {
            _l.e("LoadPrefab, bundle not find :" + prefabName);
        }

        return null;
    }

    /// <summary>
    /// Finds the bundle through _images, loads the asset as a Sprite and, failing that, wraps a
    /// Texture2D in a Sprite that covers the whole texture with its pivot at (0, 0).
    /// </summary>
    public Sprite LoadSprite(string path)
    {
        if (_v.isEmpty(path))
        {
            _l.e("LoadSprite, path is empty. path:" + path);
            return null;
        }

        if (!path.StartsWith("Assets"))
        {
            // Example: "UI/icon.png" becomes "Assets/UI/icon.png", and then "assets/ui/icon.png"
            // after ToLower below.
            path = "Assets/" + path;
        }

        if (GameMgr.RunModeData.RunMode == ClientRunMode.DESIGN)
        {
            return null;
        }

        Stopwatch sw = new Stopwatch();
        sw.Start();
        // An unindexed path leaves this empty, so the bundle lookup misses and the method returns
        // null.
        string bundleName = "";
        path = path.ToLower();
        if (_images.ContainsKey(path))
        {
            bundleName = _images[path];
        }

        AbObject ab = null;
        if (m_bundles.ContainsKey(bundleName))
        {
            ab = m_bundles[bundleName];
        }

        if (ab == null)
        {
            _l.e("LoadSprite, bundle not find :" + bundleName + ",image:" + path);
            return null;
        }

        Sprite t = ab.LoadAsset<Sprite>(path);
        if (t == null)
        {
            Texture2D tex = ab.LoadAsset<Texture2D>(path);
            if (tex == null)
            {
                return null;
            }
            else
            {
                t = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
            }
        }

        ab.Used();
        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXEditor)
        {
            _l.l("加载sprite:" + path + " , 用时:" + (sw.ElapsedMilliseconds * 0.001).ToString("0.000"));
        }

        return t;
    }

    /// <summary>
    /// Same path normalisation and bundle lookup as LoadSprite, but with no empty-path check and no
    /// Sprite fallback; a null path would throw at StartsWith.
    /// </summary>
    public Texture2D LoadTexture2D(string path)
    {
        if (!path.StartsWith("Assets"))
        {
            path = "Assets/" + path;
        }

        if (GameMgr.RunModeData.RunMode == ClientRunMode.DESIGN)
        {
            return null;
        }

        Stopwatch sw = new Stopwatch();
        sw.Start();
        string bundleName = "";
        path = path.ToLower();
        if (_images.ContainsKey(path))
        {
            bundleName = _images[path];
        }

        AbObject ab = null;
        if (m_bundles.ContainsKey(bundleName))
        {
            ab = m_bundles[bundleName];
        }

        if (ab == null)
        {
            _l.e("LoadTexture2D, bundle not find :" + bundleName);
            return null;
        }

        Texture2D t = ab.LoadAsset<Texture2D>(path);

        if (t == null)
        {
            return null;
        }

        ab.Used();
        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXEditor)
        {
            _l.l("加载 Texture2D:" + path + " , 用时:" + (sw.ElapsedMilliseconds * 0.001).ToString("0.000"));
        }

        return t;
    }

    /// <summary>
    /// No "Assets/" prefix is added; the lowercased path must match an indexed wav or mp3 entry
    /// exactly.
    /// </summary>
    public AudioClip LoadAudioClip(string path)
    {
        AudioClip t = null;

        if (GameMgr.RunModeData.RunMode == ClientRunMode.DESIGN)
        {
            return null;
        }

        path = path.ToLower();
        if (_audioClips.ContainsKey(path))
        {
            var bundleName = _audioClips[path];
            if (m_bundles.ContainsKey(bundleName))
            {
                t = m_bundles[bundleName].LoadAsset<AudioClip>(path);
            }
            else
            {
                _l.e("LoadAudioClip, bundle not find :" + bundleName);
                return null;
            }
        }
        else
        {
            _l.e("LoadAudioClip, clip not find :" + path);
            return null;
        }


        return t;
    }


    /// <summary>
    /// Unloads every bundle and drops the singleton; the next Instance has empty maps, including
    /// dynamicResDatas, so LoadDynamicRes must run again.
    /// </summary>
    public static void Dispose()
    {
        if (s_instance != null)
        {
            s_instance.UnLoadAllBundle();
        }

        s_instance = null;
    }

    public void UnLoadAllBundle()
    {
        // Keys are collected first and removed afterwards, because removing from a Dictionary
        // while enumerating it throws; null entries are neither unloaded nor removed.
        var keys = new List<string>();
        foreach (var item in m_bundles)
        {
            if (item.Value != null)
            {
                keys.Add(item.Key);
                Debug.Log("unload ab name:" + item.Key);
                item.Value.Unload();
            }
        }

        foreach (var key in keys)
        {
            this.m_bundles.Remove(key);
        }
    }

    public void UnloadBundle(string[] abs)
    {
        foreach (var name in abs)
        {
            _l.l("尝试卸载ab资源 ： " + name);
            UnloadBundle(name);
        }
    }
    
    /// <summary>
    /// Removes the name from m_bundles only; the path indexes keep pointing to it, so the Load
    /// methods return null until the bundle is loaded again.
    /// </summary>
    public void UnloadBundle(string item)
    {
        if (m_bundles.ContainsKey(item))
        {
            m_bundles[item].Unload();
            m_bundles.Remove(item);
            
            _l.l("成功卸载ab资源 ： " + item);
        }
    }
    
    /// <summary>
    /// Uses the same normalisation as LoadSprite and reports only whether some loaded bundle
    /// indexed the path; in DESIGN mode it always returns false.
    /// </summary>
    public bool isExistImg(string path)
    {
        if (_v.isEmpty(path))
        {
            return false;
        }

        if (GameMgr.RunModeData.RunMode == ClientRunMode.DESIGN)
        {
            return false;
        }

        if (!path.StartsWith("Assets"))
        {
            path = "Assets/" + path;
        }

        path = path.ToLower();

        return _images.ContainsKey(path);
    }
}
