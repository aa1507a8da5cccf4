using System;

namespace BrilaLix.Common
{
    public static class EnumHelper
    {
        /// <summary>
        /// The enum value whose name is the text; the default for any other text, numbers included.
        /// </summary>
        public static T Parse<T>(string text, T defaultValue) where T : struct
        {
            return text != null && Enum.IsDefined(typeof(T), text) ? (T)Enum.Parse(typeof(T), text) : defaultValue;
        }
    }
}
