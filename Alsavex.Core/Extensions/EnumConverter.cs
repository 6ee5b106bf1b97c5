using System;

namespace Alsavex.Core.Extensions
{
    public static class EnumConverter
    {
        /// <summary>
        /// The enum member named by the value, ignoring case; the default when the value is null
        /// or names no member.
        /// </summary>
        public static TEnum ConvertToEnum<TEnum>(string value, TEnum @default) where TEnum : struct
        {
            return Enum.TryParse(value, true, out TEnum result) && Enum.IsDefined(typeof(TEnum), result)
                ? result
                : @default;
        }
    }
}
