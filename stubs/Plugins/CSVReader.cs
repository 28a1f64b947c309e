// Stand-in for the CSVReader library (Com.StellmanGreene.CSVReader, game-modified copy): reads
// CSV text row by row. Cells are split at the separator; a quoted cell may hold separators, line
// breaks and doubled quotes.
using System.Collections.Generic;
using System.Text;

namespace Com.StellmanGreene.CSVReader
{
	public class CSVReader
	{
		public enum Seperator { COMMA, TAB, COMMA_OR_TAB }

		public const string NEWLINE = "\r\n";

		readonly string m_data;
		readonly Seperator m_sep;
		int m_pos;

		public CSVReader(string csvData, Seperator sep)
		{
			m_data = csvData ?? string.Empty;
			m_sep = sep;
		}

		bool IsSeparator(char c)
		{
			switch (m_sep)
			{
				case Seperator.COMMA: return c == ',';
				case Seperator.TAB: return c == '\t';
				default: return c == ',' || c == '\t';
			}
		}

		/// <summary>The cells (strings) of the next row; empty for a blank line, null at the end.</summary>
		public List<object> ReadRow()
		{
			if (m_pos >= m_data.Length)
				return null;
			List<object> row = new List<object>();
			if (m_data[m_pos] == '\r' || m_data[m_pos] == '\n')
			{
				SkipLineBreak();
				return row;
			}
			StringBuilder cell = new StringBuilder();
			bool quoted = false;
			while (m_pos < m_data.Length)
			{
				char c = m_data[m_pos++];
				if (quoted)
				{
					if (c != '"')
						cell.Append(c);
					else if (m_pos < m_data.Length && m_data[m_pos] == '"')
						cell.Append(m_data[m_pos++]);
					else
						quoted = false;
				}
				else if (c == '"')
					quoted = true;
				else if (IsSeparator(c))
				{
					row.Add(cell.ToString());
					cell.Length = 0;
				}
				else if (c == '\r' || c == '\n')
				{
					m_pos--;
					SkipLineBreak();
					break;
				}
				else
					cell.Append(c);
			}
			row.Add(cell.ToString());
			return row;
		}

		void SkipLineBreak()
		{
			if (m_pos < m_data.Length && m_data[m_pos] == '\r')
				m_pos++;
			if (m_pos < m_data.Length && m_data[m_pos] == '\n')
				m_pos++;
		}
	}
}
