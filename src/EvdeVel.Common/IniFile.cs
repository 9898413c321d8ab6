/*
 * Keeps an INI file's sections in memory and also reads or writes single values on disk. Setting
 * FilePath reloads the file into Sections, and Flush or Close writes those sections back as text
 * over the whole file. IniReadValue and IniWriteValue go straight to the file through
 * NativeMethods and neither read nor change the in-memory sections. A Flush after IniWriteValue
 * therefore writes out the sections as they were last loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace EvdeVel.Common
{
	public class IniFile
	{
		private FileStream m_iniFileStream;
		private IList<Section> m_sections;
		private string m_filePath;

		public IniFile()
		{
			m_sections = new List<Section>();
		}

		public IniFile(string fileName)
		{
			this.FilePath = fileName;
		}

		public void LoadFile(string fileName)
		{
			m_sections = new List<Section>();
			if (string.IsNullOrEmpty(fileName))
			{
				return;
			}
			m_filePath = fileName;
			if (!File.Exists(fileName))
			{
				return;
			}
			string contents = System.IO.File.ReadAllText(fileName);
			if (!string.IsNullOrEmpty(contents))
			{
				// Splitting on '[' drops the bracket, so it is put back before parsing; a piece
				// with no valid name, such as any text before the first '[', is skipped.
				var linesData = contents.Split('[');
				foreach (string lineData in linesData)
				{
					Section sec = null;
					if (Section.TryParse("[" + lineData, out sec))
					{
						m_sections.Add(sec);
					}
				}
			}
		}

		public void ExpandPathVariables(Func<string, string, string> replaceDelegate)
		{
			foreach (Section sec in m_sections)
			{
				IDictionary<string, string> newData = new Dictionary<string, string>();
				foreach (KeyValuePair<string, string> pair in sec.Data)
				{
					var newStr = replaceDelegate.Invoke(pair.Key, pair.Value);
					newData.Add(pair.Key, newStr);
				}
				// Data is replaced by a new dictionary that holds, for each key, whatever the
				// delegate returns for that key and value.
				sec.Data = newData;
			}
		}

		public void Flush()
		{
			File.WriteAllText(FilePath, ToString());
		}

		public void Close()
		{
			Flush();
			m_sections.Clear();
		}

		public IList<Section> Sections
		{
			get
			{
				return m_sections;
			}
		}

		public void EnsureFileExist()
		{
			try
			{
				string folderName = Path.GetDirectoryName(FilePath);
				if (!string.IsNullOrEmpty(folderName) && !Directory.Exists(folderName))
				{
					Directory.CreateDirectory(folderName);
				}

				// Opening with OpenOrCreate creates an empty file when none exists; the stream is
				// closed at once, and any failure is only logged.
				m_iniFileStream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
				m_iniFileStream.Close();
			}
			catch (Exception ex)
			{
				Logger.Log(string.Format("Fail to open or create file: {0}", FilePath));
				Logger.LogException(ex);
			}
		}

		public string FilePath
		{
			get
			{
				return m_filePath;
			}
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					// Every non-empty assignment reloads the file, so in-memory changes that were
					// not flushed are discarded; null or empty is ignored.
					m_filePath = value;
					LoadFile(m_filePath);
				}
			}
		}

		protected void IniWriteValue(string Section, string Key, string Value)
		{
			try
			{
				if (!NativeMethods.WritePrivateProfileString(Section, Key, Value, this.FilePath))
				{
					int dwErr = Marshal.GetLastWin32Error();
					// Log it, but don't throw error code yet
					Logger.Log(string.Format("Write ini failed with {0}", dwErr));
				}
			}
			catch (Exception ex)
			{
				Logger.Log(string.Format("write to {0} failed, section={1}, key={2}, value={3}", FilePath, Section, Key, Value));
				Logger.LogException(ex);
			}
		}

		// Read Data Value From the Ini File
		protected string IniReadValue(string Section, string Key)
		{
			try
			{
				StringBuilder temp = new StringBuilder(255);
				// An empty string is passed as the default, so a key that is not found comes back
				// as an empty string.
				NativeMethods.GetPrivateProfileString(Section, Key, string.Empty, temp, 255, this.FilePath);
				return temp.ToString();
			}
			catch (Exception ex)
			{
				Logger.Log(string.Format("read from {0} failed, section={1}, key={2}", FilePath, Section, Key));
				Logger.LogException(ex);
				return string.Empty;
			}
		}

		/// <summary>
		/// The file's text. Sections are separated by a blank line.
		/// </summary>
		public override string ToString()
		{
			StringBuilder res = new StringBuilder();
			foreach (Section sec in m_sections)
			{
				res.Append(sec.ToString());
				// Section text already ends with a newline, so this adds the blank line between
				// sections.
				res.AppendLine();
			}

			return res.ToString();
		}
	}
}
