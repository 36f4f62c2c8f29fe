using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Caches one scene object per type so repeated lookups skip a scene search.
/// </summary>
public static class InstanceFinder {

    private static Dictionary<Type, UnityEngine.Object> sInstances = new Dictionary<Type, UnityEngine.Object>();

    /// <summary>
    /// If a call to Find<T> has been recorded before, use the cached result. Otherwise, call FindObjectOfType<T>, which
    /// is expensive - so don't call Find<T> in Update or FixedUpdate.
    /// </summary>
    public static T Find<T>() where T : UnityEngine.Object {
        Type type = typeof(T);
        UnityEngine.Object result;
        // A destroyed Unity object compares equal to null, so a cached entry whose object was
        // destroyed, for example by a scene change, is looked up again.
        if (!sInstances.TryGetValue(type, out result) || result == null) {
            result = UnityEngine.Object.FindObjectOfType<T>();
            // A null result is stored as well, so the next call searches again rather than
            // returning it.
            sInstances[type] = result;
        }

        return (T)result;
    }

    /// <summary>
    /// This method isn't required, but if you're switching scenes a lot, it may be useful to call
    /// it every so often to clear out any null-valued keys.
    /// </summary>
    public static void CollectGarbage() {
        // ToArray copies the matches first, so entries can be removed without changing the
        // dictionary during enumeration.
        var deadKeys = sInstances.Where(pair => pair.Value == null).ToArray();
        foreach (var deadKey in deadKeys) {
            sInstances.Remove(deadKey.Key);
        }
    }
}
