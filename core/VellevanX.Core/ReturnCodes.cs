using System;
using System.Security;

namespace VellevanX.Core
{
    public enum ReturnCodes
    {
        SUCCESS = 0,
        RETCODE_SUCCESS = 1,
        RETCODE_UNKNOWN = 2,
        UNSPECIFIED_FAILURE = 3,
        WS_FAILURE_INVALID_TOKEN = 4,
        WS_FAILURE_TOKEN_EXPIRED = 5
    }

    /// <summary>The XML answer of the site's helper pages: &lt;result code="n" status="NAME"&gt;fragment&lt;/result&gt;.</summary>
    public static class ReturnCodesHelper
    {
        public static string BuildResultXML(ReturnCodes code)
        {
            return Build(code, null);
        }

        public static string BuildResultXML(ReturnCodes code, string xmlFragment)
        {
            return Build(code, xmlFragment);
        }

        internal static string Build(Enum code, string xmlFragment)
        {
            // code.ToString() gives the member's name, escaped for the attribute. The fragment
            // goes in as-is, so it must already be well-formed XML. SUCCESS gives code="0"
            // status="SUCCESS".
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><result code=\"{0}\" status=\"{1}\">{2}</result>",
                Convert.ToInt32(code), SecurityElement.Escape(code.ToString()), xmlFragment);
        }
    }
}
