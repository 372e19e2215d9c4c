/*
 * Parses JSON text into a tree of nodes and writes a tree back as compact text. Parse hands the
 * text to a recursive-descent parser: ParseValue looks at the next character and reads an object,
 * array, string, literal or number. Accept skips whitespace before each token, and Expect throws a
 * FormatException when a token is missing. Each node type overrides Value and
 * WriteToStringBuilder, so ToString walks the tree recursively. Equality is by reference, and the
 * implicit conversions let callers read and assign plain strings and bools.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// A parsed JSON value. A missing key reads null; a value converts to string (its text) and to
	/// bool (false unless it reads "true").
	/// </summary>
	public abstract class JSONNode
	{
		/// <summary>
		/// The base indexer reads null and drops writes. Only JSONObject stores keys, so indexing
		/// an array, string, number or bool gives null.
		/// </summary>
		public virtual JSONNode this[string aKey]
		{
			get { return null; }
			set { }
		}

		public virtual string Value
		{
			get { return null; }
		}

		public JSONObject AsObject
		{
			get { return this as JSONObject; }
		}

		public JSONArray AsArray
		{
			get { return this as JSONArray; }
		}

		/// <summary>
		/// Compact JSON text, which Parse reads back.
		/// </summary>
		public override string ToString()
		{
			StringBuilder aSB = new StringBuilder();
			WriteToStringBuilder(aSB);
			return aSB.ToString();
		}

		internal virtual void WriteToStringBuilder(StringBuilder aSB)
		{
			// Numbers and bools write their Value unquoted. JSONNull has no Value and so writes
			// null.
			aSB.Append(Value ?? "null");
		}

		public static implicit operator JSONNode(string s)
		{
			// A null string becomes a JSONNull node, so assigning a null string to a key stores a
			// node that writes null and does not remove the key.
			return s == null ? (JSONNode)new JSONNull() : new JSONString(s);
		}

		public static implicit operator string(JSONNode d)
		{
			// A JSONNull reads as a null string, just as a missing key does.
			return d == null ? null : d.Value;
		}

		public static implicit operator bool(JSONNode d)
		{
			bool b;
			// bool.TryParse ignores case and surrounding whitespace: a JSONString "TRUE" gives
			// true, while a JSONNumber 1 and a missing key give false.
			return d != null && bool.TryParse(d.Value, out b) && b;
		}

		public static bool operator ==(JSONNode a, object b)
		{
			// This compares references, so node == "x" is false even when the node's text is x. A
			// JSONNull node is also not == null, so use the string conversion to treat null and
			// missing alike.
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !ReferenceEquals(a, b);
		}

		public override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Throws a FormatException on malformed text. Text with no value at all gives a JSONNull.
		/// </summary>
		public static JSONNode Parse(string aJSON)
		{
			int i = 0;
			SkipWhiteSpace(aJSON, ref i);
			// Empty or whitespace-only text gives a JSONNull. A null string throws when its Length
			// is read.
			if (i == aJSON.Length)
				return new JSONNull();
			JSONNode node = ParseValue(aJSON, ref i);
			SkipWhiteSpace(aJSON, ref i);
			if (i < aJSON.Length)
				throw new FormatException("JSON: unexpected text at " + i);
			return node;
		}

		private static void SkipWhiteSpace(string aJSON, ref int i)
		{
			while (i < aJSON.Length && char.IsWhiteSpace(aJSON[i]))
				i++;
		}

		private static bool Accept(string aJSON, ref int i, char c)
		{
			SkipWhiteSpace(aJSON, ref i);
			if (i < aJSON.Length && aJSON[i] == c)
			{
				i++;
				return true;
			}
			return false;
		}

		private static void Expect(string aJSON, ref int i, char c)
		{
			if (!Accept(aJSON, ref i, c))
				throw new FormatException("JSON: '" + c + "' expected at " + i);
		}

		private static JSONNode ParseValue(string aJSON, ref int i)
		{
			if (Accept(aJSON, ref i, '{'))
			{
				JSONObject obj = new JSONObject();
				if (!Accept(aJSON, ref i, '}'))
				{
					// Keys go through ParseString, which requires an opening quote, so a trailing
					// comma such as {"a":1,} throws. A duplicate key keeps its last value, since
					// the indexer overwrites.
					do
					{
						string key = ParseString(aJSON, ref i);
						Expect(aJSON, ref i, ':');
						obj[key] = ParseValue(aJSON, ref i);
					} while (Accept(aJSON, ref i, ','));
					Expect(aJSON, ref i, '}');
				}
				return obj;
			}
			if (Accept(aJSON, ref i, '['))
			{
				JSONArray arr = new JSONArray();
				if (!Accept(aJSON, ref i, ']'))
				{
					do
					{
						arr.Add(ParseValue(aJSON, ref i));
					} while (Accept(aJSON, ref i, ','));
					Expect(aJSON, ref i, ']');
				}
				return arr;
			}
			if (i < aJSON.Length && aJSON[i] == '"')
				return new JSONString(ParseString(aJSON, ref i));
			foreach (JSONNode literal in new JSONNode[] { new JSONBool(true), new JSONBool(false), new JSONNull() })
			{
				string text = literal.ToString();
				// Literals are matched by their written text, so only lower-case true, false and
				// null parse. For truex, true matches and the x that follows then fails as
				// unexpected text or a missing separator.
				if (string.CompareOrdinal(aJSON, i, text, 0, text.Length) == 0)
				{
					i += text.Length;
					return literal;
				}
			}
			int start = i;
			// The longest run of these characters goes to double.Parse, which throws on a run such
			// as 1-2. For example, -1.5e3 gives -1500, with '.' read as the decimal point in every
			// culture.
			while (i < aJSON.Length && "+-.eE0123456789".IndexOf(aJSON[i]) >= 0)
				i++;
			if (i == start)
				throw new FormatException("JSON: value expected at " + i);
			return new JSONNumber(double.Parse(aJSON.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture));
		}

		private static string ParseString(string aJSON, ref int i)
		{
			Expect(aJSON, ref i, '"');
			StringBuilder aSB = new StringBuilder();
			while (true)
			{
				if (i >= aJSON.Length)
					throw new FormatException("JSON: unterminated string");
				char c = aJSON[i++];
				if (c == '"')
					return aSB.ToString();
				if (c != '\\')
				{
					aSB.Append(c);
					continue;
				}
				if (i >= aJSON.Length)
					throw new FormatException("JSON: unterminated string");
				c = aJSON[i++];
				switch (c)
				{
					case 'b': aSB.Append('\b'); break;
					case 'f': aSB.Append('\f'); break;
					case 'n': aSB.Append('\n'); break;
					case 'r': aSB.Append('\r'); break;
					case 't': aSB.Append('\t'); break;
					case 'u':
						// Takes exactly the next four characters as hex, so a short or non-hex
						// sequence throws.
						aSB.Append((char)int.Parse(aJSON.Substring(i, 4), NumberStyles.HexNumber));
						i += 4;
						break;
					// Any other escaped character is kept as it is, so \" gives ", \\ gives \ and
					// \/ gives /.
					default: aSB.Append(c); break;
				}
			}
		}

		internal static void WriteString(StringBuilder aSB, string aText)
		{
			aSB.Append('"');
			foreach (char c in aText)
			{
				switch (c)
				{
					case '"': aSB.Append("\\\""); break;
					case '\\': aSB.Append("\\\\"); break;
					case '\n': aSB.Append("\\n"); break;
					case '\r': aSB.Append("\\r"); break;
					case '\t': aSB.Append("\\t"); break;
					default:
						if (c < ' ')
							aSB.Append("\\u").Append(((int)c).ToString("X4"));
						else
							aSB.Append(c);
						break;
				}
			}
			aSB.Append('"');
		}
	}

	public class JSONObject : JSONNode
	{
		private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode node;
				m_Dict.TryGetValue(aKey, out node);
				return node;
			}
			set { m_Dict[aKey] = value; }
		}

		internal override void WriteToStringBuilder(StringBuilder aSB)
		{
			aSB.Append('{');
			string separator = "";
			foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
			{
				aSB.Append(separator);
				WriteString(aSB, pair.Key);
				aSB.Append(':');
				pair.Value.WriteToStringBuilder(aSB);
				separator = ",";
			}
			aSB.Append('}');
		}
	}

	public class JSONArray : JSONNode
	{
		private List<JSONNode> m_List = new List<JSONNode>();

		public void Add(JSONNode aItem)
		{
			m_List.Add(aItem);
		}

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return m_List.GetEnumerator();
		}

		internal override void WriteToStringBuilder(StringBuilder aSB)
		{
			aSB.Append('[');
			for (int i = 0; i < m_List.Count; i++)
			{
				if (i > 0)
					aSB.Append(',');
				m_List[i].WriteToStringBuilder(aSB);
			}
			aSB.Append(']');
		}
	}

	public class JSONString : JSONNode
	{
		private string m_Data;

		public JSONString(string aData)
		{
			m_Data = aData;
		}

		public override string Value
		{
			get { return m_Data; }
		}

		internal override void WriteToStringBuilder(StringBuilder aSB)
		{
			WriteString(aSB, m_Data);
		}
	}

	public class JSONNumber : JSONNode
	{
		private double m_Data;

		public JSONNumber(double aData)
		{
			m_Data = aData;
		}

		public override string Value
		{
			// Uses invariant culture, so 1.5 always writes 1.5. Large values such as 1e21 write
			// 1E+21, which Parse reads back because E and + are number characters.
			get { return m_Data.ToString(CultureInfo.InvariantCulture); }
		}
	}

	public class JSONBool : JSONNode
	{
		private bool m_Data;

		public JSONBool(bool aData)
		{
			m_Data = aData;
		}

		public override string Value
		{
			get { return m_Data ? "true" : "false"; }
		}
	}

	/// <summary>
	/// Overrides nothing: it writes null, reads as a null string and converts to false.
	/// </summary>
	public class JSONNull : JSONNode
	{
	}
}
