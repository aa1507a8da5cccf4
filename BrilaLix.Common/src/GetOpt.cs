using System;
using System.Globalization;
using System.Reflection;

namespace BrilaLix.Common
{
    /// <summary>
    /// Command-line options: the public fields of a subclass are the options. Accepts -name,
    /// -name=value, -name value and /name; a bool field is a switch.
    /// </summary>
    public class GetOpt
    {
        public void Parse(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                int pos = OptionPos(args[i]);
                if (pos == 0)
                    continue;
                object value = null;
                string key = args[i].Substring(pos);
                SplitOptionAndValue(ref key, ref value);
                FieldInfo field = GetMemberField(key);
                if (field == null)
                    continue;
                if (field.FieldType == typeof(bool))
                    field.SetValue(this, value == null || bool.Parse((string)value));
                else if (value != null || i + 1 < args.Length)
                    field.SetValue(this, Convert.ChangeType(value ?? args[++i], field.FieldType, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Length of the option prefix ("-", "--" or "/"); 0 for an argument that is no option.
        /// </summary>
        protected int OptionPos(string arg)
        {
            if (arg.StartsWith("--"))
                return 2;
            return (arg.StartsWith("-") || arg.StartsWith("/")) ? 1 : 0;
        }

        /// <summary>
        /// Splits "name=value" into the name and the value; value stays null without "=".
        /// </summary>
        protected void SplitOptionAndValue(ref string key, ref object value)
        {
            int pos = key.IndexOf('=');
            if (pos < 0)
                return;
            value = key.Substring(pos + 1);
            key = key.Substring(0, pos);
        }

        protected FieldInfo GetMemberField(string key)
        {
            return GetType().GetField(key, BindingFlags.Public | BindingFlags.Instance);
        }
    }
}
