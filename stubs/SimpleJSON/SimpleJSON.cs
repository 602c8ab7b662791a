// Stand-in for SimpleJSON (a single-file JSON library, namespace SimpleJSON); no registry serves
// it. Parsing and writing are handed on to Newtonsoft.Json. A missing key or index reads as a node
// that equals null and, once assigned, creates the objects and arrays on its path, as SimpleJSON
// does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public abstract class JSONNode
    {
        public virtual JSONNode this[int aIndex] { get { return null; } set { } }

        public virtual JSONNode this[string aKey] { get { return null; } set { } }

        public virtual string Value { get { return ""; } set { } }

        public virtual int Count { get { return 0; } }

        public virtual void Add(JSONNode aItem) { }

        public virtual void Add(string aKey, JSONNode aItem) { }

        public virtual double AsDouble
        {
            get
            {
                double v;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual int AsInt
        {
            get { return (int)AsDouble; }
            set { AsDouble = value; }
        }

        public virtual float AsFloat
        {
            get { return (float)AsDouble; }
            set { AsDouble = value; }
        }

        internal abstract JToken ToToken();

        public override string ToString() { return ToToken().ToString(Formatting.None); }

        public static JSONNode Parse(string aJSON)
        {
            var reader = new JsonTextReader(new System.IO.StringReader(aJSON)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };
            return FromToken(JToken.ReadFrom(reader));
        }

        static JSONNode FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JSONObject();
                    foreach (var p in (JObject)token) obj.Add(p.Key, FromToken(p.Value));
                    return obj;
                case JTokenType.Array:
                    var arr = new JSONArray();
                    foreach (var item in (JArray)token) arr.Add(FromToken(item));
                    return arr;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return new JSONNumber(Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture));
                case JTokenType.Boolean:
                    return new JSONBool((bool)token);
                case JTokenType.Null:
                    return new JSONNull();
                default:
                    return new JSONString((string)token);
            }
        }

        public static implicit operator JSONNode(string s) { return new JSONString(s); }

        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool aIsNull = a is JSONNull || ReferenceEquals(a, null) || a is JSONLazyCreator;
            bool bIsNull = b is JSONNull || ReferenceEquals(b, null) || b is JSONLazyCreator;
            if (aIsNull && bIsNull) return true;
            return !aIsNull && a.Equals(b);
        }

        public static bool operator !=(JSONNode a, object b) { return !(a == b); }

        public override bool Equals(object obj) { return ReferenceEquals(this, obj); }

        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> m_List = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= m_List.Count ? new JSONLazyCreator(this) : m_List[aIndex]; }
            set
            {
                if (aIndex < 0 || aIndex >= m_List.Count) m_List.Add(value ?? new JSONNull());
                else m_List[aIndex] = value ?? new JSONNull();
            }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this); }
            set { m_List.Add(value ?? new JSONNull()); }
        }

        public override int Count { get { return m_List.Count; } }

        public override void Add(JSONNode aItem) { m_List.Add(aItem ?? new JSONNull()); }

        public override void Add(string aKey, JSONNode aItem) { Add(aItem); }

        internal override JToken ToToken() { return new JArray(m_List.Select(n => n.ToToken())); }
    }

    public class JSONObject : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> m_Dict = new List<KeyValuePair<string, JSONNode>>();

        int IndexOf(string aKey) { return m_Dict.FindIndex(p => p.Key == aKey); }

        public override JSONNode this[string aKey]
        {
            get
            {
                int i = IndexOf(aKey);
                return i < 0 ? new JSONLazyCreator(this, aKey) : m_Dict[i].Value;
            }
            set { Add(aKey, value); }
        }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= m_Dict.Count ? null : m_Dict[aIndex].Value; }
            set
            {
                if (aIndex >= 0 && aIndex < m_Dict.Count) m_Dict[aIndex] = new KeyValuePair<string, JSONNode>(m_Dict[aIndex].Key, value);
            }
        }

        public override int Count { get { return m_Dict.Count; } }

        public override void Add(JSONNode aItem) { Add(Guid.NewGuid().ToString(), aItem); }

        public override void Add(string aKey, JSONNode aItem)
        {
            var pair = new KeyValuePair<string, JSONNode>(aKey, aItem ?? new JSONNull());
            int i = IndexOf(aKey);
            if (i < 0) m_Dict.Add(pair); else m_Dict[i] = pair;
        }

        internal override JToken ToToken()
        {
            var obj = new JObject();
            foreach (var p in m_Dict) obj[p.Key] = p.Value.ToToken();
            return obj;
        }
    }

    public class JSONString : JSONNode
    {
        string m_Data;

        public JSONString(string aData) { m_Data = aData; }

        public override string Value { get { return m_Data; } set { m_Data = value; } }

        internal override JToken ToToken() { return new JValue(m_Data); }
    }

    public class JSONNumber : JSONNode
    {
        /// <summary>
        /// In this stub a number is kept as text, so setting Value to "1.50" reads back as "1.50",
        /// and an integer too large for a double is still written out whole. SimpleJSON keeps a
        /// double, so there Value would read "1.5".
        /// </summary>
        string m_Data;

        public JSONNumber(string aData) { m_Data = aData; }

        public JSONNumber(double aData) { m_Data = aData.ToString(CultureInfo.InvariantCulture); }

        public override string Value { get { return m_Data; } set { m_Data = value; } }

        internal override JToken ToToken()
        {
            long l;
            if (long.TryParse(m_Data, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return new JValue(l);
            return new JValue(AsDouble);
        }
    }

    public class JSONBool : JSONNode
    {
        bool m_Data;

        public JSONBool(bool aData) { m_Data = aData; }

        /// <summary>
        /// Setting Value here makes the bool true only for exactly "true", so "True" or any other
        /// text gives false. SimpleJSON parses with bool.TryParse, so "True" gives true and text it
        /// cannot parse leaves the bool unchanged.
        /// </summary>
        public override string Value { get { return m_Data ? "true" : "false"; } set { m_Data = value == "true"; } }

        internal override JToken ToToken() { return new JValue(m_Data); }
    }

    public class JSONNull : JSONNode
    {
        public override string Value { get { return "null"; } set { } }

        internal override JToken ToToken() { return JValue.CreateNull(); }
    }

    /// <summary>What a missing key or index reads as: equal to null, and made real in its parent
    /// when something is assigned through it.</summary>
    internal class JSONLazyCreator : JSONNode
    {
        JSONNode m_Node;
        readonly string m_Key;

        public JSONLazyCreator(JSONNode aNode) { m_Node = aNode; }

        public JSONLazyCreator(JSONNode aNode, string aKey) { m_Node = aNode; m_Key = aKey; }

        T Set<T>(T aVal) where T : JSONNode
        {
            if (m_Key == null) m_Node.Add(aVal); else m_Node.Add(m_Key, aVal);
            m_Node = null;
            return aVal;
        }

        public override JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this); }
            set { Set(new JSONArray()).Add(value); }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set { Set(new JSONObject()).Add(aKey, value); }
        }

        public override void Add(JSONNode aItem) { Set(new JSONArray()).Add(aItem); }

        public override void Add(string aKey, JSONNode aItem) { Set(new JSONObject()).Add(aKey, aItem); }

        public override string Value { get { return ""; } set { Set(new JSONString(value)); } }

        /// <summary>
        /// Reading AsDouble, AsInt or AsFloat on a missing key gives 0 and adds nothing to the
        /// parent in this stub. In SimpleJSON, reading a number from such a node also makes it real
        /// in the parent as a 0 number.
        /// </summary>
        public override double AsDouble { get { return 0.0; } set { Set(new JSONNumber(value)); } }

        public override int AsInt { get { return 0; } set { Set(new JSONNumber(value)); } }

        public override float AsFloat { get { return 0f; } set { Set(new JSONNumber(value)); } }

        internal override JToken ToToken() { return JValue.CreateNull(); }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
    }
}
