/*
 * Returns text unchanged, or fills it with string.Format and the given arguments; no translation
 * lookup takes place.
 */
using HtmlAgilityPack;

namespace ObbeNor
{
    public class Localization
    {
        public static string Translate(string txt)
        {
            return txt;
        }

        public static string Translate(string txt, params object[] objList)
        {
            return string.Format(txt, objList);
        }
    }
}
