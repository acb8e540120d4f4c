using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: each starts an empty world on a fresh data folder, and builds scene objects the way
/// the game's scenes hold them (tags, wired fields, blank placeholders for art and sound).
/// </summary>
public abstract class GameTest
{
    protected GameTest()
    {
        Host.Reset();
        Host.Echo = false;
    }

    protected static GameObject Make(string name, string tag = null, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        if (tag != null) go.tag = tag;
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    protected static T Add<T>(string name, string tag = null, Transform parent = null) where T : Component
        => Make(name, tag, parent).AddComponent<T>();

    /// <summary>The save object, tagged gameData, with the 39 unlock slots a scene gives it (first character and weapon owned).</summary>
    protected static DataScript GameData(int gold = 0)
    {
        DataScript data = null;
        Host.Build(() =>
        {
            data = Add<DataScript>("GameData", "gameData");
            for (int i = 0; i < 39; i++)
            {
                data.CharactersUnlocked.Add(i == 0);
                data.WeaponUnlocked.Add(i == 0);
            }
            data.EarnGold(gold);
        });
        return data;
    }

    protected static List<T> Blanks<T>(int count) where T : Object, new()
    {
        var list = new List<T>();
        for (int i = 0; i < count; i++) list.Add(new T());
        return list;
    }
}
