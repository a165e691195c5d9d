/*
 * Small shared helpers: a plain value holder, an in-place list shuffle, repeatable seeded draws
 * and integer parsing with a fallback.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class GeneralState
{
    public int val;
    public PRIVIVAN.Model.PRIVIVANTime time;
    public float fval;
    public string sval;
    public PRIVIVAN.Model.ItemSet items;
}


public static class GeneralTools
{

    /// <summary>
    /// Extension, shuffles list
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1) {
            n--;
            // Fisher–Yates: position n swaps with a random index in 0..n, because the int Range
            // excludes its max.
            int k = UnityEngine.Random.Range(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }


    public static int getSeededRandom(int min, int max, int seed)
    {
        // Swaps in the seed for a single draw, then restores the previous global seed, so equal
        // arguments give equal results. max is exclusive.
        int oseed = UnityEngine.Random.seed;
        UnityEngine.Random.seed = seed;
        int result= UnityEngine.Random.Range(min, max); 
        UnityEngine.Random.seed = oseed;
        return result;
    }

    public static int ConvertDefault(string val, int defval=0)
    {
        int i = defval;
        // Unparsable input, including null, yields defval.
        if (!int.TryParse(val, out i))
            i = defval;
        return i;
    }

}
