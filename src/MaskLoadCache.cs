/*
 * Carries mask placements across a scene reload in static fields, which survive the scene load.
 * LoadScene saves a map from owner key to mask source names, and each MaskAccepter in the reloaded
 * scene takes only its own entry, once. The cache empties after the last entry is taken or when
 * Clear is called.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MaskLoadCache
{
    private static string _pendingSceneName;
    private static Dictionary<string, List<string>> _pendingMaskNamesByOwner;

    public static void SaveForReload(string sceneName, Dictionary<string, List<string>> maskSourceNamesByOwner)
    {
        _pendingSceneName = sceneName;
        // Copies the outer dictionary; the inner lists are the same instances passed in.
        _pendingMaskNamesByOwner = maskSourceNamesByOwner != null
            ? new Dictionary<string, List<string>>(maskSourceNamesByOwner)
            : new Dictionary<string, List<string>>();
    }

    public static bool TryConsumeForOwner(string sceneName, string ownerKey, out List<string> maskSourceNames)
    {
        // A different scene name, an empty cache or an unknown owner all return false.
        if (_pendingSceneName == sceneName && _pendingMaskNamesByOwner != null && _pendingMaskNamesByOwner.TryGetValue(ownerKey, out var names))
        {
            // The caller gets its own copy, and removing the entry makes a second call for the
            // same owner return false.
            maskSourceNames = new List<string>(names);
            _pendingMaskNamesByOwner.Remove(ownerKey);
            if (_pendingMaskNamesByOwner.Count == 0)
            {
                _pendingSceneName = null;
                _pendingMaskNamesByOwner = null;
            }
            return true;
        }

        maskSourceNames = null;
        return false;
    }

    public static void Clear()
    {
        _pendingSceneName = null;
        _pendingMaskNamesByOwner = null;
    }
}
