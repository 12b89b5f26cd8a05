using System.Globalization;
using System.Text;
using UnityEngine;

namespace JALVIVIK
{
    /// <summary>
    /// Extensions for the StringBuilder class: numbers and race times.
    /// </summary>
    public static class StringBuilderExtension
    {
        // append an integer, left padded with zeros to padAmount digits
        public static StringBuilder Concat(this StringBuilder sb, int value, int padAmount = 0)
        {
            // "D0" adds no padding. A negative value keeps its minus sign before the zeros, so -5
            // padded to 2 gives -05.
            return sb.Append(value.ToString("D" + padAmount, CultureInfo.InvariantCulture));
        }

        // append a time in seconds as mm:ss, or mm:ss.hh with hundredths
        public static StringBuilder AppendTime(this StringBuilder sb, float time, bool hundredths = false)
        {
            int seconds = Mathf.FloorToInt(time);
            // Minutes are not capped: 3725 s gives 62:05.
            sb.Concat(seconds / 60, 2);
            sb.Append(':');
            sb.Concat(seconds % 60, 2);
            if (hundredths)
            {
                sb.Append('.');
                // Hundredths are truncated, not rounded: 12.349 gives .34.
                sb.Concat(Mathf.FloorToInt((time - Mathf.Floor(time)) * 100f), 2);
            }
            return sb;
        }

        // the time as a string, made in the cleared builder
        public static string GetTimeString(this StringBuilder sb, float time, bool hundredths = false)
        {
            // The caller's builder is cleared first, so its earlier contents are lost.
            sb.Clear();
            sb.AppendTime(time, hundredths);
            return sb.ToString();
        }
    }
}
