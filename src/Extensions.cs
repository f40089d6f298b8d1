/*
 * Splits on commas and trims each piece, so "a, b ,c" gives "a", "b" and "c"; empty pieces are
 * kept.
 */
using UnityEngine;

public static class Extensions
{
    public static string[] SplitString(string s)
    {
        string[] sa = s.Split(',');
        for (int i = 0; i < sa.Length; i++)
        {
            sa[i] = sa[i].Trim();
        }
        return sa;
    }
}
