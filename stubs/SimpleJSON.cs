// Small working replacement of the SimpleJSON library, written from this game's calls: parse
// text into nodes, read and set values, and write JSON back out.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			int i = 0;
			return JSONNode.Read(text, ref i);
		}
	}

	/// <summary>An object, array, string, number or literal. A missing key or index reads as an empty node, which joins its parent when set.</summary>
	public class JSONNode
	{
		List<KeyValuePair<string, JSONNode>> fields;
		List<JSONNode> items;
		string value;
		bool quoted;
		JSONNode parent;
		string parentKey;

		public JSONNode this[string key]
		{
			get { return fields?.FirstOrDefault(f => f.Key == key).Value ?? new JSONNode { parent = this, parentKey = key }; }
		}

		public JSONNode this[int index]
		{
			get { return items != null && index >= 0 && index < items.Count ? items[index] : new JSONNode(); }
		}

		public int Count { get { return fields?.Count ?? items?.Count ?? 0; } }

		public int AsInt
		{
			get { return (int)Number; }
			set
			{
				this.value = value.ToString(CultureInfo.InvariantCulture);
				quoted = false;
				if (parent != null) { (parent.fields ??= new List<KeyValuePair<string, JSONNode>>()).Add(new KeyValuePair<string, JSONNode>(parentKey, this)); parent = null; }
			}
		}

		public float AsFloat
		{
			get { return (float)Number; }
		}

		double Number
		{
			get { return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0; }
		}

		public bool AsBool
		{
			get { return value == "true" || (value != "false" && Number != 0); }
		}

		public override string ToString()
		{
			if (fields != null) return "{" + string.Join(",", fields.Select(f => Quote(f.Key) + ":" + f.Value)) + "}";
			if (items != null) return "[" + string.Join(",", items) + "]";
			return quoted ? Quote(value) : value ?? "null";
		}

		static string Quote(string s)
		{
			var sb = new StringBuilder("\"");
			foreach (char c in s)
			{
				if (c == '"' || c == '\\') sb.Append('\\').Append(c);
				else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
			}
			return sb.Append('"').ToString();
		}

		internal static JSONNode Read(string s, ref int i)
		{
			Skip(s, ref i);
			var node = new JSONNode();
			if (i >= s.Length) return node;
			char c = s[i];
			if (c == '{')
			{
				node.fields = new List<KeyValuePair<string, JSONNode>>();
				for (i++; Skip(s, ref i) && s[i] != '}'; )
				{
					if (s[i] == ',') { i++; continue; }
					string key = ReadString(s, ref i);
					Skip(s, ref i);
					i++;	// ':'
					// A repeated key is kept twice and lookups find the first, where SimpleJSON
					// keeps only the last value.
					node.fields.Add(new KeyValuePair<string, JSONNode>(key, Read(s, ref i)));
				}
				i++;
			}
			else if (c == '[')
			{
				node.items = new List<JSONNode>();
				for (i++; Skip(s, ref i) && s[i] != ']'; )
				{
					if (s[i] == ',') { i++; continue; }
					node.items.Add(Read(s, ref i));
				}
				i++;
			}
			else if (c == '"')
			{
				node.value = ReadString(s, ref i);
				node.quoted = true;
			}
			else
			{
				int start = i;
				while (i < s.Length && ",}] \t\r\n".IndexOf(s[i]) < 0) i++;
				node.value = s.Substring(start, i - start);
			}
			return node;
		}

		static bool Skip(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
			return i < s.Length;
		}

		static string ReadString(string s, ref int i)
		{
			var sb = new StringBuilder();
			for (i++; i < s.Length && s[i] != '"'; i++)
			{
				if (s[i] != '\\') { sb.Append(s[i]); continue; }
				char e = s[++i];
				if (e == 'u') { sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber)); i += 4; }
				else sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e == 'b' ? '\b' : e == 'f' ? '\f' : e);
			}
			i++;
			return sb.ToString();
		}
	}
}
