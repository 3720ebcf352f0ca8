/*
 * Checks how UIDepthHelper places a particle object's renderers in the panel's draw order. The
 * fixture builds a panel with a sprite at depth 1, a label at depth 3 and an "fx" object with two
 * renderers that share one material. Each test calls UIDepthHelper.Begin on "fx" and steps frames
 * so the panel rebuilds. It then reads the render queues of the helper's draw call and of the
 * renderers' materials.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>UIDepthHelper puts a particle object's renderers into the panel's depth order.</summary>
public class DepthHelperTests : HostTest
{
    GameObject fx;
    /// <summary>
    /// Both child renderers get this one material, so the tests can tell a per-renderer queue apart
    /// from a queue written to the shared material.
    /// </summary>
    Material shared = new Material(Shader.Find("Particles/Additive"));
    Renderer[] renderers;

    public DepthHelperTests()
    {
        root.AddComponent<UIPanel>();
        GameObject below = new GameObject("below");
        below.transform.parent = root.transform;
        below.AddComponent<UISprite>().depth = 1;
        UILabel.Create(root).depth = 3;
        fx = new GameObject("fx");
        fx.transform.parent = root.transform;
        renderers = new[] { "spark", "smoke" }.Select(name =>
        {
            GameObject part = new GameObject(name);
            part.transform.parent = fx.transform;
            Renderer r = part.AddComponent<Renderer>();
            r.sharedMaterial = shared;
            return r;
        }).ToArray();
    }

    [Fact]
    public void Begin_DrawsTheRenderersAtTheHelpersPlaceInTheDepthOrder()
    {
        UIDepthHelper helper = UIDepthHelper.Begin(fx);
        helper.depth = 2;
        Frames(1);
        // At depth 2 the helper sits between the sprite (1) and the label (3), so it takes the
        // queue after the sprite's draw call.
        Assert.Equal(3001, helper.drawCall.renderQueue);
        // The helper's draw call only reserves a slot in the order. Its renderer stays off, and
        // its four vertices all have alpha 0.
        Assert.False(helper.drawCall.RendererEnable());
        // Reading r.material gives each renderer its own material instance, so the shared material
        // keeps its unset queue of -1.
        Assert.All(renderers, r => Assert.Equal(3001, r.material.renderQueue));
        Assert.Equal(-1, shared.renderQueue);
        Assert.Equal(4, helper.drawCall.verts.size);
        Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(0, helper.drawCall.cols[i].a));

        helper.depth = 5;
        Frames(1);
        // At depth 5 the helper is above the label, so it moves one queue higher.
        Assert.All(renderers, r => Assert.Equal(3002, r.material.renderQueue));
    }

    [Fact]
    public void ShareMaterial_SetsTheSharedMaterialsQueue()
    {
        // With the share flag set, the queue is written to the shared material and the renderers
        // keep it.
        UIDepthHelper.Begin(fx, true).depth = 2;
        Frames(1);
        Assert.Equal(3001, shared.renderQueue);
        Assert.All(renderers, r => Assert.Same(shared, r.sharedMaterial));
    }

    [Fact]
    public void End_RemovesTheHelperAndSetEnableSwitchesTheChildren()
    {
        UIDepthHelper helper = UIDepthHelper.Begin(fx);
        helper.SetEnable(false);
        Assert.All(renderers, r => Assert.False(r.gameObject.activeSelf));
        helper.SetEnable(true);
        Assert.All(renderers, r => Assert.True(r.gameObject.activeSelf));
        UIDepthHelper.End(fx);
        Assert.Null(fx.GetComponent<UIDepthHelper>());
        Frames(1);
        // The draw call is released on the frame after End, not at once.
        Assert.Null(helper.drawCall);
    }
}
