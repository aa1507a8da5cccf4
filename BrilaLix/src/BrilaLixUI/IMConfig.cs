using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BrilaLix.BrilaLixUI
{
    public enum KeyActionType
    {
        None,
        Combo
    }

    /// <summary>
    /// One key-map action. Its properties, by action type, are what a key binding is looked up in.
    /// </summary>
    public class IMAction
    {
        internal static Dictionary<KeyActionType, Dictionary<string, PropertyInfo>> DictPropertyInfo = new Dictionary<KeyActionType, Dictionary<string, PropertyInfo>>
        {
            { KeyActionType.Combo, typeof(Combo).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).ToDictionary(p => p.Name) }
        };

        public KeyActionType Type { get; set; }

        /// <summary>
        /// The schemes the action belongs to; none means every scheme.
        /// </summary>
        public List<string> Tags { get; set; }

        public object this[string property]
        {
            get { return DictPropertyInfo[Type][property].GetValue(this); }
        }
    }

    /// <summary>
    /// The key map of the app being edited: its actions and the texts of their descriptions.
    /// </summary>
    public class IMConfig
    {
        public static IMConfig Instance { get; internal set; } = new IMConfig();

        public List<IMAction> Primitives { get; set; } = new List<IMAction>();

        public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();

        public string GetUIString(string key)
        {
            string text;
            return key != null && Strings.TryGetValue(key, out text) ? text : key;
        }

        public void AddString(string key)
        {
            if (key != null && !Strings.ContainsKey(key))
                Strings[key] = key;
        }
    }
}
