using System;
using System.ComponentModel;

namespace VellevanX.Core.Helpers
{
    public static class FrameworkHelper
    {
        /// <summary>The value in the text (invariant culture), or null when it holds none.</summary>
        public static T? TryParse<T>(string text) where T : struct
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is NotSupportedException
                || ex.InnerException is FormatException || ex.InnerException is OverflowException)
            {
                return null;
            }
        }
    }

    public static class Extensions
    {
        /// <summary>1st, 2nd, 3rd, 4th, ... 11th, 12th, 13th, ... 21st.</summary>
        public static string ToOrdinal(this int number)
        {
            int lastTwo = number % 100;
            string suffix = lastTwo >= 11 && lastTwo <= 13 ? "th"
                : number % 10 == 1 ? "st" : number % 10 == 2 ? "nd" : number % 10 == 3 ? "rd" : "th";
            return number + suffix;
        }

        /// <summary>The value, or default(T) for DBNull.</summary>
        public static T NullIfDBNull<T>(this object value)
        {
            return value is DBNull ? default(T) : (T)value;
        }
    }
}
