/*
 * Settings for one RegValue entry: Key, Name, Value and JsonName strings plus ShouldExist,
 * ShouldMatch and IsJson flags; nothing here enforces how they combine.
 */
namespace BrilaLix.renviNo.Troubleshooter
{
    public class RegValue
    {
        public bool ShouldExist { get; set; }

        public bool ShouldMatch { get; set; }

        public bool IsJson { get; set; }

        public string Key { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string JsonName {get; set;}
    }
}
