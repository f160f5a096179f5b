// Stand-in for the JSONObject library: a JSON text parser giving a tree of JSONObject nodes (type, str, n, b, and for objects/arrays the children in list with their names in keys).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
	/// <summary>
	/// The library's Type also has BAKED, which this stub never produces.
	/// </summary>
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public float n;
	public bool b;

	public JSONObject()
	{
	}

	// maxDepth is accepted and not needed; text that does not parse leaves a NULL node.
	public JSONObject(string str, int maxDepth = -2)
	{
		if (str == null)
		{
			return;
		}
		try
		{
			int pos = 0;
			Parse(str, ref pos);
		}
		catch (Exception)
		{
			type = Type.NULL;
			list = null;
			keys = null;
		}
	}

	static void SkipSpace(string s, ref int pos)
	{
		while (pos < s.Length && char.IsWhiteSpace(s[pos]))
		{
			pos++;
		}
	}

	void Parse(string s, ref int pos)
	{
		SkipSpace(s, ref pos);
		char c = s[pos];
		if (c == '{' || c == '[')
		{
			type = c == '{' ? Type.OBJECT : Type.ARRAY;
			list = new List<JSONObject>();
			keys = new List<string>();
			pos++;
			SkipSpace(s, ref pos);
			if (s[pos] == (c == '{' ? '}' : ']'))
			{
				pos++;
				return;
			}
			while (true)
			{
				SkipSpace(s, ref pos);
				if (type == Type.OBJECT)
				{
					keys.Add(ReadString(s, ref pos));
					SkipSpace(s, ref pos);
					if (s[pos++] != ':')
					{
						throw new FormatException();
					}
				}
				JSONObject child = new JSONObject();
				child.Parse(s, ref pos);
				list.Add(child);
				SkipSpace(s, ref pos);
				char next = s[pos++];
				if (next == (c == '{' ? '}' : ']'))
				{
					return;
				}
				if (next != ',')
				{
					throw new FormatException();
				}
			}
		}
		if (c == '"')
		{
			type = Type.STRING;
			str = ReadString(s, ref pos);
		}
		else if (string.CompareOrdinal(s, pos, "true", 0, 4) == 0 || string.CompareOrdinal(s, pos, "false", 0, 5) == 0)
		{
			type = Type.BOOL;
			b = c == 't';
			pos += b ? 4 : 5;
		}
		else if (string.CompareOrdinal(s, pos, "null", 0, 4) == 0)
		{
			pos += 4;
		}
		else
		{
			int start = pos;
			while (pos < s.Length && "+-.eE0123456789".IndexOf(s[pos]) >= 0)
			{
				pos++;
			}
			type = Type.NUMBER;
			n = float.Parse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}

	static string ReadString(string s, ref int pos)
	{
		if (s[pos++] != '"')
		{
			throw new FormatException();
		}
		StringBuilder sb = new StringBuilder();
		while (s[pos] != '"')
		{
			char c = s[pos++];
			if (c == '\\')
			{
				c = s[pos++];
				switch (c)
				{
					case 'b': c = '\b'; break;
					case 'f': c = '\f'; break;
					case 'n': c = '\n'; break;
					case 'r': c = '\r'; break;
					case 't': c = '\t'; break;
					case 'u': c = (char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber); pos += 4; break;
				}
			}
			sb.Append(c);
		}
		pos++;
		return sb.ToString();
	}
}
