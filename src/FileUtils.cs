/*
 * Gathers runtime helpers. AbObject wraps one loaded AssetBundle with use and reference counts.
 * ReApplyShaders looks up shaders again by name in the macOS editor. ListPool recycles lists,
 * which OutlineEx uses to stamp four offset copies of a Text mesh as an outline. PageView snaps a
 * horizontal ScrollRect to evenly spaced pages. FileUtils, a lazily created singleton, reads and
 * writes files under the persistent data folder, runs UnityWebRequest loads as coroutines and
 * caches Lua file bytes by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

#region FileMap

/// <summary>
/// Holds one bundle and its bookkeeping: Load and LoadAsset read from the bundle stored by Put and
/// return null while none is stored, while Retain and Release track named references.
/// </summary>
public class AbObject
{
    private AssetBundle m_ab;
    private Dictionary<string, UnityEngine.Object> m_objs = new Dictionary<string, UnityEngine.Object>();
    

    /// <summary>
    /// ReferenceList and Dependencies stay null until the first Retain or AddDependency.
    /// </summary>
    public AbObject()
    {
        IsLoadDependency = false;
        // 引用数为： 0    
        ReferenceCount = 0;
        // 使用次数为 0 
        UsedCount = 0;
    }

    // 使用次数
    public int UsedCount { get; set; }

    // 引用的name
    public List<string> ReferenceList { get; set; }

    // 引用数
    public int ReferenceCount { get; set; }

    // 文件大小（压缩后）
    public long Length { get; set; }

    // 是否加载过所有的依赖 如果加载过，不再找它的依赖了
    public bool IsLoadDependency { get; set; }
    // ab包直接依赖的其他ab包
    public List<string> Dependencies { get; set; }

    // 本ab包的名称
    public string Name { get; set; }


    /// <summary>
    /// 放入资源
    /// </summary>
    /// <param name="ab"></param>
    public void Put(AssetBundle ab)
    {
        // Any bundle held before is not unloaded here; Unload acts only on the bundle held now.
        m_ab = ab;
    }

    public void Put(string name, UnityEngine.Object obj)
    {
    }

    public UnityEngine.Object Load(string name)
    {
        if (m_ab != null)
        {
            return m_ab.LoadAsset(name);
        }

        return null;
    }

    public void Unload()
    {
        if (m_ab != null)
        {
            try
            {
                // Unload(false) frees the bundle data while assets already loaded from it remain;
                // a failure is logged with the bundle name instead of being thrown.
                m_ab.Unload(false);
            }
            catch (Exception e)
            {
                _l.e("unload ab error:{0}:{1}", Name, e.Message);
            }
        }
    }

    /// <summary>
    /// 从ab包加载指定名字的资源
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="path"></param>
    /// <returns></returns>
    public T LoadAsset<T>(string path)where T:UnityEngine.Object 
    {
        if (m_ab != null)
        {
            try
            {
                // A missing asset, or one that is not of type T, comes back as null through the as
                // cast; an exception is logged and also ends as null.
                return m_ab.LoadAsset(path, typeof(T)) as T;
            }
            catch (Exception e)
            {
                _l.e(e.Message);
                return default(T);
            }
        }
        else
        {
            return null;
        }
    }

    public void AddDependency(string dependency)
    {
        // A single call sets the flag; nothing here checks whether the whole dependency list has
        // been added.
        IsLoadDependency = true;
        if (Dependencies == null)
        {
            Dependencies = new List<string>();
        }
        Dependencies.Add(dependency);
    }

    public void Retain(string referenceName)
    {
        if (ReferenceList == null)
        {
            ReferenceList = new List<string>();
        }
        // Names may repeat: retaining the same name twice adds two entries and counts 2, and each
        // Release removes one entry.
        ReferenceList.Add(referenceName);
        ReferenceCount++;
    }

    public void Release(string referenceName)
    {
        if (ReferenceList == null)
        {
            return;
        }

        // Releasing an unknown name only logs a warning and leaves the count as it was; with no
        // Retain ever made, Release returns silently.
        if (ReferenceList.Contains(referenceName))
        {
            ReferenceList.Remove(referenceName);
            ReferenceCount--;
        }
        else
        {
            _l.w("AbObject", "{0} not exists referenceName[{1}]", Name, referenceName);
        }
    }

    public void Used()
    {
        UsedCount++;
    }

    public string ToString(int maxLength)
    {
        // With maxLength 20 and a 12-character Name, pad is 8 and PadRight(10) adds 10 spaces
        // after the name; PadRight needs pad + 2 to be zero or more.
        int pad = maxLength - Name.Length;
        string str = "";
        if (ReferenceList != null && ReferenceList.Count > 0)
        {
            str = "["; 
            foreach (string s in ReferenceList)
            {
                str += s + ",";
            }

            str += "]";
        }
        // References print as [a,b,] with a trailing comma, and as empty text when there are none.
        return string.Format("Use:{1}, \tReference:{2}, \tName:{0}, {5}Length:{3}, \t{4} \n", Name, UsedCount, ReferenceCount, _c.ToNetSize(Length), str, "".PadRight(pad + 2));
    }
}
/// <summary>
/// Only in the macOS editor, this looks up each material's shader again by name with Shader.Find,
/// for every renderer under this object.
/// </summary>
public class ReApplyShaders : MonoBehaviour
{
    private Renderer[] renderers;
    private Material[] materials;
    private string[] shaders;

    private void Awake()
    {
        // Renderers are collected in Awake, so renderers added to the children later are not
        // covered.
        renderers = GetComponentsInChildren<Renderer>();
    }

    private void Start()
    {
        if (Application.platform != RuntimePlatform.OSXEditor)
            return;
        foreach (var renderer in renderers)
        {
            // renderer.materials returns per-renderer material instances, so the shared material
            // assets are left unchanged.
            materials = renderer.materials;
            shaders = new string[materials.Length];
            // All names are read before any shader is replaced; Shader.Find returns null for a
            // name it cannot find.
            for (int i = 0; i < materials.Length; i++)
            {
                shaders[i] = materials[i].shader.name;
            }
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].shader = Shader.Find(shaders[i]);
            }
        }
    }
}
#endregion

/// <summary>
/// Uses one static pool per element type T, built with an action that clears a list; a list must
/// not be used after it is passed to Release.
/// </summary>
public static class ListPool<T>
{
    private static readonly ObjectPool<List<T>> s_ListPool = new ObjectPool<List<T>>(null, l => l.Clear());

    public static List<T> Get()
    {
        return s_ListPool.Get();
    }

    public static void Release(List<T> toRelease)
    {
        s_ListPool.Release(toRelease);
    }
}
[RequireComponent(typeof(Text))]
[AddComponentMenu("UI/Effects/OutlineEx")]
public class OutlineEx : Shadow
{
    /// <summary>
    /// When set, the outline colour is effectColor multiplied by the Text colour, so
    /// half-transparent text gives a half-transparent outline.
    /// </summary>
    public bool isEffectByTextColor;
    

    /// <summary>
    /// Each shadow call takes the block [start, end) and appends a copy of it, and the next call
    /// works on the newly appended block. For one glyph of 6 vertices the count grows 6, 12, 18,
    /// 24, 30, with offsets in all four diagonal sign combinations.
    /// </summary>
    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;
        var output = ListPool<UIVertex>.Get();
        vh.GetUIVertexStream(output);

        // The original plus four copies need five times the vertex count, and reserving it once
        // keeps the pooled list from growing again.
        var neededCpacity = output.Count * 5;
        if (output.Capacity < neededCpacity)
            output.Capacity = neededCpacity;
        int start = 0;
        int end = output.Count;
        Color finalColor = effectColor * (isEffectByTextColor?GetComponent<Text>().color:Color.white);
        ApplyShadowZeroAlloc(output, finalColor, start, output.Count, effectDistance.x, effectDistance.y);

        start = end;
        end = output.Count;
        ApplyShadowZeroAlloc(output, finalColor, start, output.Count, effectDistance.x, -effectDistance.y);

        start = end;
        end = output.Count;
        ApplyShadowZeroAlloc(output, finalColor, start, output.Count, -effectDistance.x, effectDistance.y);

        start = end;
        end = output.Count;
        ApplyShadowZeroAlloc(output, finalColor, start, output.Count, -effectDistance.x, -effectDistance.y);

        // The helper is refilled from the finished stream before the list goes back to the pool.
        vh.Clear();
        vh.AddUIVertexTriangleStream(output);
        ListPool<UIVertex>.Release(output);
    }
}
/** 
 * 类似手机系统 的滑屏分页效果
 * 在原ScrollView上添加滑动分页效果
 * 功能：
 * 1:滑动自动分页
 * 2:跳转分页
 * 3:页码改变事件
 */
[RequireComponent(typeof(ScrollRect))]
[AddComponentMenu("UI/PageView")]
// 滑动页，类似手机系统 的滑屏分页效果
public class PageView : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    /// <summary>
    /// Called with the new index only when an animated pageTo changes the page; jumps with isAction
    /// false do not call it.
    /// </summary>
    public Action<int> pageTurn;
    /// <summary>
    /// -1 until Init runs and again after Dispose.
    /// </summary>
    private int currentPageIndex = -1;
    private ScrollRect rect;
    private float targethorizontal = 0;
    private bool isDrag = false;
    //原始位置列表
    private List<float> posList;
    /// <summary>
    /// True while no snap animation runs; an animated pageTo clears it and Update sets it again
    /// when the move ends.
    /// </summary>
    private bool stopMove = true;
    /// <summary>
    /// Update's Lerp factor is elapsed time times this value, so with 2 the snap finishes after 0.5
    /// seconds.
    /// </summary>
    public float smooting = 2;
    public RectTransform content;
    public float sensitivity = 2; //滑动灵敏指数
    float startTime;
    // drag前的滑屏位置
    float startDragHorizontal;
    /// <summary>
    /// Width of one page in normalized units, 1 / (pages - 1): 0.25 for 5 pages.
    /// </summary>
    float pagePercent;
    /// <summary>
    /// In loop mode, settling on the first page jumps to the last and animates to the one before
    /// it, and settling on the last page jumps to the first and animates to page 1.
    /// </summary>
    private bool openLoop = false;
    /// <summary>
    /// Must run before any drag event, since posList is built here. Content becomes one page width
    /// per child. Page positions are evenly spaced; for example, 5 children give 0, 0.25, 0.5,
    /// 0.75, 1, and a single child gives 0. In loop mode it starts on page 1.
    /// </summary>
    public void Init(bool loop= false)
    {
        posList = new List<float>();
        rect = transform.GetComponent<ScrollRect>();

        float width = 0;

        RectTransform selftransform = this.GetComponent<RectTransform>();
        int count = content.transform.childCount;

        width = count * selftransform.rect.width;

        content.sizeDelta = new Vector2(width, selftransform.rect.height);

        for (int i = 0; i < count; i++)
        {
            posList.Add(count > 1 ? (i * 1.0f) / (count - 1) : 0);
        }
        int panelCount = count - 1;
        pagePercent = panelCount > 0 ? 1.0f / panelCount : 1f;

        openLoop = loop;
        if (openLoop) {
            currentPageIndex = 1;
            // Loop mode reads posList[1], so it needs at least two children.
            rect.horizontalNormalizedPosition = posList[1];
        } else {
            currentPageIndex = 0;
        }
    }

    /// <summary>
    /// After Dispose posList is null, so Init must run again before pageTo or any drag event.
    /// </summary>
    public void Dispose()
    {
        pageTurn = null;
        targethorizontal = 0;
        isDrag = false;
        stopMove = true;
        currentPageIndex = -1;
        if (posList != null)
        {
            posList.Clear();
            posList = null;
        }

        pagePercent = 0;
    }

    void Update()
    {
        // 如果不拖拽才进行自动滑动
        if (!isDrag && !stopMove)
        {
            startTime += Time.deltaTime;

            float t = startTime * smooting;
            
            // The Lerp factor grows from the current position, so the move starts fast and slows
            // down; once t reaches 1, Lerp lands exactly on the target.
            rect.horizontalNormalizedPosition = Mathf.Lerp(rect.horizontalNormalizedPosition, targethorizontal, t);
            if (t >= 1)
            {
                stopMove = true;
            }
        }
    }

    /// <summary>
    /// With isAction true this starts the Update animation and raises pageTurn if the index
    /// changes; otherwise it jumps at once and sets the index silently. An out-of-range index only
    /// logs a warning.
    /// </summary>
    public void pageTo(int index, bool isAction)
    {
        if (index >= 0 && index < posList.Count)
        {
            if (isAction)
            {
                targethorizontal = posList[index];
                isDrag = false;
                startTime = 0;
                stopMove = false;
                SetPageIndex(index);
            }
            else
            {
                
                rect.horizontalNormalizedPosition = posList[index];
                currentPageIndex = index;
            }
        }
        else
        {
            Debug.LogWarning("页码不存在");
        }
    }

    //获取当前页
    public int GetPageIndex()
    {
        return currentPageIndex;
    }
    private void SetPageIndex(int index)
    {
        if (currentPageIndex != index)
        {
            currentPageIndex = index;
            if (pageTurn != null)
            {
                pageTurn(index);
            }
        }
    }

    /// <summary>
    /// 当拖拽开始的时候调用
    /// </summary>
    /// <param name="eventData"></param>
    public void OnBeginDrag(PointerEventData eventData)
    {
        isDrag = true;
        startDragHorizontal = rect.horizontalNormalizedPosition;
    }

    /// <summary>
    /// 当拖拽结束的时候调用
    /// </summary>
    /// <param name="eventData"></param>
    public void OnEndDrag(PointerEventData eventData)
    {
        float horizontal = rect.horizontalNormalizedPosition;

        // 当手指滑动太快的时候 会快速滚到某一个界面位置 这里添加角力
        // newx = x+(x-startDragX)*sensitivity;
        float newHorizontal = horizontal + (horizontal - startDragHorizontal) * sensitivity;

        // Example: a drag from 0.25 released at 0.35 with sensitivity 2 gives 0.55. The extra 0.2
        // is under pagePercent 0.25 for 5 pages, so 0.55 is used and the nearest page is 0.5. A
        // projected move of a page or more is dropped, and the plain release point is used.
        if (Mathf.Abs(newHorizontal- horizontal) < pagePercent) {
            horizontal = newHorizontal;
        }
        // The value is clamped to [0, 1] before the closest page is picked; on a tie the lower
        // index is kept, because only a strictly smaller distance replaces it.
        horizontal = horizontal < 1 ? horizontal : 1;
        horizontal = horizontal > 0 ? horizontal : 0;
        int index = 0;
        float offset = Mathf.Abs(posList[index] - horizontal);
        for (int i = 1; i < posList.Count; i++)
        {
            float offset1 = Mathf.Abs(posList[i] - horizontal);
            if (offset1 < offset)
            {
                index = i;
                offset = offset1;
            }
        }

        // With 5 pages, landing on page 0 jumps silently to page 4 and then animates to page 3.
        if (openLoop)
        {
            if (index == 0)
            {
                pageTo(posList.Count - 1, false);
                index = posList.Count - 2;
            }
            else if (index == posList.Count - 1)
            {
                pageTo(0, false);
                index = 1;
            }
            pageTo(index, true);
        }
        else
        {
            pageTo(index, true);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        // 正在拖拽
        float horizontal = rect.horizontalNormalizedPosition;
        // While dragging, the view cannot pass the neighbour pages of currentPageIndex, so one
        // drag moves at most one page. With 5 pages, on page 1 a drag to 0.6 is pulled back to
        // 0.5.
        if (currentPageIndex + 1 < posList.Count && horizontal >= posList[currentPageIndex+1])
        {
            rect.horizontalNormalizedPosition = posList[currentPageIndex + 1];
        }
        else if (currentPageIndex >= 1 && horizontal < posList[currentPageIndex - 1])
        {
            rect.horizontalNormalizedPosition = posList[currentPageIndex - 1];
        }

    }

}

// Files under the writable folder, loads through UnityWebRequest and the Lua file lookups.
public class FileUtils
{
    private static FileUtils s_instance;
    /// <summary>
    /// Lua bytes keyed by name, filled by GetCacheLuaFile and emptied only by clearFilePath; a
    /// cached name keeps its first bytes even if the file changes on disk.
    /// </summary>
    private readonly Dictionary<string, byte[]> luaFiles = new Dictionary<string, byte[]>();

    public static FileUtils Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new FileUtils();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// The trailing slash lets relative names be appended directly, as GetFullPath does.
    /// </summary>
    public string WritablePath
    {
        get { return Application.persistentDataPath + "/"; }
    }

    /// <summary>
    /// In any editor this is the project's Assets folder; elsewhere it is the script folder under
    /// WritablePath.
    /// </summary>
    public string DataPath
    {
        get
        {
            RuntimePlatform p = Application.platform;
            if (p == RuntimePlatform.WindowsEditor || p == RuntimePlatform.OSXEditor || p == RuntimePlatform.LinuxEditor)
            {
                return Application.dataPath + "/";
            }
            return WritablePath + "script/";
        }
    }

    public string GetFullPath(string rel)
    {
        return WritablePath + rel;
    }

    public bool ExistFile(string path)
    {
        return File.Exists(path);
    }

    public void DelFile(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Empties dir but keeps the folder itself, and subfolders are deleted recursively; a missing
    /// dir does nothing.
    /// </summary>
    public void DeleteDic(string dir)
    {
        if (!Directory.Exists(dir))
        {
            return;
        }
        foreach (string f in Directory.GetFiles(dir))
        {
            File.Delete(f);
        }
        foreach (string d in Directory.GetDirectories(dir))
        {
            Directory.Delete(d, true);
        }
    }

    /// <summary>
    /// A folder that does not exist counts as empty.
    /// </summary>
    public bool isEmptyDic(string dir)
    {
        return !Directory.Exists(dir) || Directory.GetFileSystemEntries(dir).Length == 0;
    }

    /// <summary>
    /// Returns null rather than throwing when the file is absent.
    /// </summary>
    public byte[] GetBytesFromFile(string path)
    {
        return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }

    public string GetStringFromFile(string path)
    {
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public void WriteFile(string path, string text)
    {
        // Parent folders are created first, and any existing file is overwritten.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// Unlike GetStringFromFile there is no existence check here, so a missing file throws from
    /// File.ReadAllText before CEnc.Decrypt is reached.
    /// </summary>
    public string ReadFileEnc(string path)
    {
        return CEnc.Decrypt(File.ReadAllText(path));
    }

    public void WriteFileEnc(string path, string text)
    {
        WriteFile(path, CEnc.Encrypt(text));
    }

    /// <summary>
    /// Both overloads return an enumerator that must be run as a coroutine; this one passes the
    /// body as text, and the other passes the uri together with the raw bytes.
    /// </summary>
    public IEnumerator onloadData(string uri, Action<string> ok, Action fail)
    {
        return Load(uri, req => ok(req.downloadHandler.text), fail);
    }

    public IEnumerator onloadData(string uri, Action<string, byte[]> ok, Action fail)
    {
        return Load(uri, req => ok(uri, req.downloadHandler.data), fail);
    }

    /// <summary>
    /// ok runs before the request is disposed, so the download handler is still readable inside the
    /// callbacks; fail gets no error detail beyond the logged warning.
    /// </summary>
    private IEnumerator Load(string uri, Action<UnityWebRequest> ok, Action fail)
    {
        UnityWebRequest req = UnityWebRequest.Get(uri);
        yield return req.SendWebRequest();
        if (req.isNetworkError || req.isHttpError)
        {
            _l.w("load fail:" + uri + "," + req.error);
            req.Dispose();
            fail?.Invoke();
            yield break;
        }
        ok(req);
        req.Dispose();
    }

    /// <summary>
    /// Reports progress once per frame, writes the body to localPath after creating its folders,
    /// and then calls done with true only if both the request and the write succeeded.
    /// timeoutSeconds goes to UnityWebRequest.timeout, where 0 means no timeout.
    /// </summary>
    public IEnumerator DownloadFile(int timeoutSeconds, string url, string localPath, Action<int> percent, Action<bool> done)
    {
        UnityWebRequest req = UnityWebRequest.Get(url);
        req.timeout = timeoutSeconds;
        req.SendWebRequest();
        while (!req.isDone)
        {
            // The cast truncates, so progress 0.999 reports 99; 100 is reported only after a
            // successful write.
            percent?.Invoke((int)(req.downloadProgress * 100));
            yield return null;
        }
        bool success = !(req.isNetworkError || req.isHttpError);
        if (success)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                File.WriteAllBytes(localPath, req.downloadHandler.data);
                percent?.Invoke(100);
            }
            catch (Exception e)
            {
                _l.e(e);
                success = false;
            }
        }
        else
        {
            _l.e("download fail:" + url + "," + req.error);
        }
        req.Dispose();
        done(success);
    }

    /// <summary>
    /// Tries each GameMgr search path in order and returns the first dir + name that exists; the
    /// path is plain concatenation, so each entry needs its own trailing separator.
    /// </summary>
    public string GetLuaFullPath(string name, ref bool found)
    {
        foreach (string dir in GameMgr.Instance.SearchPaths)
        {
            string path = dir + name;
            if (File.Exists(path))
            {
                found = true;
                return path;
            }
        }
        found = false;
        return null;
    }

    /// <summary>
    /// The key is name alone, so two paths with the same name share one entry; a missing file is
    /// not cached and is read again on the next call.
    /// </summary>
    public byte[] GetCacheLuaFile(string name, string path)
    {
        if (!luaFiles.TryGetValue(name, out byte[] bytes))
        {
            bytes = GetBytesFromFile(path);
            if (bytes != null)
            {
                luaFiles[name] = bytes;
            }
        }
        return bytes;
    }

    /// <summary>
    /// Clears only the Lua byte cache.
    /// </summary>
    public void clearFilePath()
    {
        luaFiles.Clear();
    }
}
