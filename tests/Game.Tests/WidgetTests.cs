/*
 * Exercises UI helpers in a simulated engine: an outline mesh effect, a generic list pool, a
 * paging scroll view that snaps and loops, shader reapplication per platform and a named reference
 * counter. Each test first calls TestEnv.Reset so logs, platform and pooled objects from other
 * tests do not leak in. TestEnv.Frames advances frames so animated moves and per-frame components
 * run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// J18 OutlineEx, PageView, ListPool, ReApplyShaders, AbObject.
public class WidgetTests
{
    [Fact]
    public void OutlineExDrawsFourShiftedCopiesUnderTheText()
    {
        TestEnv.Reset();
        var go = new GameObject("t", typeof(RectTransform));
        go.AddComponent<Text>().color = new Color(1, 1, 1, 0.5f);
        var o = go.AddComponent<OutlineEx>();
        o.effectDistance = new Vector2(1, 2);
        o.effectColor = Color.blue;
        o.isEffectByTextColor = true;
        var vh = new VertexHelper();
        var v = new UIVertex { position = new Vector3(10, 20, 0), color = Color.white };
        vh.AddUIVertexTriangleStream(new List<UIVertex> { v, v, v });
        o.ModifyMesh(vh);
        var outV = new List<UIVertex>();
        vh.GetUIVertexStream(outV);
        // Four shifted copies of the three-vertex triangle come before the original, so 5 × 3 = 15
        // vertices.
        Assert.Equal(15, outV.Count);
        // With distance (1, 2) the vertex at (10, 20) is copied at (10 ± 1, 20 ± 2); the original
        // comes last, unmoved.
        var shifts = new[] { (11f, 22f), (11f, 18f), (9f, 22f), (9f, 18f), (10f, 20f) };
        Assert.Equal(shifts, Enumerable.Range(0, 5).Select(i => (outV[i * 3].position.x, outV[i * 3].position.y)));
        // Copies take the blue effect color (r 0, b 1) but, as isEffectByTextColor is set, the
        // text's alpha of 0.5.
        Assert.Equal((0f, 1f, 0.5f), (outV[0].color.r, outV[11].color.b, outV[11].color.a));
        // The original triangle keeps its own white vertex color.
        Assert.Equal(Color.white.ToString(), outV[12].color.ToString());

        go.SetActive(false);
        o.ModifyMesh(vh);
        // On an inactive object ModifyMesh adds nothing, so the count stays 15.
        Assert.Equal(15, vh.currentVertCount);

        var list = ListPool<int>.Get();
        list.Add(1);
        ListPool<int>.Release(list);
        // Get hands back the same released list, and it comes back emptied.
        Assert.Same(list, ListPool<int>.Get());
        Assert.Empty(list);
        ListPool<int>.Release(list);
        ObjectPool.Instance.ReleaseAll();
        // ReleaseAll drops the pooled instances, so the next Get creates a new list.
        Assert.NotSame(list, ListPool<int>.Get());
    }

    static float Pos(PageView p) { return p.GetComponent<ScrollRect>().horizontalNormalizedPosition; }

    // Drags from the current position to `to`, lets the page settle; the position when let go.
    static float Drag(PageView p, float to)
    {
        var e = new PointerEventData();
        p.OnBeginDrag(e);
        p.GetComponent<ScrollRect>().horizontalNormalizedPosition = to;
        p.OnDrag(e);
        p.OnEndDrag(e);
        // Read before the settle frames, so the result shows any jump made on release.
        float at = Pos(p);
        TestEnv.Frames(20);
        return at;
    }

    [Fact]
    public void PageViewPagesSnapsAndLoops()
    {
        TestEnv.Reset();
        var go = new GameObject("pv", typeof(RectTransform), typeof(ScrollRect));
        ((RectTransform)go.transform).sizeDelta = new Vector2(100, 50);
        var p = go.AddComponent<PageView>();
        p.content = (RectTransform)new GameObject("c", typeof(RectTransform)).transform;
        for (int i = 0; i < 5; i++) new GameObject("p" + i).transform.SetParent(p.content);
        var turns = new List<int>();
        p.pageTurn = turns.Add;
        p.Init();
        // Five children at the view's 100 width give content 500 wide.
        Assert.Equal((500f, 0), (p.content.sizeDelta.x, p.GetPageIndex()));
        p.pageTo(2, false);
        // Page 2 of 5 sits at 2 / (5 − 1) = 0.5.
        Assert.Equal((0.5f, 2), (Pos(p), p.GetPageIndex()));
        p.pageTo(3, true);
        TestEnv.Frames(20);
        Assert.Equal((0.75f, 3), (Pos(p), p.GetPageIndex()));
        p.pageTo(5, true);
        // Only pages 0 to 4 exist, so page 5 logs this message.
        Assert.True(TestEnv.Logged("页码不存在"));

        Drag(p, 0.6f);   // slow and far: nearest page
        Assert.Equal((0.5f, 2), (Pos(p), p.GetPageIndex()));
        // From 0.5, a short move toward 0.45 goes on to the next page at 0.25 rather than snapping
        // back.
        Drag(p, 0.45f);  // short flick: carries on to the next page
        Assert.Equal(0.25f, Pos(p));
        Drag(p, 0.9f);   // held to one page away
        Assert.Equal(0.5f, Pos(p));
        // The immediate jump to page 2 is not reported; the animated turn and each drag are.
        Assert.Equal(new[] { 3, 2, 1, 2 }, turns);

        p.Init(true);
        Assert.Equal((0.25f, 1), (Pos(p), p.GetPageIndex()));
        // At release the view has already jumped to 1, the end, then slides to page 3 at 0.75.
        Assert.Equal(1f, Drag(p, 0.05f)); // onto the first page: jumps to the last, slides to the one before
        Assert.Equal((0.75f, 3), (Pos(p), p.GetPageIndex()));

        // A single page sits at 0, and a drag settles back on it.
        var one = new GameObject("pv1", typeof(RectTransform), typeof(ScrollRect)).AddComponent<PageView>();
        one.content = (RectTransform)new GameObject("c1", typeof(RectTransform)).transform;
        new GameObject("only").transform.SetParent(one.content);
        one.Init();
        Drag(one, 0.3f);
        // With one page the view returns to 0 after the drag.
        Assert.Equal((0f, 0), (Pos(one), one.GetPageIndex()));
    }

    [Fact]
    public void ShadersReappliedOnMacEditorOnlyAndAbObjectReferences()
    {
        TestEnv.Reset();
        foreach (var platform in new[] { RuntimePlatform.LinuxPlayer, RuntimePlatform.OSXEditor })
        {
            var shader = new Shader { name = "UI/Default" };
            var go = new GameObject("r");
            go.AddComponent<Renderer>().materials = new[] { new Material { shader = shader } };
            go.AddComponent<ReApplyShaders>();
            Application.platform = platform;
            try { TestEnv.Frames(1); }
            finally { Application.platform = RuntimePlatform.LinuxPlayer; }
            var now = go.GetComponent<Renderer>().materials[0].shader;
            // Only on the macOS editor is the shader replaced, by another one with the same name.
            Assert.Equal((platform == RuntimePlatform.OSXEditor, "UI/Default"), (now != shader, now.name));
        }

        var ab = new AbObject { Name = "ab", Length = 1536 };
        ab.Release("a");
        ab.Retain("a");
        ab.Retain("a");
        ab.Retain("b");
        ab.Release("a");
        ab.Release("c");
        // "c" was never retained, so its release is logged.
        Assert.True(TestEnv.Logged("ab not exists referenceName[c]"));
        // Reference is 2 because a was retained twice and released once, and b once; 1536 bytes
        // print as 1.50KB.
        Assert.Equal("Use:0, \tReference:2, \tName:ab,     Length:1.50KB, \t[a,b,] \n", ab.ToString(4));
    }
}
