using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;


/// <summary>
/// The DTAUS file block: the A record at 0, the E record at 388, the record list at 516 and the
/// transaction type at 580.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 584)]
public struct DTAusFile
{
}

/// <summary>
/// The A record, 128 bytes at the start of a DTAusFile.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 128)]
public struct DTAusHeader
{
}

namespace std
{
	/// <summary>
	/// The record list at offset 516. first and last are byte positions in items, which holds one
	/// 4-byte entry for each record: where its six strings start in text. The pointers sit at
	/// 528 and 536 of the block, on 8-byte boundaries.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 32)]
	public unsafe struct vector
	{
		[FieldOffset(0)]
		public int first;
		[FieldOffset(4)]
		public int last;
		[FieldOffset(8)]
		public int size;
		[FieldOffset(12)]
		public int* items;
		[FieldOffset(20)]
		public char* text;
	}
}

/// <summary>
/// The engine's working half. _dtaus is the one file block that every SZDTAus works on.
/// </summary>
public static unsafe class Module1
{
	public static DTAusFile* _dtaus;

	public static void* @new(uint size)
	{
		return (void*)Marshal.AllocHGlobal((int)size);
	}

	public static void delete(void* ptr)
	{
		Marshal.FreeHGlobal((IntPtr)ptr);
	}

	private static void* grow(void* ptr, int size)
	{
		if (ptr == null)
		{
			return @new((uint)size);
		}
		return (void*)Marshal.ReAllocHGlobal((IntPtr)ptr, (IntPtr)size);
	}

	/// <summary>
	/// Sets up a block in place: all zeros, so the record list is empty.
	/// </summary>
	public static DTAusFile* initFile(DTAusFile* file)
	{
		for (int i = 0; i < 584; i++)
		{
			((byte*)file)[i] = 0;
		}
		return file;
	}

	/// <summary>
	/// Releases the record list that the block holds.
	/// </summary>
	public static void freeRecords(DTAusFile* file)
	{
		std.vector* list = (std.vector*)((byte*)file + 516);
		delete(list->items);
		delete(list->text);
		list->items = null;
		list->text = null;
		list->first = 0;
		list->last = 0;
		list->size = 0;
	}

	/// <summary>
	/// Appends a record as its six strings: Name, Vorname, BLZ, Konto, Betrag, Zweck.
	/// </summary>
	public static void push(DTAusFile* file, string[] fields)
	{
		std.vector* list = (std.vector*)((byte*)file + 516);
		int len = 0;
		foreach (string field in fields)
		{
			len += field.Length + 1;
		}
		list->items = (int*)grow(list->items, list->last + 4);
		list->text = (char*)grow(list->text, (list->size + len) * 2);
		list->items[list->last >> 2] = list->size;
		list->last += 4;
		foreach (string field in fields)
		{
			foreach (char ch in field)
			{
				list->text[list->size++] = ch;
			}
			list->text[list->size++] = '\0';
		}
	}

	public static string[] record(DTAusFile* file, int index)
	{
		std.vector* list = (std.vector*)((byte*)file + 516);
		char* str = list->text + list->items[index];
		string[] fields = new string[6];
		for (int i = 0; i < 6; i++)
		{
			fields[i] = new string(str);
			str += fields[i].Length + 1;
		}
		return fields;
	}

	/// <summary>
	/// Maps a character to the DTAUS character set: lower case to upper case, Ä, Ö, Ü and ß to
	/// 0x5B, 0x5C, 0x5D and 0x7E, anything outside the set to a blank.
	/// </summary>
	private static byte dta(char ch)
	{
		ch = char.ToUpperInvariant(ch);
		if ((ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9') || " .,&-/+*$%".IndexOf(ch) >= 0)
		{
			return (byte)ch;
		}
		switch (ch)
		{
			case 'Ä':
				return 0x5B;
			case 'Ö':
				return 0x5C;
			case 'Ü':
				return 0x5D;
			case 'ß':
				return 0x7E;
		}
		return (byte)' ';
	}

	/// <summary>
	/// Writes a field: numbers right-aligned and zero-filled, text left-aligned and blank-filled.
	/// </summary>
	public static void field(byte* dst, int len, string value, bool number)
	{
		if (value.Length > len)
		{
			value = value.Substring(0, len);
		}
		int pad = len - value.Length;
		for (int i = 0; i < len; i++)
		{
			if (number)
			{
				dst[i] = i < pad ? (byte)'0' : dta(value[i - pad]);
			}
			else
			{
				dst[i] = i < value.Length ? dta(value[i]) : (byte)' ';
			}
		}
	}

	private static string iso(sbyte* str)
	{
		int len = 0;
		while (str[len] != 0)
		{
			len++;
		}
		return new string(str, 0, len, Encoding.GetEncoding("iso-8859-15"));
	}

	/// <summary>
	/// Fills the A record for a transaction type; the originator's fields follow with setUserName
	/// to setActiveDate.
	/// </summary>
	public static void initHeader(DTAusHeader* header, ETransactionType type)
	{
		byte* a = (byte*)header;
		field(a, 128, "0128A", false);
		field(a + 5, 2, type == ETransactionType.LASTSCHRIFT_EINZUGSERMAECHTIGUNG ? "LK" : "GK", false);
		field(a + 7, 16, "", true);
		field(a + 50, 6, "", true);
		field(a + 60, 20, "", true);
		a[127] = (byte)'1';
	}

	public static void setUserName(DTAusFile* file, sbyte* name)
	{
		field((byte*)file + 23, 27, iso(name), false);
	}

	public static void setUserBLZ(DTAusFile* file, sbyte* blz)
	{
		field((byte*)file + 7, 8, iso(blz), true);
	}

	public static void setUserKtoNr(DTAusFile* file, sbyte* kto)
	{
		field((byte*)file + 60, 10, iso(kto), true);
	}

	public static void setCurrentDate(DTAusFile* file, sbyte* date)
	{
		field((byte*)file + 50, 6, iso(date), true);
	}

	public static void setActiveDate(DTAusFile* file, sbyte* date)
	{
		field((byte*)file + 95, 8, iso(date), true);
	}

	/// <summary>
	/// The bytes of a C record with that many extension parts: two 128-byte sections hold the
	/// first two parts, each further section four more.
	/// </summary>
	public static int size(int parts)
	{
		return 128 * (parts <= 2 ? 2 : 2 + (parts + 1) / 4);
	}

	/// <summary>
	/// Where extension part i starts in its C record.
	/// </summary>
	public static int part(int i)
	{
		return i < 2 ? 187 + 29 * i : 256 + 128 * ((i - 2) / 4) + 29 * ((i - 2) % 4);
	}

	/// <summary>
	/// Builds the C record of one list entry in 128-byte sections, and adds its account number,
	/// BLZ and amount to sums.
	/// </summary>
	public static byte[] buildCRecord(DTAusFile* file, int index, long* sums)
	{
		byte* a = (byte*)file;
		string[] rec = record(file, index);
		string name = rec[1].Length > 0 ? rec[0] + ", " + rec[1] : rec[0];
		List<string> parts = new List<string>();
		for (int i = 27; i < name.Length && parts.Count < 15; i += 27)
		{
			parts.Add("01" + name.Substring(i, Math.Min(27, name.Length - i)));
		}
		for (int i = 27; i < rec[5].Length && parts.Count < 15; i += 27)
		{
			parts.Add("02" + rec[5].Substring(i, Math.Min(27, rec[5].Length - i)));
		}
		ETransactionType type = (ETransactionType)(*(int*)(a + 580));
		byte[] data = new byte[size(parts.Count)];
		fixed (byte* c = data)
		{
			field(c, data.Length, "", false);
			field(c, 4, (187 + 29 * parts.Count).ToString(), true);
			c[4] = (byte)'C';
			Buffer.MemoryCopy(a + 7, c + 5, 8, 8);
			field(c + 13, 8, rec[2], true);
			field(c + 21, 10, rec[3], true);
			field(c + 31, 13, "", true);
			field(c + 44, 5, type == ETransactionType.LASTSCHRIFT_EINZUGSERMAECHTIGUNG ? "05000" : type == ETransactionType.GUTSCHRIFT_UEBERWEISUNG ? "51000" : "53000", true);
			field(c + 50, 11, "", true);
			Buffer.MemoryCopy(a + 7, c + 61, 8, 8);
			Buffer.MemoryCopy(a + 60, c + 69, 10, 10);
			field(c + 79, 11, rec[4], true);
			field(c + 93, 27, name, false);
			Buffer.MemoryCopy(a + 23, c + 128, 27, 27);
			field(c + 155, 27, rec[5], false);
			c[182] = (byte)'1';
			field(c + 185, 2, parts.Count.ToString(), true);
			for (int i = 0; i < parts.Count; i++)
			{
				field(c + part(i), 29, parts[i], false);
			}
		}
		sums[0] += long.Parse(rec[3]);
		sums[1] += long.Parse(rec[2]);
		sums[2] += long.Parse(rec[4]);
		return data;
	}

	/// <summary>
	/// Writes the E record into the block at 388: the count and the three control sums.
	/// </summary>
	public static void writeERecord(DTAusFile* file, int count, long* sums)
	{
		byte* e = (byte*)file + 388;
		field(e, 128, "0128E", false);
		field(e + 10, 7, count.ToString(), true);
		field(e + 17, 13, "", true);
		field(e + 30, 17, sums[0].ToString(), true);
		field(e + 47, 17, sums[1].ToString(), true);
		field(e + 64, 13, sums[2].ToString(), true);
	}
}
