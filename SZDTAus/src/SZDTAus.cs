/*
 * Builds and reads DTAUS bank transfer files through a single native block held in the static
 * Module1._dtaus, so every instance of the class works on the same block. The constructor and the
 * prepare methods free any current block and put a fresh 584-byte one from initFile in its place.
 * The setters, readRecords, addRecord and ReadFromMem then fill it. Write2Mem emits the A, C and E
 * records from it, and getResult reads header and totals fields back from fixed offsets. Strings
 * cross into native code as null-terminated ISO-8859-15 buffers that are freed right after each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;


public class SZDTAus : IDisposable
{
	/// <summary>
	/// Returns a heap buffer holding the string's ISO-8859-15 bytes followed by a zero byte, e.g.
	/// "AB" gives three bytes 65, 66, 0.
	/// </summary>
	private unsafe sbyte* stringToChar(string str)
	{
		int num;
		byte[] bytes = Encoding.GetEncoding("iso-8859-15").GetBytes(str);
		// One extra byte holds the terminator. Callers free the buffer with Module1.delete.
		sbyte* ptr = (sbyte*)Module1.@new((uint)(bytes.Length + 1));
		ptr[bytes.Length] = 0;
		num = 0;
		// An empty string skips the copy and leaves only the terminator.
		if (0 < bytes.Length)
		{
			do
			{
				ptr[num] = (sbyte)bytes[num];
				num++;
			}
			while (num < bytes.Length);
		}
		return ptr;
	}

	/// <summary>
	/// Decodes exactly len bytes as ISO-8859-15. First the bytes for '[', '\', ']' and '~' (91, 92,
	/// 93 and 126) are replaced by 196, 214, 220 and 223, which that encoding reads as Ä, Ö, Ü and
	/// ß.
	/// </summary>
	private unsafe string charToString(sbyte* str, int len)
	{
		int num;
		byte[] numArray;
		Encoding encoding = Encoding.GetEncoding("iso-8859-15");
		numArray = new byte[len];
		Marshal.Copy((IntPtr)str, numArray, 0, len);
		num = 0;
		if (0 < len)
		{
			do
			{
				switch (numArray[num] - 91)
				{
					case 0:
					{
						numArray[num] = 196;
						break;
					}
					case 1:
					{
						numArray[num] = 214;
						break;
					}
					case 2:
					{
						numArray[num] = 220;
						break;
					}
					case 35:
					{
						numArray[num] = 223;
						break;
					}
				}
				num++;
			}
			while (num < len);
		}
		return encoding.GetString(numArray);
	}

	/// <summary>
	/// Measures up to the first zero byte and decodes that span; a buffer that starts with zero
	/// yields an empty string.
	/// </summary>
	private unsafe string charToString(sbyte* str)
	{
		sbyte* numPointer = str;
		if (*str != 0)
		{
			do
			{
				numPointer = numPointer + 1;
			}
			while (*numPointer != 0);
		}
		int num = (int)((long)numPointer - (long)str);
		return this.charToString(str, num);
	}

	/// <summary>
	/// Frees any block the static field already points to only after the new block is built, then
	/// publishes the new one.
	/// </summary>
	public unsafe SZDTAus()
	{
		DTAusFile* dTAusFilePointer = (DTAusFile*)Module1.@new(584);
		bool flag = false;
		DTAusFile* dTAusFilePointer1;
		try
		{
			if (dTAusFilePointer != null)
			{
				// If initFile throws, flag stays false and the finally block frees the raw
				// 584-byte block.
				dTAusFilePointer1 = Module1.initFile(dTAusFilePointer);
			}
			else
			{
				dTAusFilePointer1 = null;
			}
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				Module1.delete((void*)dTAusFilePointer);
			}
		}
		this.releaseFile();
		Module1._dtaus = dTAusFilePointer1;
	}

	/// <summary>
	/// Does not null the static pointer, so callers must assign a new block right after.
	/// </summary>
	private unsafe void releaseFile()
	{
		DTAusFile* mDTAus = Module1._dtaus;
		if (Module1._dtaus != null)
		{
			Module1.freeRecords(Module1._dtaus);
			Module1.delete((void*)mDTAus);
		}
	}

	/// <summary>
	/// Resets the shared block to a fresh, empty one so that ReadFromMem can fill it; any records
	/// pushed before are freed.
	/// </summary>
	public unsafe void prepareReadRecords()
	{
		DTAusFile* dTAusFilePointer;
		DTAusFile* mDTAus = Module1._dtaus;
		if (Module1._dtaus != null)
		{
			Module1.freeRecords(Module1._dtaus);
			Module1.delete((void*)mDTAus);
		}
		DTAusFile* dTAusFilePointer1 = (DTAusFile*)Module1.@new(584);
		bool flag = false;
		try
		{
			if (dTAusFilePointer1 != null)
			{
				dTAusFilePointer = Module1.initFile(dTAusFilePointer1);
			}
			else
			{
				dTAusFilePointer = null;
			}
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				Module1.delete((void*)dTAusFilePointer1);
			}
		}
		Module1._dtaus = dTAusFilePointer;
	}

	/// <summary>
	/// Starts a new file of the given type. The static field is reassigned before the header is
	/// written because the offset writes below go through Module1._dtaus.
	/// </summary>
	public unsafe void prepareAddRecords(ETransactionType type)
	{
		DTAusFile* dTAusFilePointer;
		DTAusFile* mDTAus = Module1._dtaus;
		if (Module1._dtaus != null)
		{
			Module1.freeRecords(Module1._dtaus);
			Module1.delete((void*)mDTAus);
		}
		DTAusFile* dTAusFilePointer1 = (DTAusFile*)Module1.@new(584);
		bool flag = false;
		try
		{
			if (dTAusFilePointer1 != null)
			{
				dTAusFilePointer = Module1.initFile(dTAusFilePointer1);
			}
			else
			{
				dTAusFilePointer = null;
			}
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				Module1.delete((void*)dTAusFilePointer1);
			}
		}
		// The type is stored at offset 580, the same slot getResult and ReadFromMem use, before
		// initHeader fills the header for it.
		Module1._dtaus = dTAusFilePointer;
		*(int*)((byte*)dTAusFilePointer + 580) = (int)type;
		Module1.initHeader((DTAusHeader*)dTAusFilePointer, type);
		*(int*)((byte*)Module1._dtaus + 560) = 0;
		*(int*)((byte*)Module1._dtaus + 564) = 1;
		*(int*)((byte*)Module1._dtaus + 548) = 2;
		*(int*)((byte*)Module1._dtaus + 552) = 3;
		*(int*)((byte*)Module1._dtaus + 556) = 4;
		*(int*)((byte*)Module1._dtaus + 568) = 5;
	}

	/// <summary>
	/// These setters pass a temporary copy of the string to the current block and free it straight
	/// after; they need a block to exist, from the constructor or a prepare call.
	/// </summary>
	public unsafe void SetUserName(string name)
	{
		sbyte* chars = this.stringToChar(name);
		Module1.setUserName(Module1._dtaus, chars);
		Module1.delete(chars);
	}

	public unsafe void SetUserBLZ(string blz)
	{
		sbyte* chars = this.stringToChar(blz);
		Module1.setUserBLZ(Module1._dtaus, chars);
		Module1.delete(chars);
	}

	public unsafe void SetUserKtoNr(string kto)
	{
		sbyte* chars = this.stringToChar(kto);
		Module1.setUserKtoNr(Module1._dtaus, chars);
		Module1.delete(chars);
	}

	public unsafe void SetCurrentDate(string cd)
	{
		sbyte* chars = this.stringToChar(cd);
		Module1.setCurrentDate(Module1._dtaus, chars);
		Module1.delete(chars);
	}

	public unsafe void SetActiveDate(string cd)
	{
		sbyte* chars = this.stringToChar(cd);
		Module1.setActiveDate(Module1._dtaus, chars);
		Module1.delete(chars);
	}

	/// <summary>
	/// Treats offset 516 as a vector and shifts the distance between its last and first right by
	/// two, i.e. divides it by four: a distance of 12 gives 3.
	/// </summary>
	public unsafe int getRecordCount()
	{
		std.vector* list = (std.vector*)((byte*)Module1._dtaus + 516);
		return (list->last - list->first) >> 2;
	}

	public unsafe SZDTAusResult getResult()
	{
		// Fields come from fixed offsets in the block: name and creation date from the first 128
		// bytes, and counts and sums from the E record copied to offset 388.
		sbyte* data = (sbyte*)Module1._dtaus;
		SZDTAusResult result = new SZDTAusResult();
		result.Name = this.charToString(data + 23, 27);
		result.CreationDate = string.Concat(this.charToString(data + 50, 2), ".", this.charToString(data + 52, 2), ".", this.charToString(data + 54, 2));

		// Eight blanks where the execution date belongs mean none was set, so the creation date
		// stands in.
		int blanks = 0;
		while (data[95 + blanks] == 32)
		{
			blanks = blanks + 1;
			if (blanks >= 8)
			{
				break;
			}
		}
		if (blanks >= 8)
		{
			result.PerformDate = result.CreationDate;
		}
		else
		{
			result.PerformDate = string.Concat(this.charToString(data + 95, 2), ".", this.charToString(data + 97, 2), ".", this.charToString(data + 99, 4));
		}

		// Leading '0' bytes are skipped but at least one digit is kept, e.g. "0000012345" gives
		// ktoZeros 5 and "12345", and "0000000000" gives "0".
		int ktoZeros = 0;
		while (data[60 + ktoZeros] == 48)
		{
			ktoZeros = ktoZeros + 1;
			if (ktoZeros >= 9)
			{
				break;
			}
		}
		result.KTONR = this.charToString(data + 60 + ktoZeros, 10 - ktoZeros);

		int blzZeros = 0;
		while (data[7 + blzZeros] == 48)
		{
			blzZeros = blzZeros + 1;
			if (blzZeros >= 7)
			{
				break;
			}
		}
		result.BLZ = this.charToString(data + 7 + blzZeros, 8 - blzZeros);

		int chkBlzZeros = 0;
		while (data[435 + chkBlzZeros] == 48)
		{
			chkBlzZeros = chkBlzZeros + 1;
			if (chkBlzZeros >= 16)
			{
				break;
			}
		}
		result.ChkBLZ = this.charToString(data + 435 + chkBlzZeros, 17 - chkBlzZeros);

		int chkKtoZeros = 0;
		while (data[418 + chkKtoZeros] == 48)
		{
			chkKtoZeros = chkKtoZeros + 1;
			if (chkKtoZeros >= 16)
			{
				break;
			}
		}
		result.ChkKtoNr = this.charToString(data + 418 + chkKtoZeros, 17 - chkKtoZeros);

		int totalZeros = 0;
		while (data[452 + totalZeros] == 48)
		{
			totalZeros = totalZeros + 1;
			if (totalZeros >= 10)
			{
				break;
			}
		}
		// Eleven euro digits, stripped of leading zeros, then the two cent digits, e.g.
		// "00000012345" and "67" give "12345,67".
		result.TotalEUR = string.Concat(this.charToString(data + 452 + totalZeros, 11 - totalZeros), ",", this.charToString(data + 463, 2));

		int setZeros = 0;
		while (data[398 + setZeros] == 48)
		{
			setZeros = setZeros + 1;
			if (setZeros >= 6)
			{
				break;
			}
		}
		result.NumberOfCSets = this.charToString(data + 398 + setZeros, 7 - setZeros);
		result.TransType = (ETransactionType)(*(int*)((byte*)Module1._dtaus + 580));
		return result;
	}

	/// <summary>
	/// Reads a source table: the CSV that DTAUSDocument1.exportCSV writes, a header line and then
	/// Nummer, Name, Vorname, BLZ, Konto, Betrag in euros and Verwendungszweck. Amounts become whole
	/// cents.
	/// </summary>
	public unsafe void readRecords(string path)
	{
		// Read with code page 1250. The first line is the header and is skipped.
		string[] lines = File.ReadAllLines(path, Encoding.GetEncoding(1250));
		for (int i = 1; i < lines.Length; i++)
		{
			List<string> cols = new List<string>();
			StringBuilder col = new StringBuilder();
			bool quoted = false;
			for (int j = 0; j < lines[i].Length; j++)
			{
				char ch = lines[i][j];
				// A doubled quote inside a quoted field adds one literal quote; other quotes only
				// toggle whether commas split.
				if (ch == '"' && quoted && j + 1 < lines[i].Length && lines[i][j + 1] == '"')
				{
					col.Append(ch);
					j++;
				}
				else if (ch == '"')
				{
					quoted = !quoted;
				}
				else if (ch == ',' && !quoted)
				{
					cols.Add(col.ToString());
					col.Length = 0;
				}
				else
				{
					col.Append(ch);
				}
			}
			cols.Add(col.ToString());
			// Rows with fewer than seven columns are dropped silently; column 0 (Nummer) is never
			// stored.
			if (cols.Count < 7)
			{
				continue;
			}
			// "12.50" and "12,50" both give 1250; an amount that does not parse stays empty.
			decimal euro;
			string cents = "";
			if (decimal.TryParse(cols[5].Trim().Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out euro))
			{
				// Math.Round on a decimal rounds half to even, so "12.345" gives 1234.5 and then
				// 1234.
				cents = ((long)Math.Round(euro * 100)).ToString();
			}
			Module1.push(Module1._dtaus, new string[] { cols[1], cols[2], cols[3].Trim(), cols[4].Trim(), cents, cols[6] });
		}
	}

	/// <summary>
	/// The six strings come back in the order push stored them: Name, Vorname, BLZ, Konto, Betrag,
	/// Zweck.
	/// </summary>
	public unsafe SZDTAusRecord getRecord(int index)
	{
		string[] fields = Module1.record(Module1._dtaus, index);
		SZDTAusRecord record = new SZDTAusRecord();
		record.Name = fields[0];
		record.Vorname = fields[1];
		record.BLZ = fields[2];
		record.Konto = fields[3];
		record.Betrag = fields[4];
		record.Zweck = fields[5];
		return record;
	}

	public unsafe void addRecord(SZDTAusRecord record)
	{
		// Null fields become empty strings so push always gets six entries.
		Module1.push(Module1._dtaus, new string[] { record.Name ?? "", record.Vorname ?? "", record.BLZ ?? "", record.Konto ?? "", record.Betrag ?? "", record.Zweck ?? "" });
	}

	/// <summary>
	/// Returns the whole DTAUS file: the A record, a C record for each added record and the E
	/// record, which also stays in the block for getResult.
	/// </summary>
	public unsafe byte[] Write2Mem()
	{
		MemoryStream file = new MemoryStream();
		byte[] record = new byte[128];
		Marshal.Copy((IntPtr)Module1._dtaus, record, 0, 128);
		file.Write(record, 0, 128);
		// The three running sums are shared across all buildCRecord calls and then handed to
		// writeERecord, which builds the E record from them.
		long* sums = stackalloc long[3];
		sums[0] = 0;
		sums[1] = 0;
		sums[2] = 0;
		int count = this.getRecordCount();
		for (int i = 0; i < count; i++)
		{
			record = Module1.buildCRecord(Module1._dtaus, i, sums);
			file.Write(record, 0, record.Length);
		}
		Module1.writeERecord(Module1._dtaus, count, sums);
		record = new byte[128];
		Marshal.Copy((IntPtr)((byte*)Module1._dtaus + 388), record, 0, 128);
		file.Write(record, 0, 128);
		return file.ToArray();
	}

	/// <summary>
	/// Strips leading zeros but keeps one digit, e.g. "00001234" gives "1234" and "0000" gives "0".
	/// </summary>
	private static string digits(string number)
	{
		number = number.TrimStart('0');
		return number.Length == 0 ? "0" : number;
	}

	/// <summary>
	/// Reads a DTAUS file back: the A and E records into the block, the C records into the list
	/// and the transaction type, from the first text key, into offset 580.
	/// </summary>
	public unsafe bool ReadFromMem(byte[] data)
	{
		// The block is reset before validation, so even a false return leaves an empty block.
		this.prepareReadRecords();
		if (data == null || data.Length < 256 || data[4] != 'A')
		{
			return false;
		}
		byte* block = (byte*)Module1._dtaus;
		// A fallback type from the byte after 'A'; the first C record's key overrides it.
		ETransactionType type = data[5] == 'L' ? ETransactionType.LASTSCHRIFT_EINZUGSERMAECHTIGUNG : ETransactionType.GUTSCHRIFT_UEBERWEISUNG;
		int pos = 128;
		try
		{
			fixed (byte* d = data)
			{
				sbyte* s = (sbyte*)d;
				Marshal.Copy(data, 0, (IntPtr)block, 128);
				while (pos + 256 <= data.Length && data[pos + 4] == 'C')
				{
					// Each C record states its number of extension parts, which fixes its length
					// through Module1.size. Non-digit text here throws FormatException, caught
					// below as a failed read.
					int parts = int.Parse(this.charToString(s + pos + 185, 2));
					int size = Module1.size(parts);
					if (pos + size > data.Length)
					{
						return false;
					}
					string name = this.charToString(s + pos + 93, 27);
					string zweck = this.charToString(s + pos + 155, 27);
					// Extension parts of kind "01" lengthen the name and parts of kind "02"
					// lengthen the purpose; other kinds are ignored.
					for (int i = 0; i < parts; i++)
					{
						int at = pos + Module1.part(i);
						string kind = this.charToString(s + at, 2);
						if (kind == "01")
						{
							name += this.charToString(s + at + 2, 27);
						}
						else if (kind == "02")
						{
							zweck += this.charToString(s + at + 2, 27);
						}
					}
					if (pos == 128)
					{
						string key = this.charToString(s + pos + 44, 2);
						// Key "05" means direct debit, "53" salary credit, and anything else a
						// plain transfer.
						type = key == "05" ? ETransactionType.LASTSCHRIFT_EINZUGSERMAECHTIGUNG : key == "53" ? ETransactionType.GUTSCHRIFT_LOHNGEHALT : ETransactionType.GUTSCHRIFT_UEBERWEISUNG;
					}
					// Vorname is empty because a C record carries only one name field; BLZ,
					// account and amount lose their leading zeros.
					Module1.push(Module1._dtaus, new string[] { name.TrimEnd(), "", digits(this.charToString(s + pos + 13, 8)), digits(this.charToString(s + pos + 21, 10)), digits(this.charToString(s + pos + 79, 11)), zweck.TrimEnd() });
					pos += size;
				}
			}
		}
		catch (FormatException)
		{
			return false;
		}
		// After the last C record an E record of 128 bytes must follow, or the read fails even
		// though records were already pushed.
		if (pos + 128 > data.Length || data[pos + 4] != 'E')
		{
			return false;
		}
		Marshal.Copy(data, pos, (IntPtr)(block + 388), 128);
		*(int*)(block + 580) = (int)type;
		return true;
	}

	protected virtual unsafe void Dispose(bool disposing)
	{
		// Nulling the pointer lets later Dispose calls skip the free. With disposing false nothing
		// is released.
		if (disposing)
		{
			DTAusFile* mDTAus = Module1._dtaus;
			if (Module1._dtaus != null)
			{
				Module1.freeRecords(Module1._dtaus);
				Module1.delete((void*)mDTAus);
				Module1._dtaus = null;
			}
		}
	}

	/// <summary>
	/// No finalizer is shown, so SuppressFinalize only matters for a subclass that adds one.
	/// </summary>
	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}
}
