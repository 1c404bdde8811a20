using System;
using System.IO;

namespace VellevanX.Core.Helpers
{
    public static class StringHelper
    {
        /// <summary>The text of a file; a relative path is taken from the site's root.</summary>
        public static string ReadAllText(string path)
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
        }
    }
}
