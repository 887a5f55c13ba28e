/*
 * Reads bytes, shorts, ints and floats from a byte array at a Position that moves forward with
 * each read. The byte order is big-endian unless endian equals LITTLE_ENDIAN.
 */
using System;

/// <summary>
/// 二进制数据读取(默认大端字节序)
/// </summary>
public class SelfByteArray
{
	public const string LITTLE_ENDIAN = "littleEndian";
	public string endian = "bigEndian";
	public uint Position;
	private byte[] m_bytes;

	public SelfByteArray(byte[] bytes)
	{
		m_bytes = bytes;
	}

	public uint BytesAvailable
	{
		get
		{
			return (uint)m_bytes.Length - Position;
		}
	}

	public byte ReadByte()
	{
		return m_bytes[Position++];
	}

	public short ReadShort()
	{
		return BitConverter.ToInt16(Read(2), 0);
	}

	public int ReadInt()
	{
		return BitConverter.ToInt32(Read(4), 0);
	}

	public float ReadFloat()
	{
		return BitConverter.ToSingle(Read(4), 0);
	}

	//按设定的字节序读出count个字节
	private byte[] Read(int count)
	{
		byte[] bytes = new byte[count];
		Array.Copy(m_bytes, Position, bytes, 0, count);
		Position += (uint)count;
		// Bytes are reversed when the machine's byte order differs from the chosen one. For
		// example, big-endian 00 00 00 01 reads as 1 on a little-endian machine.
		if(BitConverter.IsLittleEndian != (endian == LITTLE_ENDIAN))
		{
			Array.Reverse(bytes);
		}
		return bytes;
	}
}
