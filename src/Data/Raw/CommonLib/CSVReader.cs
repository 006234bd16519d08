/*
 * Parses separated text into a list of rows of string cells. The text can come from a Resources
 * asset, a TextAsset, a UTF-16 big-endian file or a string. Rows, cells and column counts can be
 * looked up after parsing, and out-of-range indexes return null or 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class CSVReader
{
	private List<List<string>> m_rows = new List<List<string>>();

	private char m_separator;

	public CSVReader(string filename, char separator = ',')
	{
		this.m_separator = separator;
		object loadedAsset = Resources.Load(filename, typeof(TextAsset));
		if (loadedAsset == null)
		{
			throw new Exception("Can't load CSV text asset " + filename);
		}
		TextAsset textAsset = loadedAsset as TextAsset;
		string text = textAsset.text;
		this.Parse(text);
	}

	public CSVReader(TextAsset ta, char separator = ',')
	{
		this.m_separator = separator;
		string text = ta.text;
		this.Parse(text);
	}

	public CSVReader(FileInfo fi, char separator = ',')
	{
		this.m_separator = separator;
		string text = File.ReadAllText(fi.FullName, Encoding.BigEndianUnicode);
		this.Parse(text);
	}

	public CSVReader(char separator = ',', string text = "")
	{
		this.m_separator = separator;
		this.Parse(text);
	}

	public int GetRowCount()
	{
		return this.m_rows.Count;
	}

	public int GetColumnCount(int row)
	{
		if (row < this.m_rows.Count)
		{
			return this.m_rows[row].Count;
		}
		return 0;
	}

	public List<string> GetRow(int row)
	{
		if (row < this.m_rows.Count)
		{
			return this.m_rows[row];
		}
		return null;
	}

	public string GetCell(int row, int col)
	{
		if (col < this.GetColumnCount(row))
		{
			return this.m_rows[row][col];
		}
		return null;
	}

	/// <summary>
	/// '\r' is removed first, so CRLF and LF text parse the same way. A line break ends a row, even
	/// an empty one, so "\n\n" gives two rows with one empty cell each. A row left unfinished at
	/// the end of the text is kept if it has cells.
	/// </summary>
	private void Parse(string text)
	{
		text = text.Replace("\r", string.Empty);
		int i = 0;
		this.m_rows = new List<List<string>>();
		List<string> currentRow = new List<string>();
		while (i < text.Length)
		{
			string cell;
			// Inside quotes, a doubled quote stays in the cell and is later turned into one quote,
			// and separators and line breaks are kept. For example, "a""b",c becomes the cells a"b
			// and c.
			if (text[i] == '"')
			{
				i++;
				int quotedStart = i;
				while (i < text.Length)
				{
					if (text[i] == '"')
					{
						i++;
						if (i >= text.Length)
						{
							i--;
							break;
						}
						if (text[i] != '"')
						{
							i--;
							break;
						}
					}
					i++;
				}
				cell = text.Substring(quotedStart, i - quotedStart);
				cell = cell.Replace("\"\"", "\"");
			}
			else
			{
				int cellStart = i;
				while (i < text.Length && text[i] != this.m_separator)
				{
					if (text[i] == '\n')
					{
						break;
					}
					i++;
				}
				cell = text.Substring(cellStart, i - cellStart);
			}
			currentRow.Add(cell);
			// Skips everything up to the next separator or line break, such as a closing quote,
			// and consumes it. A line break also closes the current row.
			while (i < text.Length)
			{
				if (text[i] == '\n')
				{
					this.m_rows.Add(currentRow);
					currentRow = new List<string>();
					i++;
					break;
				}
				if (text[i] == this.m_separator)
				{
					i++;
					break;
				}
				i++;
			}
		}
		if (currentRow.Count > 0)
		{
			this.m_rows.Add(currentRow);
		}
	}
}
