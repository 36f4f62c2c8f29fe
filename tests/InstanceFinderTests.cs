/*
 * Tests that InstanceFinder.Find keeps returning the object it first found for a type, even after
 * a fresh scene search would find another, and only looks again once that object is destroyed.
 * They also check that CollectGarbage removes entries for destroyed objects and keeps entries for
 * live ones.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// InstanceFinder caches one scene object a type.
/// </summary>
public class InstanceFinderTests
{
    // Two shops: the first in the scene's search order starts inactive, so a fresh search finds
    // the other one until it is switched on.
    private static GUI_shop TwoShops(out GUI_shop searchedLater)
    {
        Engine.Reset();
        GameObject hidden = new GameObject("HiddenShop");
        hidden.SetActive(false);
        searchedLater = hidden.AddComponent<GUI_shop>();
        GUI_shop found = new GameObject("Shop").AddComponent<GUI_shop>();
        // The hidden shop is still inactive here, so Find caches the second shop.
        Assert.Same(found, InstanceFinder.Find<GUI_shop>());
        hidden.SetActive(true);
        return found;
    }

    [Fact]
    public void FindKeepsItsObjectUntilItIsDestroyed()
    {
        Engine.Reset();
        Assert.Null(InstanceFinder.Find<GUI_shop>());
        GUI_shop found = TwoShops(out GUI_shop other);
        // A fresh search now finds the reactivated shop, so the Find below proves the cached
        // object is returned.
        Assert.Same(other, Object.FindObjectOfType<GUI_shop>());
        Assert.Same(found, InstanceFinder.Find<GUI_shop>());

        Object.Destroy(found.gameObject);
        // Destroy only takes effect once a frame runs.
        Engine.RunFrame(Scene.FrameTime);
        Assert.Same(other, InstanceFinder.Find<GUI_shop>());
    }

    [Fact]
    public void CollectGarbageDropsOnlyDeadEntries()
    {
        GUI_shop found = TwoShops(out GUI_shop other);
        GUI_Skilltree tree = new GameObject("Tree").AddComponent<GUI_Skilltree>();
        Assert.Same(tree, InstanceFinder.Find<GUI_Skilltree>());
        Assert.Null(InstanceFinder.Find<trade_control>());
        Object.Destroy(tree.gameObject);
        Engine.RunFrame(Scene.FrameTime);

        InstanceFinder.CollectGarbage();
        var cache = (Dictionary<System.Type, Object>)typeof(InstanceFinder).GetField("sInstances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // The destroyed tree and the trade_control miss leave no key, and only the live shop
        // remains.
        Assert.Equal(new[] { typeof(GUI_shop) }, cache.Keys);
        Assert.Same(found, InstanceFinder.Find<GUI_shop>());
    }
}
