/*
 * Tests exercise the member-list document the way the app's form drives it. They save and reopen
 * procedure files, convert the older file format, keep the recent-files list, sort the table and
 * route row edits through an undoable command list. The two helpers give each test a fresh file
 * path and a member row with six text fields set.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using DTAus;
using Xunit;

namespace DTAus.Tests
{
	/// <summary>
	/// The procedure file, the recent-files list and the table edits, as DTAUSmacher drives them.
	/// </summary>
	public class DocumentTests
	{
		internal static string Temp(string name)
		{
			// A new GUID-named folder per call keeps tests from sharing files and guarantees the
			// returned file does not exist yet, which the empty-document check relies on.
			string dir = Path.Combine(Path.GetTempPath(), "dtaus-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		/// <summary>
		/// Only the six text fields are set, so Enabled and Deleted keep their defaults; the
		/// command test relies on Enabled starting true.
		/// </summary>
		internal static Mitgliedsdaten Member(string name, string vorname, string blz, string konto, string betrag, string zweck)
		{
			Mitgliedsdaten m = new Mitgliedsdaten();
			m.Name = name;
			m.Vorname = vorname;
			m.BLZ = blz;
			m.Konto = konto;
			m.Betrag = betrag;
			m.Zweck = zweck;
			return m;
		}

		[Fact]
		public void SavedProcedureFileOpensAgain()
		{
			DTAUSDocument1 doc = new DTAUSDocument1();
			doc.docPath = Temp("verein.dtam");
			doc.Name = "Turnverein Köln";
			doc.BLZ = "37040044";
			doc.Kto = "1234567";
			doc.TransactionType = "GUTSCHRIFT_UEBERWEISUNG";
			doc.Mitgliederliste.Add(Member("Müller", "Anna", "37050198", "7654321", "1250", "Beitrag"));
			doc.Mitgliederliste[0].Enabled = false;
			doc.save();

			DTAUSDocument1 read = DTAUSDocumentFactory.readDoc1(doc.docPath);
			Assert.Equal("Turnverein Köln", read.Name);
			Assert.Equal("GUTSCHRIFT_UEBERWEISUNG", read.TransactionType);
			Assert.Equal("Müller", read.Mitgliederliste[0].Name);
			Assert.False(read.Mitgliederliste[0].Enabled);
			Assert.Equal("1250", DTAUSDocumentFactory.tryReadDoc(doc.docPath).Mitgliederliste[0].Betrag);

			// A file that is there but reads as neither format opens as nothing, so no save overwrites it.
			string broken = Temp("kaputt.dtam");
			// Keeping only the first 300 characters leaves the XML unclosed, so neither reader can
			// parse it.
			File.WriteAllText(broken, File.ReadAllText(doc.docPath).Substring(0, 300));
			Assert.Null(DTAUSDocumentFactory.readDoc1(broken));
			Assert.Null(DTAUSDocumentFactory.tryReadDoc(broken));
			string other = Temp("fremd.dtam");
			// Well-formed XML with an unknown root element must still be rejected rather than read
			// as an empty document.
			File.WriteAllText(other, "<?xml version=\"1.0\"?><andere />");
			Assert.Null(DTAUSDocumentFactory.readDoc1(other));
			// A path that does not exist yields a new, empty document instead of null.
			Assert.Equal(0, DTAUSDocumentFactory.readDoc1(Temp("neu.dtam")).recordCount);
		}

		[Fact]
		public void OldFormatFileIsConvertedAndSavedAgain()
		{
			string path = Temp("alt.dtam");
			DTAUSDocument old = new DTAUSDocument();
			old.name = "Chor";
			old.blz = "10070000";
			old.kto = "99";
			SZDTAusRecord rec = new SZDTAusRecord();
			rec.Name = "Schulz";
			rec.Vorname = "Eva";
			rec.BLZ = "10010010";
			rec.Konto = "123";
			rec.Betrag = "500";
			rec.Zweck = "Spende";
			old.records = new SZDTAusRecord[] { rec };
			using (StreamWriter w = new StreamWriter(path)) {
				new XmlSerializer(typeof(DTAUSDocument)).Serialize(w, old);
			}
			// The new-format reader refuses the old layout; only readDoc1 converts it, filling in
			// the direct-debit transaction type the old format lacks.
			Assert.Null(DTAUSDocumentFactory.tryReadDoc(path));

			DTAUSDocument1 doc = DTAUSDocumentFactory.readDoc1(path);
			Assert.Equal("Chor", doc.Name);
			Assert.Equal("LASTSCHRIFT_EINZUGSERMAECHTIGUNG", doc.TransactionType);
			Assert.Equal("Schulz", doc.Mitgliederliste[0].Name);
			// The form sets the path and saves on every navigation, so the file is saved in the new format.
			doc.docPath = path;
			doc.save();
			Assert.Equal("Eva", DTAUSDocumentFactory.tryReadDoc(path).Mitgliederliste[0].Vorname);
		}

		[Fact]
		public void RecentFilesListKeepsTheLastUsedFirst()
		{
			DTAUSSettings settings = DTAUSSettings.read();
			// Trace: a; then b,a; a moves back to the front giving a,b; removing b leaves a; c
			// gives c,a. The remove call uses backslashes yet matches, and the read-back paths
			// show forward slashes stored as backslashes.
			settings.update("/daten/a.dtam");
			settings.update("/daten/b.dtam");
			settings.update("/daten/a.dtam");
			settings.remove("\\daten\\b.dtam");
			settings.update("/daten/c.dtam");

			DTAUSSettings read = DTAUSSettings.read();
			Assert.Equal("\\daten\\c.dtam", read.recFiles[0].path);
			Assert.Equal("\\daten\\a.dtam", read.recFiles[1].path);
			Assert.DoesNotContain(read.recFiles, f => f.path == "\\daten\\b.dtam");
		}

		[Fact]
		public void TableSortsByAColumnBothWays()
		{
			DTAUSDocument1 doc = new DTAUSDocument1();
			doc.Mitgliederliste.Add(Member("Berg", "", "", "", "", ""));
			doc.Mitgliederliste.Add(Member("Adler", "", "", "", "", ""));
			doc.Mitgliederliste.Add(Member("Christ", "", "", "", "", ""));
			// False sorts ascending by name and true sorts descending.
			doc.sortByName(false);
			Assert.Equal(new[] { "Adler", "Berg", "Christ" }, doc.Mitgliederliste.ConvertAll(m => m.Name));
			doc.sortByName(true);
			Assert.Equal(new[] { "Christ", "Berg", "Adler" }, doc.Mitgliederliste.ConvertAll(m => m.Name));
		}

		[Fact]
		public void TableEditsGoThroughCommands()
		{
			DTAUSDocument1 doc = new DTAUSDocument1();
			doc.docPath = Temp("edit.dtam");
			doc.Mitgliederliste.Add(Member("Alt", "", "", "", "", ""));
			doc.Mitgliederliste.Add(Member("Bleibt", "", "", "", "", ""));
			Commands cmds = new Commands();

			// Preparing a delete only marks the row; the save drops marked rows, so the second row
			// moves to index 0 and the count falls to 1.
			cmds.doIt(doc, new CmdPrepareDelete(0));
			Assert.True(doc.Mitgliederliste[0].Deleted);
			doc.save();
			Assert.Equal("Bleibt", doc.Mitgliederliste[0].Name);
			Assert.Equal(1, doc.recordCount);

			cmds.doIt(doc, new CmdEnable(0));
			Assert.False(doc.Mitgliederliste[0].Enabled);

			// The copy is taken after the enable step, so the changed data still carries Enabled
			// false and only Konto differs.
			Mitgliedsdaten changed = new Mitgliedsdaten(doc.Mitgliederliste[0]);
			changed.Konto = "42";
			cmds.doIt(doc, new CmdChangeData(0, changed));
			Assert.Equal("42", doc.Mitgliederliste[0].Konto);
			Assert.False(doc.Mitgliederliste[0].Enabled);
			// Undo runs in reverse order: first the data change restores the empty Konto, then the
			// enable step restores Enabled.
			cmds.undo();
			Assert.Equal("", doc.Mitgliederliste[0].Konto);
			cmds.undo();
			Assert.True(doc.Mitgliederliste[0].Enabled);

			// Inserting at index recordCount appends the row at the end; undoing removes it again.
			cmds.doIt(doc, new CmdAddData(doc.recordCount, Member("Neu", "", "", "", "", "")));
			Assert.Equal("Neu", doc.Mitgliederliste[1].Name);
			cmds.undo();
			Assert.Equal(1, doc.recordCount);
		}

		[Fact]
		public void RowChecksColourTheTable()
		{
			Mitgliedsdaten m = Member("Muster", "Max", "37040044", "532013000", "1250", "");
			Assert.True(m.isValidDTAUS());
			Assert.Equal("Commerzbank Köln", m.getBankInfoString().TrimEnd());

			// An unknown code and one containing a letter both fail the bank-code check.
			Assert.False(Member("", "", "12345678", "1", "1", "").isValidBLZ());
			Assert.False(Member("", "", "3704004x", "1", "1", "").isValidBLZ());
			Assert.Equal("&lt;unbekannte Bank&gt;", Member("", "", "12345678", "1", "1", "").getBankInfoString());
			// An all-zero account and an 11-digit account both fail; an amount of zero or one with
			// a comma fails.
			Assert.False(Member("", "", "", "0000", "", "").isValidKonto());
			Assert.False(Member("", "", "", "12345678901", "", "").isValidKonto());
			Assert.False(Member("", "", "", "", "0", "").isValidBetrag());
			Assert.False(Member("", "", "", "", "12,50", "").isValidBetrag());
			Assert.False(Member("", "", "", "", "", "").isValidName());
			// One bad field, here the account "0", makes the whole row invalid.
			Assert.False(Member("Muster", "Max", "37040044", "0", "1250", "").isValidDTAUS());
		}
	}
}
