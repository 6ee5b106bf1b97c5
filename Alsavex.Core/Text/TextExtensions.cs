using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Alsavex.Core.Text
{
    /// <summary>
    /// Text helpers for log lines, messages and paths.
    /// </summary>
    public static class TextExtensions
    {
        private static readonly string[] ByteUnits = { "B", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// Type, message and stack trace of the exception and all its inner exceptions; empty for
        /// null.
        /// </summary>
        public static string ToExceptionString(this Exception exception)
        {
            return exception?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The messages of the exception and its inner exceptions, one per line.
        /// </summary>
        public static string ToExceptionMessageString(this Exception exception)
        {
            return GetMessages(exception).Distinct().ToSeparatedString(Environment.NewLine);
        }

        private static IEnumerable<string> GetMessages(Exception exception)
        {
            if (exception == null)
                yield break;

            yield return exception.Message;

            var inner = exception is AggregateException aggregate
                ? aggregate.InnerExceptions
                : (IEnumerable<Exception>) new[] { exception.InnerException };
            foreach (var message in inner.SelectMany(GetMessages))
                yield return message;
        }

        /// <summary>
        /// Shortens the text to at most maxLength characters, the ellipsis included.
        /// </summary>
        public static string TrimString(this string text, int maxLength, string ellipsis)
        {
            if (text == null || text.Length <= maxLength)
                return text;
            if (maxLength <= 0)
                return string.Empty;

            ellipsis = ellipsis ?? string.Empty;
            return ellipsis.Length >= maxLength
                ? text.Substring(0, maxLength)
                : text.Substring(0, maxLength - ellipsis.Length) + ellipsis;
        }

        /// <summary>
        /// The first maxLength characters of the text; null stays null.
        /// </summary>
        public static string CutString(this string text, int maxLength)
        {
            return text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);
        }

        /// <summary>
        /// The items joined by the separator, each one enclosed in quote; a null list gives "".
        /// </summary>
        public static string ToSeparatedString<T>(this IEnumerable<T> items, string separator = ", ", string quote = "")
        {
            return items == null ? string.Empty : string.Join(separator, items.Select(item => quote + item + quote));
        }

        public static string ToSeparatedString<T>(this IEnumerable<T> items, Func<T, string> selector, string separator = ", ")
        {
            return items == null ? string.Empty : string.Join(separator, items.Select(selector));
        }

        /// <summary>
        /// A readable size such as "512 B" or "1.5 MB" (units of 1024).
        /// </summary>
        public static string ToBytesString(this long bytes)
        {
            double size = bytes;
            var unit = 0;
            while (Math.Abs(size) >= 1024 && unit < ByteUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return size.ToString("0.#", CultureInfo.InvariantCulture) + " " + ByteUnits[unit];
        }

        public static string ChangeFileExtension(this string fileName, string extension)
        {
            return Path.ChangeExtension(fileName, extension);
        }

        /// <summary>
        /// Joins a URL or path and a part with exactly one '/'; an empty base gives the part.
        /// </summary>
        public static string AppendToUrl(this string url, string part)
        {
            if (string.IsNullOrEmpty(url))
                return part;
            if (string.IsNullOrEmpty(part))
                return url;
            return url.TrimEnd('/') + "/" + part.TrimStart('/');
        }
    }
}
