/*
 * Reads the binary save format that SaveFileWriter produces, value by value, so callers must read
 * the same types in the same order they were written. The constructor reads the leading version
 * and rejects files older than 72 by closing and throwing InvalidVersionException. Lists and byte
 * arrays start with an Int32 count.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class SaveFileReader
{
	BinaryReader m_reader;
	/// <summary>
	/// Set back to -1 by Close.
	/// </summary>
	int m_version = -1;

	const int SAVEFILE_MINIMUM_READABLE_VERSION = 72;

	public class InvalidVersionException : System.Exception
	{
		public InvalidVersionException(string msg)
			: base(msg)
		{
		}
	}

	public SaveFileReader(System.IO.Stream inputStream)
	{
		m_reader = new BinaryReader(inputStream);
		m_version = ReadInt();
		if (m_version < SAVEFILE_MINIMUM_READABLE_VERSION)
		{
			int oldVersion = m_version;
			// Close stream just in case it is owned elsewhere.
			Close();
			throw new InvalidVersionException(string.Format("File version is obsolete: Old version {0}; minimum is {1}", oldVersion, SAVEFILE_MINIMUM_READABLE_VERSION));
		}
	}

	public int version {
		get { return m_version; }
	}

	public bool ReadBool()
	{
		return m_reader.ReadBoolean();
	}

	public int ReadInt()
	{
		return m_reader.ReadInt32();
	}

	public long ReadLong()
	{
		return m_reader.ReadInt64();
	}

	public ulong ReadULong ()
	{
		return m_reader.ReadUInt64 ();
	}

	public EnumType ReadEnum<EnumType>()
	{
		int intValue = ReadInt ();
		// Enum.ToObject does not check the value, so an int that matches no member still comes
		// back as that enum type.
		return (EnumType)Enum.ToObject (typeof(EnumType), intValue);
	}

	public float ReadFloat()
	{
		return m_reader.ReadSingle();
	}

	public Vector3 ReadVector3()
	{
		Vector3 vec = new Vector3(){
			x = ReadFloat(),
			y = ReadFloat(),
			z = ReadFloat()
		};
		return vec;
	}

	public string ReadString()
	{
		return m_reader.ReadString();
	}

	public byte[] ReadBytes()
	{
		int length = m_reader.ReadInt32 ();
		return m_reader.ReadBytes (length);
	}

	public List<T> ReadList<T>() where T : ISaveState, new()
	{
		int count = ReadInt();
		List<T> list = new List<T>();
		for (int ii = 0;  ii < count;  ++ii)
		{
			// Each element is built with its parameterless constructor and then reads its own
			// fields from this reader.
			T obj = new T();
			obj.Read(this);
			list.Add(obj);
		}

		return list;
	}

	public List<string> ReadListStrings()
	{
		int count = ReadInt();
		List<string> list = new List<string>();
		for (int ii = 0;  ii < count;  ++ii)
		{
			list.Add(ReadString());
		}

		return list;
	}

	public List<int> ReadListInts()
	{
		int count = ReadInt();
		List<int> list = new List<int>();
		for (int ii = 0;  ii < count;  ++ii)
		{
			list.Add(ReadInt());
		}

		return list;
	}

	public void Close()
	{
		if (m_reader != null)
		{
			// Closing the BinaryReader also closes the stream it wraps.
			m_reader.Close();
			m_reader = null;
			m_version = -1;
		}
	}

}
