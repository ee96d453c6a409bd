/*
 * Holds one direct-debit procedure: the ordering party's name, bank code and account, a list of
 * member rows to collect from, and a newest-first history of DTAUS buffers already produced, all
 * written to docPath by XmlSerializer. Imports read records through SZDTAus into Mitgliederliste.
 * createDTAUSBuffer checks the ordering party and copies the enabled, valid, non-deleted rows into
 * a fresh SZDTAus; addDTAUSRecord stores that buffer in the history, and saveToDTAUS writes it to
 * the desktop with an HTML cover sheet. Rows are only flagged Deleted by the UI and are removed by
 * every save. DTAUSDocumentFactory loads files in this format or converts files in the older
 * DTAUSDocument format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace DTAus
{
	/// <summary>
	/// XmlSerializer writes every public field under its own name, so renaming or retyping one
	/// means existing files no longer fill it.
	/// </summary>
	public class DTAUSDocument1 : DTAUSDocumentBase
	{
		/// <summary>
		/// These are the ordering party's name, bank code and account. BLZ must pass
		/// BLZChecker.Exists and Kto must be all digits and non-zero, but this is checked only when
		/// a DTAUS buffer is built.
		/// </summary>
		public string Name;
		public string BLZ;
		public string Kto;
		/// <summary>
		/// Key into DTAUSDocumentBase.transTypes; the value looked up there sets the record kind in
		/// createDTAUSBuffer and, through transNames, the cover-sheet heading.
		/// </summary>
		public string TransactionType;
		/// <summary>
		/// Updated only after both desktop files of saveToDTAUS have been written.
		/// </summary>
		public DateTime letzteDTAUSErstellung;
		/// <summary>
		/// ausfuehrDatum reaches the buffer only when nutzeAusfuehrDatum is true.
		/// </summary>
		public DateTime ausfuehrDatum;
		public bool nutzeAusfuehrDatum;
		
		/// <summary>
		/// Empty means the last saveToDTAUS succeeded; otherwise it holds the German message naming
		/// the file that could not be written.
		/// </summary>
		public string lastError;
		
		public List<Mitgliedsdaten> Mitgliederliste;
		/// <summary>
		/// History of generated buffers, newest at index 0 because addDTAUSRecord inserts at the
		/// front.
		/// </summary>
		public List<DTAusRecord> DTAUSRecordList;
		
		/// <summary>
		/// Converts a document in the older DTAUSDocument format, which has no history list; the
		/// result starts with an empty one.
		/// </summary>
		public DTAUSDocument1(DTAUSDocument doc)
		{
			Version = "1.0.0";
			Name = doc.name;
			BLZ = doc.blz;
			Kto = doc.kto;
			lastError = "";
			
			Mitgliederliste = new List<Mitgliedsdaten>();
			DTAUSRecordList = new List<DTAusRecord>();
			if(doc.records != null) {
				foreach(SZDTAusRecord r in doc.records) {
					Mitgliederliste.Add(new Mitgliedsdaten(r));
				}
			}
			
			letzteDTAUSErstellung = doc.dtausCreationDate;
			
			// ausfuehrDatum takes the old creation date but has no effect, because
			// nutzeAusfuehrDatum starts false.
			this.ausfuehrDatum = doc.dtausCreationDate;
			nutzeAusfuehrDatum = false;
			
			// Because docPath is kept, the next save rewrites the old-format file in this format.
			this.docPath = doc.docPath;
			
			TransactionType = "LASTSCHRIFT_EINZUGSERMAECHTIGUNG";
		}
		
		public DTAUSDocument1() : base()
		{
			Version = "1.0.0";
			Name = "";
			BLZ = "";
			Kto = "";
			lastError = "";
			// With no loaded value, the execution date defaults to the moment of construction.
			ausfuehrDatum = DateTime.Now;
			nutzeAusfuehrDatum = false;
			Mitgliederliste = new List<Mitgliedsdaten>();
			DTAUSRecordList = new List<DTAusRecord>();
			
			TransactionType = "LASTSCHRIFT_EINZUGSERMAECHTIGUNG";
		}
		
		public int recordCount {
			get { return Mitgliederliste.Count; }
		}
		public int dtausCount {
			get { return DTAUSRecordList.Count; }
		}
		
		/// <summary>
		/// Reads rows from srcPath through importSource, which saves on its own before the save
		/// here.
		/// </summary>
		public void importXLSSource(string xlsPath, string srcPath, bool replaceContent)
		{
			importSource(srcPath, replaceContent);
			save();
		}
		/// <summary>
		/// SZDTAus parses the file and each parsed record becomes one Mitgliedsdaten. With
		/// replaceContent false the new rows are appended after the existing ones, with no
		/// duplicate check. The closing save also drops rows flagged Deleted.
		/// </summary>
		private void importSource(string srcPath, bool replaceContent)
		{
			SZDTAus zda = new SZDTAus();
			zda.prepareReadRecords();
			zda.readRecords(srcPath);
			
			if(replaceContent == true) {
				Mitgliederliste.Clear();
			}
			
			for(int i=0; i<zda.getRecordCount(); i++) {
				Mitgliedsdaten m = new Mitgliedsdaten(zda.getRecord(i));
				Mitgliederliste.Add(m);
			}
			save();
		}
		
		public void importCSVSource(string srcPath, bool replaceContent)
		{
			importSource(srcPath, replaceContent);
			save();
		}
		
		/// <summary>
		/// Writes one fully quoted CSV line per member in code page 1250, numbered from 1 in list
		/// order, and replaces any existing file. Betrag holds whole cents: "1234" becomes 12.34,
		/// printed with the current culture's decimal separator. A Betrag that int.Parse rejects is
		/// written as 0.00.
		/// </summary>
		public void exportCSV(string destPath)
		{
			FileStream fs = new FileStream(destPath, FileMode.Create,
			                               FileAccess.Write, FileShare.None);
			StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding(1250));
			sw.WriteLine("\"Nummer\",\"Name\",\"Vorname\",\"BLZ\",\"Konto\",\"Betrag\",\"Verwendungszweck\"");
			int i = 1;
			foreach(Mitgliedsdaten data in Mitgliederliste) {
				int cents = 0;
				try {
					cents = int.Parse(data.Betrag);
				}
				catch(Exception) {
				}
				double eur = cents/100.0;
				string betrag = eur.ToString("0.00");
				sw.WriteLine("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\"",
				             i, csvText(data.Name), csvText(data.Vorname), csvText(data.BLZ), csvText(data.Konto),
				             betrag, csvText(data.Zweck));
				i++;
			}
			sw.Close();
		}
		
		/// <summary>
		/// A quote inside a quoted CSV field is written twice.
		/// </summary>
		private static string csvText(string value)
		{
			return (value ?? "").Replace("\"", "\"\"");
		}
		
		private static string htmlText(object value)
		{
			return WebUtility.HtmlEncode(Convert.ToString(value));
		}
		
		public bool isValidPath()
		{
			if(docPath == null || docPath == "") {
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Throws before building anything when BLZ or Kto is invalid, so the German message
		/// arrives in the exception.
		/// </summary>
		private SZDTAus createDTAUSBuffer() 
		{
			if(BLZChecker.Exists(BLZ) == false) {
				throw new Exception("Bitte geben Sie zunächst eine gültige Auftrageber BLZ ein!");
			}
			if(Mitgliedsdaten.justContainsDigits(Kto) == false ||
			   Mitgliedsdaten.isNotZero(Kto) == false) {
				throw new Exception("Bitte geben Sie zunächst eine gültige Auftrageber Kontonummer ein!");
			}
			SZDTAus zda = new SZDTAus();
			DateTime currentTime = DateTime.Now;
			
			// Clearing here lets saveToDTAUS start without an error left over from a previous run.
			lastError = "";

			// Day and month get two digits each; the creation date adds the year's last two digits
			// and the execution date all four, so day 5 of month 3 starts both strings with
			// "0503".
			string currentDate;
			int day = currentTime.Day;
			currentDate = day.ToString("00") + currentTime.Month.ToString("00")
				+ currentTime.Year.ToString().Substring(2);
			
			string performDate;
			day = this.ausfuehrDatum.Day;
			performDate = day.ToString("00") + ausfuehrDatum.Month.ToString("00")
				+ ausfuehrDatum.Year;
			
			zda.prepareAddRecords(DTAUSDocumentBase.transTypes[this.TransactionType]);
			zda.SetUserName(Name);
			zda.SetUserBLZ(BLZ);
			zda.SetUserKtoNr(Kto);
			zda.SetCurrentDate(currentDate);
			// Without this call the buffer gets no execution date.
			if(nutzeAusfuehrDatum == true) {
				zda.SetActiveDate(performDate);
			}

			// Rows that are disabled, flagged Deleted or fail isValidDTAUS are left out without
			// notice; if no row qualifies, a buffer is still returned.
			foreach(Mitgliedsdaten data in Mitgliederliste) {
				if(data.Enabled == true && data.Deleted == false 
				   && data.isValidDTAUS()) {
					SZDTAusRecord rec = data.getSZRec();
					zda.addRecord(rec);
				}
			}
			
			return zda;
		}
		
		/// <summary>
		/// These comparers compare the stored strings by culture; Betrag, whole cents without leading
		/// zeros, compares shorter first, so "900" sorts before "1000". A null field throws during
		/// Sort.
		/// </summary>
		static int CompareByZweckAsc(Mitgliedsdaten x, Mitgliedsdaten y) {
			return x.Zweck.CompareTo(y.Zweck);
		}
		static int CompareByZweckDesc(Mitgliedsdaten x, Mitgliedsdaten y) {
			return y.Zweck.CompareTo(x.Zweck);
		}
		static int CompareByBLZAsc(Mitgliedsdaten x, Mitgliedsdaten y) {
			return x.BLZ.CompareTo(y.BLZ);
		}
		static int CompareByBLZDesc(Mitgliedsdaten x, Mitgliedsdaten y) {
			return y.BLZ.CompareTo(x.BLZ);
		}
		static int CompareByKontoAsc(Mitgliedsdaten x, Mitgliedsdaten y) {
			return x.Konto.CompareTo(y.Konto);
		}
		static int CompareByKontoDesc(Mitgliedsdaten x, Mitgliedsdaten y) {
			return y.Konto.CompareTo(x.Konto);
		}
		static int CompareByBetragAsc(Mitgliedsdaten x, Mitgliedsdaten y) {
			return x.Betrag.Length != y.Betrag.Length ? x.Betrag.Length.CompareTo(y.Betrag.Length) : x.Betrag.CompareTo(y.Betrag);
		}
		/// <summary>
		/// Swapping the arguments reverses the length-then-text order.
		/// </summary>
		static int CompareByBetragDesc(Mitgliedsdaten x, Mitgliedsdaten y) {
			return CompareByBetragAsc(y, x);
		}
		static int CompareByVornameAsc(Mitgliedsdaten x, Mitgliedsdaten y) {
			return x.Vorname.CompareTo(y.Vorname);
		}
		static int CompareByVornameDesc(Mitgliedsdaten x, Mitgliedsdaten y) {
			return y.Vorname.CompareTo(x.Vorname);
		}
		static int CompareByNameAsc(Mitgliedsdaten x, Mitgliedsdaten y) {
			return x.Name.CompareTo(y.Name);
		}
		static int CompareByNameDesc(Mitgliedsdaten x, Mitgliedsdaten y) {
			return y.Name.CompareTo(x.Name);
		}
		
		/// <summary>
		/// Sorts in memory only; the new order reaches the file at the next save. List.Sort is not
		/// stable, so rows with equal keys may change their relative order.
		/// </summary>
		public void sortByName(bool descending)
		{
			if(descending) {
				Mitgliederliste.Sort(CompareByNameDesc);
			}
			else {
				Mitgliederliste.Sort(CompareByNameAsc);
			}
		}
		public void sortByVorname(bool descending)
		{
			if(descending) {
				Mitgliederliste.Sort(CompareByVornameDesc);
			}
			else {
				Mitgliederliste.Sort(CompareByVornameAsc);
			}
		}
		public void sortByBetrag(bool descending)
		{
			if(descending) {
				Mitgliederliste.Sort(CompareByBetragDesc);
			}
			else {
				Mitgliederliste.Sort(CompareByBetragAsc);
			}
		}
		public void sortByBLZ(bool descending)
		{
			if(descending) {
				Mitgliederliste.Sort(CompareByBLZDesc);
			}
			else {
				Mitgliederliste.Sort(CompareByBLZAsc);
			}
		}
		public void sortByKonto(bool descending)
		{
			if(descending) {
				Mitgliederliste.Sort(CompareByKontoDesc);
			}
			else {
				Mitgliederliste.Sort(CompareByKontoAsc);
			}
		}
		public void sortByZweck(bool descending)
		{
			if(descending) {
				Mitgliederliste.Sort(CompareByZweckDesc);
			}
			else {
				Mitgliederliste.Sort(CompareByZweckAsc);
			}
		}
		
		/// <summary>
		/// An invalid ordering party throws from createDTAUSBuffer before the history changes.
		/// Inserting at 0 keeps the newest buffer first, so it appears as row 1 in the history
		/// table.
		/// </summary>
		public void addDTAUSRecord()
		{
			SZDTAus ds = createDTAUSBuffer();
			DTAusRecord rec = new DTAusRecord(ds);
			DTAUSRecordList.Insert(0, rec);
			save();
		}
		
		/// <summary>
		/// Writes the buffer to dtaus0.txt on the desktop, replacing any file of that name, then
		/// writes a cover sheet dtaus0.html beside it. Exceptions from createDTAUSBuffer propagate,
		/// but write failures are only stored in lastError, which the caller must check. The cover
		/// sheet is written only if the DTAUS file was, and the document is saved with a new
		/// letzteDTAUSErstellung only if both were.
		/// </summary>
		public void saveToDTAUS()
		{
			SZDTAus ds = createDTAUSBuffer();
				
			// Save DTAUS File
			string path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			path += "\\dtaus0.txt";
			try {
				using (FileStream fs = new FileStream(path, FileMode.Create)) {
					BinaryWriter w = new BinaryWriter(fs);
					// Write2Mem yields the bytes that are written unchanged, with no text encoding
					// applied.
					byte[] buf = ds.Write2Mem();
					w.Write(buf);
					w.Close();
				}
			}
			catch(Exception) {
				lastError = "DTAUS-Datei \"" + path
					+ "\" konnte nicht geschrieben werden. " 
					+ "Bitte löschen/verschieben Sie zunächst die existierende "
					+ "Datei vom Desktop!";
			}
			
			// Save HTML coversheet
			if(lastError.Length == 0) {
				path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
				path += "\\dtaus0.html";
				try {
					// File.CreateText writes UTF-8, which matches the charset declared in the meta
					// tag below.
					using (StreamWriter sw = File.CreateText(path)) {
						SZDTAusResult dtaRes = ds.getResult();
						sw.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//"
						             + "DTD XHTML 1.0 Strict//EN\""
						             + "  \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\">");
						sw.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"de\" dir=\"ltr\">");
						sw.WriteLine("<head>\n<title>DTAUS-Begleitzettel</title>");
						sw.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
						sw.WriteLine("<style type=\"text/css\">");
						sw.WriteLine("body { font-family:Trebuchet MS, Tahoma, Arial, sans serif; }");
						sw.WriteLine("table { border-collapse:collapse; }");
						sw.WriteLine("td { padding:5px 0px; }");
						sw.WriteLine("td.right { padding:5px 30px; }");
						sw.WriteLine("td.mini { font-size:0.7em; margin:0px 0px 0px 30px; }");
						sw.WriteLine("</style>");
						sw.WriteLine("</head>");
						sw.WriteLine("<body>");
						sw.WriteLine("<h1>Datenträger-Begleitzettel</h1>");
						sw.WriteLine("<h2>Belegloser Datenträgeraustausch</h2>");
						// transTypes maps the stored key to a type value, and transNames maps that
						// value to the heading text.
						sw.WriteLine("<h3>" 
						             + DTAUSDocumentBase.transNames[DTAUSDocumentBase.transTypes[this.TransactionType]]
						             + "</h3>");
						sw.WriteLine("<table>");
						sw.WriteLine("<tr><td>Erstellungsdatum:</td><td class=\"right\">" + dtaRes.CreationDate	+ "</td></tr>");
						sw.WriteLine("<tr><td>Ausführungsdatum:</td><td class=\"right\">" + dtaRes.PerformDate	+ "</td></tr>");
						sw.WriteLine("<tr><td>Anzahl der Datensätze C:</td><td class=\"right\">" + dtaRes.NumberOfCSets + "</td></tr>");
						sw.WriteLine("<tr><td>Summe der Beträge in EUR:</td><td class=\"right\">" + dtaRes.TotalEUR + "</td></tr>");
						sw.WriteLine("<tr><td>Kontrollsumme Kontonummern:</td><td class=\"right\">" + dtaRes.ChkKtoNr + "</td></tr>");
						sw.WriteLine("<tr><td>Kontrollsumme Bankleitzahlen:</td><td class=\"right\">" + dtaRes.ChkBLZ + "</td></tr>");
						sw.WriteLine("<tr><td>Name des Auftraggebers</td><td class=\"right\">" + htmlText(dtaRes.Name) + "</td></tr>");
						sw.WriteLine("<tr><td>Bankleitzahl:</td><td class=\"right\">" + htmlText(dtaRes.BLZ) + "</td></tr>");
						sw.WriteLine("<tr><td>Kontonummer:</td><td class=\"right\">" + htmlText(dtaRes.KTONR) + "</td></tr>");
						sw.WriteLine("<tr><td><br /><br /></td><td class=\"right\"></td></tr>");
						sw.WriteLine("<tr><td style=\"border-bottom: 1px solid black\"></td><td style=\"border-bottom: 1px solid black; padding-right:20px\"></td></tr>");
						sw.WriteLine("<tr><td class=\"mini\">Ort, Datum, Unterschrift</td><td class=\"mini\"></td></tr>");
						sw.WriteLine("</table>");
						sw.WriteLine("</body>");
						sw.WriteLine("</html>");
					}
				}
				catch(Exception) {
					lastError = "DTAUS-Begleitdatei \"" + path
						+ "\"konnte nicht geschrieben werden. "
						+ "Bitte löschen/verschieben Sie zunächst die existierende " 
						+ "Datei vom Desktop!";
				}
			}
			
			if(lastError.Length == 0) {
				letzteDTAUSErstellung = DateTime.Now;
				save();
			}
		}
		
		/// <summary>
		/// Walks both lists from the end so that RemoveAt never shifts an index still to be
		/// visited. The history table addresses rows by index, so it must be rebuilt after this
		/// runs.
		/// </summary>
		public void deletePreparedRecords()
		{
			// Delete marked entries
			for(int i=Mitgliederliste.Count - 1; i>=0; i--) {
				if(Mitgliederliste[i].Deleted == true) {
					Mitgliederliste.RemoveAt(i);
				}
			}
			for(int i=DTAUSRecordList.Count -1; i >= 0; i--) {
				if(DTAUSRecordList[i].Deleted == true) {
					DTAUSRecordList.RemoveAt(i);
				}
			}
		}
		
		/// <summary>
		/// Deletion flags become final here: rows marked Deleted are removed before serializing.
		/// Without a docPath there is nothing to save; a write that fails there is shown.
		/// </summary>
		public void save()
		{
			deletePreparedRecords();
			try {
				// The runtime type is serialized, so the root element matches what readDoc tests
				// with CanDeserialize.
				XmlSerializer serializer = new XmlSerializer(this.GetType());
				using (TextWriter writer = new StreamWriter(this.docPath)) {
					serializer.Serialize(writer, this);
				}
			}
			catch(Exception ex) {
				// A null or empty docPath also makes the StreamWriter throw; that case ends here
				// without a message.
				if(isValidPath()) {
					MessageBox.Show("Das Verfahren konnte nicht unter \"" + docPath + "\" gespeichert werden:\n" + ex.Message, "Speichern fehlgeschlagen");
				}
			}
		}
	}
	
	public class DTAUSDocumentFactory
	{
		/// <summary>
		/// Any read failure is swallowed, so the result is then the Version of a freshly
		/// constructed DTAUSDocument rather than an error.
		/// </summary>
		private static string getVersion(string path)
		{
			DTAUSDocument doc = new DTAUSDocument();
			doc.docPath = path;
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(DTAUSDocument));
				using (StreamReader reader = new StreamReader(doc.docPath)) {
					doc = (DTAUSDocument) serializer.Deserialize(reader);
				}
			}
			catch(Exception) {
			}
			return doc.Version;
		}
		
		/// <summary>
		/// Returns null when the root element does not match the requested type or the file is
		/// there but cannot be read, so that no save overwrites it; a missing file returns the
		/// passed-in doc with only docPath set, which the first save creates.
		/// </summary>
		private static DTAUSDocumentBase readDoc(string path, DTAUSDocumentBase doc)
		{

			doc.docPath = path;
			try {
				XmlSerializer serializer = new XmlSerializer(doc.GetType());
				using (StreamReader reader = new StreamReader(doc.docPath)) {
					System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(reader);
					// With no resolver set, a DTD or external entity named in the file is not
					// fetched during reading.
					xmlReader.XmlResolver = null;
					// CanDeserialize checks only the root element against the type; readDoc1
					// relies on this to tell the two formats apart.
					if(serializer.CanDeserialize(xmlReader) == false) {
						return null;
					}
					doc = (DTAUSDocumentBase) serializer.Deserialize(xmlReader);
				}
			}
			catch(Exception) {
				if(File.Exists(path)) {
					return null;
				}
			}
			return doc;
		}
		
		private static DTAUSDocument readDocA(string path)
		{
			return (DTAUSDocument)readDoc(path, new DTAUSDocument());
		}
		
		public static DTAUSDocument1 tryReadDoc(string path)
		{
			return (DTAUSDocument1) readDoc(path, new DTAUSDocument1());
		}

		/// <summary>
		/// Tries the current format first and falls back to converting the old DTAUSDocument format
		/// when the root does not match; null when the file reads as neither.
		/// </summary>
		public static DTAUSDocument1 readDoc1(string path)
		{
			DTAUSDocument1 doc = (DTAUSDocument1) readDoc(path, new DTAUSDocument1());
			if(doc == null) {
				DTAUSDocument doca = readDocA(path);
				if(doca != null) {
					doc = new DTAUSDocument1(doca);
				}
			}
			return doc;
		}
		
	}
	
	/// <summary>
	/// Older stored format. Its lowercase public fields are the XML element names in such files,
	/// and records may be absent, which the converting constructor allows for.
	/// </summary>
	public class DTAUSDocument : DTAUSDocumentBase
	{
		public string name;
		public string blz;
		public string kto;
		public DateTime sourceLoadedDate;
		public DateTime dtausCreationDate;
		public string sourcePath;
		public SZDTAusRecord[] records;
		
		public DTAUSDocument()
		{
			this.name = "";
			this.blz = "";
			this.kto = "";
		}
	}
}
