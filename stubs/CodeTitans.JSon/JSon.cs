// Stand-in for the CodeTitans.JSon library, which no package registry serves: the reader, the
// object view and the mapping attributes the product calls. Parsing is handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace CodeTitans.JSon
{
    public interface IJSonObject
    {
        IJSonObject this[string name] { get; }
        bool BooleanValue { get; }
        string StringValue { get; }
        IEnumerable<KeyValuePair<string, IJSonObject>> ObjectItems { get; }
        T ToObjectValue<T>();
    }

    public class JSonReader
    {
        public IJSonObject ReadAsJSonObject(string text)
        {
            return ReadAsJSonObject(new StringReader(text));
        }

        public IJSonObject ReadAsJSonObject(TextReader reader)
        {
            using (JsonTextReader json = new JsonTextReader(reader) { DateParseHandling = DateParseHandling.None })
                return new JSonObject(JToken.ReadFrom(json));
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class JSonSerializableAttribute : Attribute
    {
        public bool AllowAllFields { get; set; }
        public bool IgnoreStatic { get; set; }
    }

    /// <summary>
    /// Maps a field or property to a JSON name; a missing member takes DefaultValue when
    /// SuppressThrowWhenMissing is set, else reading fails.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JSonMemberAttribute : Attribute
    {
        public JSonMemberAttribute(string name, object defaultValue = null)
        {
            Name = name;
            DefaultValue = defaultValue;
        }

        public string Name { get; }
        public object DefaultValue { get; }
        public bool SuppressThrowWhenMissing { get; set; }
    }

    class JSonObject : IJSonObject
    {
        private readonly JToken mToken;

        public JSonObject(JToken token)
        {
            mToken = token;
        }

        public IJSonObject this[string name]
        {
            get
            {
                JToken item = ((JObject)mToken)[name];
                if (item == null)
                    throw new KeyNotFoundException(name);
                return new JSonObject(item);
            }
        }

        public bool BooleanValue
        {
            get { return Convert.ToBoolean(((JValue)mToken).Value, CultureInfo.InvariantCulture); }
        }

        public string StringValue
        {
            get { return ToString(); }
        }

        public IEnumerable<KeyValuePair<string, IJSonObject>> ObjectItems
        {
            get { return ((JObject)mToken).Properties().Select(p => new KeyValuePair<string, IJSonObject>(p.Name, new JSonObject(p.Value))).ToList(); }
        }

        public T ToObjectValue<T>()
        {
            return mToken.ToObject<T>(JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new MemberResolver() }));
        }

        public override string ToString()
        {
            JValue value = mToken as JValue;
            return value != null ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : mToken.ToString(Formatting.None);
        }
    }

    /// <summary>
    /// Reads the JSonMember attributes of a type's fields and properties, public or not.
    /// </summary>
    class MemberResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            List<JsonProperty> properties = new List<JsonProperty>();
            foreach (MemberInfo member in type.GetFields(flags).Cast<MemberInfo>().Concat(type.GetProperties(flags)))
            {
                JSonMemberAttribute attribute = member.GetCustomAttribute<JSonMemberAttribute>();
                if (attribute == null)
                    continue;
                JsonProperty property = CreateProperty(member, memberSerialization);
                property.PropertyName = attribute.Name;
                property.Readable = property.Writable = true;
                property.DefaultValue = attribute.DefaultValue;
                property.DefaultValueHandling = DefaultValueHandling.Populate;
                property.Required = attribute.SuppressThrowWhenMissing ? Required.Default : Required.Always;
                properties.Add(property);
            }
            return properties.Count > 0 ? properties : base.CreateProperties(type, memberSerialization);
        }
    }
}
