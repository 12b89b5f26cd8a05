/*
 * Returns the text after the last separator, a dot by default: "a.b.c" gives "c", and text without
 * a separator comes back unchanged.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph
{
    internal static class StringBuilderExtensions
    {
        public static string GetLastPart(this string str, char separator = '.'){
            int dotPosition = str.LastIndexOf(separator);
            if(dotPosition > -1) str = str.Substring(dotPosition +1);
            return str;
        }
    }
}
