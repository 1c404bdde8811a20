using System.Text.RegularExpressions;
using LandaLin.Core.Enums;

namespace LandaLin.Core.Helpers
{
    public static class StringHelper
    {
        /// <summary>The text of a file; a relative path is taken from the site's root.</summary>
        public static string ReadAllText(string path)
        {
            return VellevanX.Core.Helpers.StringHelper.ReadAllText(path);
        }
    }

    public static class SanitizeString
    {
        /// <summary>The text without the characters that could make markup or split an e-mail header: &lt; &gt; " ' &amp; and line breaks.</summary>
        public static string RemoveDangerousCharaters(string text)
        {
            return text == null ? null : Regex.Replace(text, "[<>\"'&\r\n]", "");
        }
    }

    public static class ReturnCodesHelper
    {
        public static string BuildResultXML(ReturnCodes code)
        {
            return VellevanX.Core.ReturnCodesHelper.Build(code, null);
        }
    }
}
