// Stand-in for the Unity engine (not Unity itself): asset bundles (a bundle file is a zip; asset names
// are its lower-cased entry names), textures, sprites, audio clips, materials and sphere-collider raycasts.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                var ab = new AssetBundle { name = Path.GetFileName(path) };
                using (var zip = ZipFile.OpenRead(path))
                    foreach (var e in zip.Entries.Where(e => e.Name != ""))
                        using (var s = e.Open())
                        using (var m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            ab.entries[e.FullName.ToLower()] = m.ToArray();
                        }
                return ab;
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to open archive file: " + path + " " + e.Message);
                return null;
            }
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path), done = true, progress = 1 };
        }

        public string[] GetAllAssetNames() { return entries.Keys.ToArray(); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        public Object LoadAsset(string name, Type type)
        {
            if (destroyed) throw new InvalidOperationException("AssetBundle " + this.name + " was unloaded");
            name = name.ToLower();
            if (!loaded.TryGetValue(name, out var obj) && entries.TryGetValue(name, out var data))
            {
                string asset = Path.GetFileNameWithoutExtension(name);
                if (name.EndsWith(".png") || name.EndsWith(".jpg")) obj = Texture2D.FromHeader(data);
                else if (name.EndsWith(".wav") || name.EndsWith(".mp3")) obj = new AudioClip();
                else if (name.EndsWith(".prefab"))
                    obj = new GameObject(asset, EngineHost.prefabs.TryGetValue(name, out var b) ? b : () => new GameObject(asset));
                else obj = new Object();
                obj.name = asset;
                loaded[name] = obj;
            }
            return type.IsInstanceOfType(obj) ? obj : null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in loaded.Values) o.destroyed = true;
            destroyed = true;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Size from the PNG IHDR chunk or the JPEG start-of-frame marker.
        internal static Texture2D FromHeader(byte[] d)
        {
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P')
                return new Texture2D(d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19], d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23]);
            for (int i = 2; i + 8 < d.Length;)
            {
                if (d[i] != 0xFF) break;
                int marker = d[i + 1], len = d[i + 2] << 8 | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xC3)
                    return new Texture2D(d[i + 7] << 8 | d[i + 8], d[i + 5] << 8 | d[i + 6]);
                i += 2 + len;
            }
            return new Texture2D(0, 0);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture.name };
        }
    }

    public class AudioClip : Object { }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    public class Renderer : Component
    {
        public Material[] materials { get; set; } = new Material[0];
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        // Nearest enabled sphere collider on an active object that the ray meets within maxDistance.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            var dir = direction.normalized;
            foreach (var c in AllColliders())
            {
                var s = c.transform.lossyScale;
                float r = c.radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                Vector3 oc = origin - c.transform.TransformPoint(c.center);
                float b = Vector3.Dot(oc, dir), disc = b * b - (oc.sqrMagnitude - r * r);
                if (disc < 0) continue;
                float t = -b - (float)Math.Sqrt(disc);
                if (t < 0) t = -b + (float)Math.Sqrt(disc);
                if (t < 0 || t > maxDistance || (hitInfo.collider != null && t >= hitInfo.distance)) continue;
                hitInfo = new RaycastHit { collider = c, distance = t };
            }
            return hitInfo.collider != null;
        }

        static IEnumerable<SphereCollider> AllColliders()
        {
            return EngineHost.roots.ToList().SelectMany(r => r.GetComponentsInChildren<SphereCollider>()).Where(c => c.enabled);
        }
    }
}
