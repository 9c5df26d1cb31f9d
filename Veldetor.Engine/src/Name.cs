/*
 * Interns strings in one shared table so that a Name carries only an integer id into it. Before
 * lookup, strings are lowercased and backslashes become slashes, so "Textures\Noise" and
 * "textures/noise" share one id. The equality operators compare ids. An id of -1 marks an empty,
 * invalid Name.
 */
using System;
using System.Collections.Generic;

namespace Veldetor.Engine
{
	public class Name
	{
		public static Name EmptyName = new Name();
		/// <summary>
		/// Shared by every Name. Entries are only ever appended, so an id keeps pointing at the
		/// same string.
		/// </summary>
		protected static List<string> m_NameTable = new List<string>();

		protected int m_Id;
		public int Id { get { return m_Id; } }

		public bool IsValid { get { return m_Id != -1; } }
		
		public Name()
		{
			m_Id = -1;
		}

		public Name(Name other)
		{
			m_Id = other.Id;
		}

		public Name(int id)
		{
			m_Id = id;
		}

		public Name(string str)
		{
			m_Id = AddString(str);
		}

		public string GetNameString()
		{
			if (m_Id != -1)
				return m_NameTable[m_Id];
			else
				return "";
		}

		#region Equality/Hash Operators
		public static bool operator ==(Name a, Name b)
		{
			return a.Id == b.Id;
		}

		public static bool operator !=(Name a, Name b)
		{
			return a.Id != b.Id;
		}

		public override bool Equals(object a)
		{
			return a.GetType() == typeof(Name) && ((Name)a) == this;
		}

		public override int GetHashCode()
		{
			return 0;
		}
		#endregion

		#region Misc Overrides
		public override string ToString()
		{
			return GetNameString();
		}
		#endregion

		private int AddString(string str)
		{
			int result = -1;
			// An empty string adds nothing and yields -1, the same id as EmptyName.
			if (str.Length > 0)
			{
				string fixedString = str.ToLower().Replace('\\', '/');
				// The lock covers both the search and the append, so two threads adding the same
				// string get one entry.
				lock (m_NameTable)
				{
					for (int i = 0; i < m_NameTable.Count; i++)
					{
						if (string.Compare(m_NameTable[i], fixedString, StringComparison.OrdinalIgnoreCase) == 0)
						{
							result = i;
							break;
						}
					}
					if (result == -1)
					{
						m_NameTable.Add(fixedString);
						result = m_NameTable.Count - 1;
					}
				}
			}

			return result;
		}
	}
}
