using System.Collections.Generic;

/// <summary>
/// List helpers: in-place shuffle (on UnityEngine.Random, so Random.InitState seeds it) and shallow copy.
/// </summary>
public static class ListExtensions
{
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }

    public static List<T> Copy<T>(this List<T> list)
    {
        return new List<T>(list);
    }
}
