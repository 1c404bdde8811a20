using System;
using System.Collections.Specialized;
using System.IO;

namespace LandaLin.Core.Utility
{
    /// <summary>
    /// The site's settings ("pilot") file: one "key=value" a line; blank lines and lines starting
    /// with '#' are skipped. A relative path is taken from the site's root.
    /// </summary>
    public static class Pilot
    {
        private static NameValueCollection settings = new NameValueCollection();

        public static NameValueCollection Access { get { return settings; } }

        /// <summary>Loads the file. The application name and the flag are accepted as the site passes them; the file is read once.</summary>
        public static void Initialize(string path, string applicationName, bool watchForChanges)
        {
            if (!Path.IsPathRooted(path))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);

            NameValueCollection loaded = new NameValueCollection();
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Trim();
                int separator = text.IndexOf('=');
                if (text.Length == 0 || text.StartsWith("#") || separator <= 0)
                    continue;
                loaded[text.Substring(0, separator).Trim()] = text.Substring(separator + 1).Trim();
            }
            settings = loaded;
        }

        /// <summary>True for a setting's value of "true" (any case) or "1".</summary>
        public static bool IsTrue(string value)
        {
            return value != null && (value.Trim() == "1" || value.Trim().Equals("true", StringComparison.OrdinalIgnoreCase));
        }
    }
}
