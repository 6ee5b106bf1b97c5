/*
 * Reads a named child element of a MediaInfo XML track as an int, a double or a string, returning
 * a default when the child is missing. All three overloads go through Parse, which looks up the
 * child and applies a conversion for its type. Numeric conversions use en-US unless a culture is
 * passed in.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Alsavex.MediaProcessing.Metadata
{
    internal static class MediaInfoExtensionMethods
    {
        static readonly CultureInfo DefaultCulture = new CultureInfo("en-US");

        public static int GetSubelementValue(this XElement element, string childElementName, int defaultValue = 0, CultureInfo cultureInfo = null)
        {
            return Parse(
                element,
                childElementName,
                defaultValue,
                value =>
                {
                    int result;
                    // The Integer style rejects decimals, so "25.000" returns defaultValue rather
                    // than 25.
                    return int.TryParse(value, NumberStyles.Integer, cultureInfo ?? DefaultCulture, out result) ? result : defaultValue;
                });
        }

        public static double GetSubelementValue(this XElement element, string childElementName, double defaultValue = 0d, CultureInfo cultureInfo = null)
        {
            return Parse(
                element,
                childElementName,
                defaultValue,
                value =>
                {
                    double result;
                    // NumberStyles.Any accepts thousands separators and decimals, so "1,234.5"
                    // gives 1234.5 under en-US. Text that cannot be parsed returns defaultValue
                    // rather than throwing.
                    return double.TryParse(value, NumberStyles.Any, cultureInfo ?? DefaultCulture, out result) ? result : defaultValue;
                });
        }

        public static string GetSubelementValue(this XElement element, string childElementName, string defaultValue = "")
        {
            return Parse(
                element,
                childElementName,
                defaultValue,
                value => value);
        }

        /// <summary>
        /// Any exception thrown by the conversion is rethrown as a FormatException that names the
        /// child element and its text.
        /// </summary>
        static T Parse<T>(XElement element, string childElementName, T defaultValue, Func<string, T> parse)
        {
            var childElement = element.Element(childElementName);
            if (childElement == null)
                return defaultValue;

            try
            {
                return parse(childElement.Value);
            }
            catch (Exception)
            {
                throw new FormatException(string.Format("Could not parse the value for field {0}. Value was '{1}'.", childElement, childElement.Value));
            }
        }
    }
}
