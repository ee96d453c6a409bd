/*
 * Drives DTAUSDocument1 end to end and checks the bytes and text it produces. Verein builds a
 * shared club fixture in which only the first two rows reach a DTAUS file, so each file test shows
 * which rows are kept and how the control sums add up. Table tests write CSV in code page 1250 and
 * read it back through importCSVSource. File tests read the DTAUS output as ISO-8859-15 and
 * compare fixed byte ranges. History tests parse a stored entry back through SZDTAus.
 */
using System;
using System.IO;
using System.Text;
using DTAus;
using Xunit;

namespace DTAus.Tests
{
	/// <summary>
	/// The DTAUS engine as DTAUSDocument1 drives it: source tables, the DTAUS file with its cover
	/// sheet, and the history.
	/// </summary>
	public class DTAUSTests
	{
		/// <summary>
		/// DTAUS bytes 0x5B, 0x5C and 0x5D stand for Ä, Ö and Ü, so in this encoding they read as
		/// '[', '\' and ']', which is how the expected strings spell them.
		/// </summary>
		private static readonly Encoding Latin = Encoding.GetEncoding("iso-8859-15");

		private static DTAUSDocument1 Verein(string type)
		{
			DTAUSDocument1 doc = new DTAUSDocument1();
			doc.docPath = DocumentTests.Temp("verein.dtam");
			doc.Name = "Turnverein Köln";
			doc.BLZ = "37040044";
			doc.Kto = "1234567";
			doc.TransactionType = type;
			doc.nutzeAusfuehrDatum = true;
			doc.ausfuehrDatum = new DateTime(2030, 3, 5);
			doc.Mitgliederliste.Add(DocumentTests.Member("Müller", "Anna", "37050198", "7654321", "1250", "Mitgliedsbeitrag 2024 erstes Halbjahr"));
			doc.Mitgliederliste.Add(DocumentTests.Member("Schulz", "Eva", "10010010", "123", "500", "Beitrag"));
			// The next three rows stay out of the DTAUS file: one is disabled, one deleted, and
			// the last has a BLZ the engine rejects.
			doc.Mitgliederliste.Add(DocumentTests.Member("Aus", "", "10070000", "5", "100", ""));
			doc.Mitgliederliste[2].Enabled = false;
			doc.Mitgliederliste.Add(DocumentTests.Member("Weg", "", "10070000", "6", "100", ""));
			doc.Mitgliederliste[3].Deleted = true;
			doc.Mitgliederliste.Add(DocumentTests.Member("Falsch", "", "12345678", "7", "100", ""));
			return doc;
		}

		private static string CSV(params string[] lines)
		{
			string path = DocumentTests.Temp("tabelle.csv");
			File.WriteAllLines(path, lines, Encoding.GetEncoding(1250));
			return path;
		}

		[Fact]
		public void CSVTableIsAppendedOrReplaced()
		{
			string path = CSV("\"Nummer\",\"Name\",\"Vorname\",\"BLZ\",\"Konto\",\"Betrag\",\"Verwendungszweck\"",
				"\"1\",\"Müller\",\"Anna\",\"37050198\",\"7654321\",\"12.50\",\"Beitrag, 1. Halbjahr\"",
				"\"2\",\"Schulz\",\"Eva\",\"10010010\",\"123\",\"7,5\",\"Spende\"");
			DTAUSDocument1 doc = new DTAUSDocument1();
			doc.docPath = DocumentTests.Temp("import.dtam");
			doc.importCSVSource(path, false);
			// Without replace, each import appends the file's two rows, giving 4; replace then
			// leaves 2.
			doc.importCSVSource(path, false);
			Assert.Equal(4, doc.recordCount);
			doc.importCSVSource(path, true);
			Assert.Equal(2, doc.recordCount);

			Mitgliedsdaten m = doc.Mitgliederliste[0];
			// Betrag comes back as whole cents: "12.50" gives 1250 and "7,5" gives 750, so a point
			// and a comma both work as the decimal sign.
			Assert.Equal(new[] { "Müller", "Anna", "37050198", "7654321", "1250", "Beitrag, 1. Halbjahr" }, new[] { m.Name, m.Vorname, m.BLZ, m.Konto, m.Betrag, m.Zweck });
			Assert.Equal("750", doc.Mitgliederliste[1].Betrag);
			Assert.True(doc.Mitgliederliste[1].Enabled);
		}

		[Fact]
		public void ExportedTableImportsBackWithTheSameRows()
		{
			DTAUSDocument1 doc = Verein("LASTSCHRIFT_EINZUGSERMAECHTIGUNG");
			string path = DocumentTests.Temp("export.csv");
			doc.exportCSV(path);

			DTAUSDocument1 back = new DTAUSDocument1();
			back.docPath = DocumentTests.Temp("back.dtam");
			back.importCSVSource(path, true);
			Assert.Equal(doc.recordCount, back.recordCount);
			for (int i = 0; i < doc.recordCount; i++) {
				// Rows are compared in order, field by field, so the export must keep the row
				// order and write Betrag as the same cent text.
				Mitgliedsdaten a = doc.Mitgliederliste[i], b = back.Mitgliederliste[i];
				Assert.Equal(new[] { a.Name, a.Vorname, a.BLZ, a.Konto, a.Betrag, a.Zweck }, new[] { b.Name, b.Vorname, b.BLZ, b.Konto, b.Betrag, b.Zweck });
			}
		}

		[Fact]
		public void DTAUSFileAndCoverSheetGoToTheDesktop()
		{
			string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			Directory.CreateDirectory(desktop);
			DTAUSDocument1 doc = Verein("LASTSCHRIFT_EINZUGSERMAECHTIGUNG");
			doc.saveToDTAUS();
			Assert.Equal("", doc.lastError);

			byte[] data = File.ReadAllBytes(Path.Combine(desktop, "dtaus0.txt"));
			string file = Latin.GetString(data);
			string today = DateTime.Now.ToString("ddMMyy");
			// These are the A record, Müller's C record, Schulz's C record and the E record.
			// Müller's record has one extension part, so it takes 256 bytes with 187 + 29 = 216 in
			// use. Schulz's record has none and also takes 256.
			Assert.Equal(128 + 256 + 256 + 128, data.Length);
			// Ö is written as '\' (0x5C), BLZ and account are zero-filled, the creation date is
			// today, and 05032030 is the execution date.
			Assert.Equal("0128ALK3704004400000000TURNVEREIN K\\LN            " + today + "    00012345670000000000"
				+ new string(' ', 15) + "05032030" + new string(' ', 24) + "1", file.Substring(0, 128));
			// Only the enabled, kept and valid rows: Müller, whose purpose takes an extension part, and Schulz.
			Assert.Equal("0216C" + "37040044" + "37050198" + "0007654321" + new string('0', 13) + "05000" + " " + new string('0', 11)
				+ "37040044" + "0001234567" + "00000001250" + "   " + "M]LLER, ANNA".PadRight(27) + new string(' ', 8), file.Substring(128, 128));
			// The second section holds the first 27 characters of the 37-character purpose. It
			// then holds the part count 01 and a type-02 part with the last 10 characters.
			Assert.Equal(("TURNVEREIN K\\LN".PadRight(27) + "MITGLIEDSBEITRAG 2024 ERSTE" + "1  01" + "02S HALBJAHR").PadRight(128), file.Substring(256, 128));
			Assert.Equal("0187C" + "37040044" + "10010010" + "0000000123", file.Substring(384, 31));
			Assert.Equal("BEITRAG".PadRight(27) + "1  00", file.Substring(512 + 27, 32));
			// The count is 2. The account sum is 7654321 + 123 = 7654444, the BLZ sum 37050198 +
			// 10010010 = 47060208, and the amount sum 1250 + 500 = 1750 cents.
			Assert.Equal("0128E     0000002000000000000000000000007654444000000000470602080000000001750"
				+ new string(' ', 51), file.Substring(640, 128));

			string sheet = File.ReadAllText(Path.Combine(desktop, "dtaus0.html"));
			Assert.Contains("Lastschriften - Einzugsermächtigung", sheet);
			Assert.Contains("Ausführungsdatum:</td><td class=\"right\">05.03.2030<", sheet);
			Assert.Contains("Anzahl der Datensätze C:</td><td class=\"right\">2<", sheet);
			Assert.Contains("Summe der Beträge in EUR:</td><td class=\"right\">17,50<", sheet);
			Assert.Contains("Kontrollsumme Kontonummern:</td><td class=\"right\">7654444<", sheet);
			Assert.Contains("Kontrollsumme Bankleitzahlen:</td><td class=\"right\">47060208<", sheet);
		}

		[Fact]
		public void HistoryEntryReadsBackAsTheDTAUSPageListsIt()
		{
			DTAUSDocument1 doc = Verein("GUTSCHRIFT_LOHNGEHALT");
			doc.addDTAUSRecord();

			SZDTAus dtaus = new SZDTAus();
			Assert.True(doc.DTAUSRecordList[0].fillDTAUS(dtaus));
			SZDTAusResult res = dtaus.getResult();
			Assert.Equal(ETransactionType.GUTSCHRIFT_LOHNGEHALT, res.TransType);
			// Ö is restored from byte 0x5C, and TrimEnd drops the blank fill of the 27-byte name
			// field.
			Assert.Equal("TURNVEREIN KÖLN", res.Name.TrimEnd());
			Assert.Equal(new[] { "37040044", "1234567", "05.03.2030", "2", "17,50" }, new[] { res.BLZ, res.KTONR, res.PerformDate, res.NumberOfCSets, res.TotalEUR });
			Assert.Equal(2, dtaus.getRecordCount());
			SZDTAusRecord rec = dtaus.getRecord(0);
			Assert.Equal(new[] { "MÜLLER, ANNA", "37050198", "7654321", "1250", "MITGLIEDSBEITRAG 2024 ERSTES HALBJAHR" }, new[] { rec.Name, rec.BLZ, rec.Konto, rec.Betrag, rec.Zweck });

			// 300 '0' characters hold no A record, so ReadFromMem refuses them.
			Assert.False(new SZDTAus().ReadFromMem(Latin.GetBytes(new string('0', 300))));
		}

		[Fact]
		public void LongNameAndPurposeTakeAThirdSection()
		{
			DTAUSDocument1 doc = Verein("GUTSCHRIFT_UEBERWEISUNG");
			doc.Mitgliederliste.Clear();
			string zweck = "Rechnung 2024-117 vom 3.5. Reparatur der Vereinsheizung und Material, Teil zwei";
			doc.Mitgliederliste.Add(DocumentTests.Member("Schmidt-Lüdenscheid-Hansen", "Anna", "10070000", "55", "9999", zweck));
			doc.addDTAUSRecord();

			byte[] data = doc.DTAUSRecordList[0].data;
			// The name has 32 characters and the purpose 79. That gives one name part and two
			// purpose parts, and size(3) = 128 × 3 = 384 bytes between the 128-byte A and E
			// records.
			Assert.Equal(128 + 384 + 128, data.Length);
			// One part continues the name and two continue the purpose: 187 + 3 x 29 bytes.
			Assert.Equal("0274CGK", Latin.GetString(data, 128, 5) + Latin.GetString(data, 5, 2));
			SZDTAus dtaus = new SZDTAus();
			Assert.True(doc.DTAUSRecordList[0].fillDTAUS(dtaus));
			Assert.Equal(ETransactionType.GUTSCHRIFT_UEBERWEISUNG, dtaus.getResult().TransType);
			Assert.Equal("SCHMIDT-LÜDENSCHEID-HANSEN, ANNA", dtaus.getRecord(0).Name);
			Assert.Equal(zweck.ToUpperInvariant(), dtaus.getRecord(0).Zweck);
		}

		[Fact]
		public void UnknownOriginatorBLZIsRefused()
		{
			DTAUSDocument1 doc = Verein("LASTSCHRIFT_EINZUGSERMAECHTIGUNG");
			doc.BLZ = "12345678";
			// Assert.Throws matches the exact type, so saveToDTAUS must throw a plain Exception
			// here.
			Exception e = Assert.Throws<Exception>(() => doc.saveToDTAUS());
			Assert.Equal("Bitte geben Sie zunächst eine gültige Auftrageber BLZ ein!", e.Message);
		}
	}
}
