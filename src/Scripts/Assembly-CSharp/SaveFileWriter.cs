/*
 * Writes the binary save format read back by SaveFileReader. The version 94 goes first, then each
 * call appends one value through BinaryWriter, with lists and byte arrays prefixed by an Int32
 * count.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class SaveFileWriter
{
	BinaryWriter m_writer;

	/// <summary>
	/// Has to stay at or above the reader's minimum of 72.
	/// </summary>
	const int SAVEFILE_VERSION = 94;

	public SaveFileWriter(System.IO.Stream outputStream)
	{
		m_writer = new BinaryWriter(outputStream);
		m_writer.Write(SAVEFILE_VERSION);
	}

	/// <summary>
	/// If Close was never called, the finalizer logs a warning and closes the writer itself.
	/// </summary>
	~SaveFileWriter()
	{
		if (m_writer != null)
		{
			Debug.LogWarningFormat("Please call SaveFileWriter.Close() explicitly");
			Close();
		}
	}

	public void WriteBool(bool x)
	{
		m_writer.Write(x);
	}

	public void WriteInt(int x)
	{
		m_writer.Write(x);
	}

	public void WriteLong(long x)
	{
		m_writer.Write(x);
	}

	public void WriteULong(ulong x)
	{
		m_writer.Write(x);
	}

	public void WriteEnum(Enum x)
	{
		// Enums are stored as their Int32 value, matching ReadEnum on the reader.
		m_writer.Write (Convert.ToInt32 (x));
	}
	
	public void WriteFloat(float x)
	{
		m_writer.Write(x);
	}

	public void WriteVector3(Vector3 vec)
	{
		WriteFloat(vec.x);
		WriteFloat(vec.y);
		WriteFloat(vec.z);
	}

	public void WriteString(string x)
	{
		m_writer.Write(x);
	}

	public void WriteBytes(byte[] x)
	{
		WriteInt (x.Length);
		m_writer.Write (x, 0, x.Length);
	}

	public void WriteList<T>(List<T> coll) where T : ISaveState
	{
		WriteInt(coll.Count);
		foreach (T x in coll)
		{
			x.Write(this);
		}
	}

	public void WriteListStrings(List<string> list)
	{
		WriteInt(list.Count);
		foreach (string x in list)
		{
			WriteString(x);
		}
	}

	public void WriteListInts(List<int> list)
	{
		WriteInt(list.Count);
		foreach (int x in list)
		{
			WriteInt(x);
		}
	}

	public void Close()
	{
		if (m_writer != null)
		{
			m_writer.Close();
			m_writer = null;
		}
	}

}
