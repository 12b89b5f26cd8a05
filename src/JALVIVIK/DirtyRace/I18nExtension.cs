/*
 * String helpers: i18n looks text up in the I18n singleton, falling back to the id, and its
 * generic form formats that text with one value. ToEnum parses enum names ignoring case, and
 * escape and unescape swap commas with %2c.
 */
namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Extensions for the I18n class.
    /// </summary>
    public static class I18nExtension
    {
        public static string i18n(this string str)
        {
            return I18n.Instance.Get(str);
        }

        // format value into i18n id
        public static string i18n<T>(this string str, T value)
        {
            return string.Format(I18n.Instance.Get(str), value);
        }

        public static T ToEnum<T>(this string value)
        {
            return (T)System.Enum.Parse(typeof(T), value, true);
        }

        public static string escape(this string str)
        {
            return str.Replace(",", "%2c");
        }

        public static string unescape(this string str)
        {
            return str.Replace("%2c", ",");
        }
    }
}
