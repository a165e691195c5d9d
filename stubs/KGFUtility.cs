// Stand-in for KGFUtility of the KGF toolkit (global namespace), which can't be had here: the string helpers the game calls.
using System.Collections.Generic;

public static class KGFUtility
{
    public static string RemoveFileExtension(string theFileName)
    {
        int dot = theFileName.LastIndexOf('.');
        int sep = theFileName.LastIndexOfAny(new[] { '/', '\\' });
        return dot > sep ? theFileName.Substring(0, dot) : theFileName;
    }

    public static string GetFileNameFromFilePath(string theFilePath)
    {
        return GetLastPart(GetLastPart(theFilePath, '/'), '\\');
    }

    public static string GetLastPart(string theString, char theSeparator)
    {
        return theString.Substring(theString.LastIndexOf(theSeparator) + 1);
    }

    public static string JoinToString<T>(this IEnumerable<T> theList, string theSeparator)
    {
        return string.Join(theSeparator, theList);
    }
}
