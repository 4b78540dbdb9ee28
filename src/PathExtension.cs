/*
 * Joins any number of path parts by applying Path.Combine from left to right.
 */
using System.IO;

public static class PathExtension
{
    public static string Combine(params string[] path)
    {
        // No parts gives an empty string, and a single part is returned unchanged.
        if (path.Length == 0)
            return "";

        string combined = path[0];

        for (int i = 1; i < path.Length; ++i)
        {
            combined = Path.Combine(combined, path[i]);
        }

        return combined;
    }
}
