/*
 * Holds one INI section: a name and its key/value pairs, parsed from text by TryParse and written
 * back by ToString in the same layout, a [name] line followed by key=value lines.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EvdeVel.Common
{
	public class Section
	{
		private IDictionary<string, string> m_data;

		/// <summary>
		/// Parse the string to a Section instance
		/// </summary>
		/// <param name="data"></param>
		/// <param name="section"></param>
		/// <returns></returns>
		public static bool TryParse(string data, out Section section)
		{
			section = null;
			string secName = string.Empty;
			if (string.IsNullOrEmpty(data))
			{
				return false;
			}

			// The name is the text between the first '[' and the first ']' and needs at least one
			// character: "[a]" gives "a", while "[]" or a ']' before the '[' fails.
			int posA = data.IndexOf('[');
			int posZ = data.IndexOf(']');
			if (posA != -1 && posZ != -1 && posZ > posA + 1)
			{
				secName = data.Substring(posA + 1, posZ - posA - 1);
			}

			if (string.IsNullOrEmpty(secName))
			{
				return false;
			}

			section = new Section(secName);

			// Lines are split on the platform newline with empty ones dropped, and lines starting
			// with ';' are skipped as comments.
			var lines = data.Substring(posZ + 1).Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var line in lines)
			{
				if (line.StartsWith(";"))
				{
					continue;
				}
				int posEqual = line.IndexOf('=');
				int valLength = line.Length - posEqual - 1;
				// A line needs '=' after at least one character, and key and value are trimmed, so
				// " k = v " stores k as v, "k=" stores an empty value, and a repeated key keeps
				// its last value.
				if (posEqual > 0)
				{
					string key = line.Substring(0, posEqual).Trim();
					string val = string.Empty;
					if (valLength > 0)
					{
						val = line.Substring(posEqual + 1, valLength).Trim();
					}
					section.SetValue(key, val);
				}
			}
			return true;
		}

		public Section(string name)
		{
			Name = name;
			m_data = new Dictionary<string, string>();
		}

		public Section(string name, IDictionary<string, string> data)
		{
			Name = name;
			m_data = data;
			if (m_data == null)
			{
				m_data = new Dictionary<string, string>();
			}
		}

		/// <summary>
		/// Get the name of the section
		/// </summary>
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Contained data. Composed of key=value pairs
		/// </summary>
		public IDictionary<string, string> Data
		{
			get
			{
				return m_data;
			}
			set
			{ m_data = value; }
		}

		public void SetValue(string key, string value)
		{
			if (m_data.ContainsKey(key))
			{
				m_data[key] = value;
			}
			else
			{
				m_data.Add(key, value);
			}
		}

		public void AddValue(string key, string value)
		{
			// Unlike SetValue, this Add throws on a key that already exists when the store is a
			// Dictionary.
			m_data.Add(key, value);
		}

		public string GetValue(string key)
		{
			if (m_data.ContainsKey(key))
			{
				return m_data[key];
			}

			// A missing key and a key stored with an empty value both give an empty string.
			return string.Empty;
		}

		/// <summary>
		/// The section as INI text, also when called through an object reference.
		/// </summary>
		public override string ToString()
		{
			StringBuilder res = new StringBuilder();
			res.AppendLine("[" + Name + "]");
			foreach (KeyValuePair<string, string> pair in m_data)
			{
				res.AppendLine(pair.Key + "=" + pair.Value);
			}

			return res.ToString();
		}
	}
}
