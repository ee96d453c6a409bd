/*
 * Runs a Windows Forms window whose whole interface is local HTML pages from a GUI folder, shown
 * in a WebBrowser control and driven from C#. Each page load runs wb_DocumentCompleted, which
 * fills that page from the current document by its title and attaches C# handlers to its elements.
 * Field changes write into doc and save it at once, and table edits go through cmds as command
 * objects. Links whose file name is a command word are cancelled in wb_Navigating and run as
 * actions instead. All other links load normally.
 */
using System;

using System.Drawing;

using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;

namespace DTAus {
	public class DTAUSmacher : System.Windows.Forms.Form {

		/// <summary>
		/// Designer container. Dispose releases it when it holds components.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private OpenFileDialog openFileDialogBrowseTable;
		public WebBrowser wb;
		private OpenFileDialog openFileDialogVerfahren;
		private SaveFileDialog saveFileDialogVerfahren;

		private DTAUSSettings dtausSettings;
		/// <summary>
		/// The open document. It is replaced whole when a file is opened or created, so handlers
		/// must read this field each time rather than keep a copy.
		/// </summary>
		public DTAUSDocument1 doc = new DTAUSDocument1();
		/// <summary>
		/// Folder of the HTML pages, ending in a backslash. Every Navigate call appends a page name
		/// to it.
		/// </summary>
		public static String basePath;
		private StatusStrip statusStrip1;
		private ExcelImporter excelImporter;
		private ODSImporter ooImporter;

        private SaveFileDialog saveFileDialogCSV;

		/// <summary>
		/// Runs the table edit commands (delete mark, enable, add, change) against doc.
		/// </summary>
		private Commands cmds;
		
		public DTAUSmacher(string[] args) {
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();

			// Settings are read first because the EULA flag decides the first page.
			dtausSettings = DTAUSSettings.read();

			string filePath = "welcome.html";

			// nutzungsbedingungen
			if (!dtausSettings.EULA) {
				// Until the terms are accepted, this page is shown and a file given on the command
				// line is ignored.
				filePath = "Nutzungsbedingungen.html";
			// dateiname als kommandozeilenparameter
			} else if (args.Length > 0 && args[0].Length > 0) {
				// A file named on the command line that cannot be read is skipped silently, and
				// the welcome page stays.
				DTAUSDocument1 tempdoc = DTAUSDocumentFactory.tryReadDoc(args[0]);
				if (tempdoc != null) {
					this.doc = tempdoc;
					doc.docPath = args[0];
					updateRecent();
					filePath = "auftraggeber.html";
				}
			}

			// desginpfade setzen
			basePath = Application.StartupPath + "\\GUI\\";
			// Tries the GUI folder beside the program first, then one level up. The check is made
			// with the page that is about to be shown.
			if (!File.Exists(basePath + filePath)) {
				basePath = Application.StartupPath + "\\..\\GUI\\";
			}

			if (!File.Exists(basePath + filePath)) {
				throw new Exception("Could not find application resources");
			}

			wb.Navigate(new Uri(basePath + filePath));
			// Navigate returns before a document exists. Later calls on wb.Document need it, so
			// this waits until one is present, handling the messages that load it.
			while (wb.Document == null) {
				Application.DoEvents();
				System.Threading.Thread.Sleep(100);
			}

			excelImporter = new ExcelImporter();

			// Lets page script reach this form's public members, such as onRecordEdited and
			// updateWillkommenPage, through window.external.
			wb.ObjectForScripting = this;
			cmds = new Commands();
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DTAUSmacher));
            this.openFileDialogBrowseTable = new System.Windows.Forms.OpenFileDialog();
            this.wb = new System.Windows.Forms.WebBrowser();
            this.openFileDialogVerfahren = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialogVerfahren = new System.Windows.Forms.SaveFileDialog();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.saveFileDialogCSV = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// openFileDialogBrowseTable
			// 
			this.openFileDialogBrowseTable.Filter = "csv Dateien|*.csv|Alle Dateien|*.*";
			// 
			// wb
			// 
			this.wb.AllowWebBrowserDrop = false;
			this.wb.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.wb.IsWebBrowserContextMenuEnabled = false;
			this.wb.Location = new System.Drawing.Point(-3, 0);
			this.wb.Name = "wb";
			this.wb.Size = new System.Drawing.Size(1013, 543);
			this.wb.TabIndex = 13;
			this.wb.WebBrowserShortcutsEnabled = false;
			this.wb.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.wb_DocumentCompleted);
			this.wb.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.wb_Navigating);
			this.wb.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.wb_PreviewKeyDown);
			// 
			// openFileDialogVerfahren
			// 
			this.openFileDialogVerfahren.Filter = "dtam Dateien|*.dtam|Alle Dateien|*.*";
			// 
			// saveFileDialogVerfahren
			// 
			this.saveFileDialogVerfahren.DefaultExt = "dtam";
			this.saveFileDialogVerfahren.Filter = "dtam Dateien|*.dtam|Alle Dateien|*.*";
			// 
			// statusStrip1
			// 
			this.statusStrip1.Location = new System.Drawing.Point(0, 544);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(1008, 22);
			this.statusStrip1.TabIndex = 14;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// saveFileDialogCSV
			// 
			this.saveFileDialogCSV.DefaultExt = "csv";
			this.saveFileDialogCSV.Filter = "csv-Dateien|*.csv|Alle Dateien|*.*";
			// 
			// DTAUSmacher
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(1008, 566);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.wb);
			this.DoubleBuffered = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(1024, 480);
			this.Name = "DTAUSmacher";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "DTAUSmacher";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DTAUSmacher_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main(string [] args) {
			// Main is marked STAThread because the WebBrowser control and the file dialogs need a
			// single-threaded apartment.
			Application.Run(new DTAUSmacher(args));
		}

		// hilfsfunktionen für js dialoge

		private void updateAusfuehrDatum() {
			// Writes the execution date as dd.MM.yyyy. The page may lack this field, so a null
			// result is skipped.
			HtmlElement ele = wb.Document.GetElementById("AUSFUEHRDATUM");
			if (ele != null) {
				ele.SetAttribute("value", doc.ausfuehrDatum.Day.ToString("00") + "." + doc.ausfuehrDatum.Month.ToString("00") + "." + doc.ausfuehrDatum.Year.ToString());
			}
		}

		private void ausfuehrDatumChanged(object sender, EventArgs e) {
			HtmlElement ele = wb.Document.GetElementById("AUSFUEHRDATUM");
			string txt = ele.GetAttribute("value");
			try {
				// Input that cannot be parsed is dropped, and the old date stays. The refresh
				// below then writes that date back into the field, which undoes the bad entry.
				DateTime date = DateTime.Parse(txt);
				doc.ausfuehrDatum = date;
			} catch (Exception) {
			}
			updateAusfuehrDatum();
			doc.save();
		}

		private void updateUseAusfuehrDatum() {
			Object[] args = new Object[1];
			args[0] = doc.nutzeAusfuehrDatum;
			// Passes the flag to the page's own script so that it can show or hide the date input.
			wb.Document.InvokeScript("updateUseAusfuehrDatum", args);
		}

		private void useAusfuehrDatumChanged(object sender, EventArgs e) {
			HtmlElement ele = wb.Document.GetElementById("USEAUSFUEHRDATUM");
			string txt = ele.GetAttribute("checked");
			// Only the exact text "True" counts as checked. Any other attribute value turns the
			// flag off.
			doc.nutzeAusfuehrDatum = txt == "True";
			doc.save();
		}

		private void createDTAUSRecord() {
			try {
				// Builds the record first so the DTAUS page shows it, then writes the file. Errors
				// that saveToDTAUS reports through lastError show the same message box as a thrown
				// exception.
				doc.addDTAUSRecord();
				updateDTAUSSpeichernPage();
				doc.saveToDTAUS();
				if (doc.lastError.Length > 0) {
					MessageBox.Show(doc.lastError, "DTAUS Datei konnte nicht erzeugt werden!");
				}
			} catch (Exception e) {
				MessageBox.Show(e.Message, "DTAUS Datei konnte nicht erzeugt werden!");
			}
		}


		private void auftragNameChanged(object sender, EventArgs e) {
			HtmlElement ele = wb.Document.GetElementById("Name");
			string txt = ele.GetAttribute("value");
			// Names are cut to 26 characters before storing. The BLZ and account handlers below do
			// the same at 8 and 10 characters.
			if (txt.Length > 26) {
				txt = txt.Substring(0, 26);
			}
			doc.Name = txt;
			doc.save();
		}

		private void auftragBLZChanged(object sender, EventArgs e) {
			HtmlElement ele = wb.Document.GetElementById("BLZ");
			string txt = ele.GetAttribute("value");
			if (txt.Length > 8) {
				txt = txt.Substring(0, 8);
			}
			doc.BLZ = txt;
			doc.save();
		}

		private void auftragKtoChanged(object sender, EventArgs e) {
			HtmlElement ele = wb.Document.GetElementById("Kto");
			string txt = ele.GetAttribute("value");
			if (txt.Length > 10) {
				txt = txt.Substring(0, 10);
			}
			doc.Kto = txt;
			doc.save();
		}

		private void auftragTransactionTypeChanged(object sender, EventArgs e) {
			HtmlElement ele = wb.Document.GetElementById("TransactionType");
			string txt = ele.GetAttribute("value");
			doc.TransactionType = txt;
			doc.save();
		}

		// funktionen der inhaltstabelle
		private void browseSourceTable(bool replaceContent) {
			// Excel files are offered only when the importer reports itself available. Otherwise
			// only CSV is listed.
			if (excelImporter.available) {
				openFileDialogBrowseTable.Filter = "Daten Dateien (Excel oder csv)|*.xls;*.xlsx;*.csv|Alle Dateien|*.*";
			} else {
				openFileDialogBrowseTable.Filter = "csv Dateien|*.csv|Alle Dateien|*.*";
			}
			if (openFileDialogBrowseTable.ShowDialog() == DialogResult.OK) {
				Application.UseWaitCursor = true;
				FileInfo fInfo = new FileInfo(openFileDialogBrowseTable.FileName);
				try {
					if (excelImporter.available && (fInfo.Extension.ToLower() == ".xls" || fInfo.Extension.ToLower() == ".xlsx")) {
						// An Excel file is first turned into a temporary CSV file. The document
						// imports from that file, but the original name is passed along with it.
						String tempPath = excelImporter.createCSVFile(openFileDialogBrowseTable.FileName);

						if (tempPath != null) {
							doc.importXLSSource(openFileDialogBrowseTable.FileName, tempPath, replaceContent);
						} else {
							MessageBox.Show("Die Excel Datei konnte leider nicht eingelesen werden.\nBitte melden Sie das Problem an support@vendor.example", "Excel-Datenübernahme", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}

						// Temporary CSV files are deleted on success and again in the catch block,
						// so a failed import leaves none behind.
						excelImporter.deleteTempCSVFiles();
					} else {
						doc.importCSVSource(openFileDialogBrowseTable.FileName, replaceContent);
					}
				} catch (Exception e) {
					excelImporter.deleteTempCSVFiles();
					MessageBox.Show(e.Message, "Laden der Quelltabelle fehlgeschlagen");
				}
				// Any import goes back to the first table page, because the old page number may no
				// longer exist.
				displayPage = 1;
				updateTabelleeinlesenPage();
				Application.UseWaitCursor = false;
			}
		}

		/// <summary>
		/// aktualisiert die liste der zuletzt genutzten dokumente.
		/// </summary>
		private void updateRecent() {

			// Records the path in the settings' recent list, then redraws the start page when it
			// is showing.
			dtausSettings.update(doc.docPath);
			updateStartPage();
		}

		/// <summary>
		/// aktualisiert die startseite des browsers.
		/// </summary>
		private void updateStartPage() {
			// Does nothing on any page other than the one titled Start, so it is safe to call
			// after every open.
			if (wb.Document == null || wb.Document.Title != "Start") {
				return;
			}

			HtmlElement ele = wb.Document.GetElementById("OPENRECENT");

			if (ele == null) {
				throw new Exception("Could not find application link OPENRECENT");
			}

			string content = "";
			foreach (RecentFileData recfile in dtausSettings.recFiles) {
				// Paths are HTML-encoded. The link target is "?path", and wb_Navigating spots that
				// marker as %3F and opens the file.
				var path = System.Net.WebUtility.HtmlEncode(recfile.path);
				content += "<p><a href='?" + path + "'>" + path + "</a> <span>(" + recfile.lastUsed + ") </span><span class='icon delete' style='display:inline-block; cursor:pointer;' title='Aus Liste entfernen'></span></p>";
			}

			try {
				// Errors from setting InnerHtml are ignored, and the binding below then runs on
				// whatever content the element holds.
				ele.InnerHtml = content;
			} catch (Exception) {
			}

			// Only the delete icon, the span with a title, removes its entry.
			HtmlElementCollection spans = ele.GetElementsByTagName("span");
			foreach (HtmlElement span in spans) {
				if (span.GetAttribute("title").Length > 0) {
					span.Click += onRemoveRecentFile;
				}
			}
		}

		/// <summary>
		/// bindet standard elemente und versionsnummer in den browserrahmen ein.
		/// </summary>
		private void updatePage() {
			HtmlElement ele;
			ele = wb.Document.GetElementById("FOOTER");
			if (ele != null) {
				// Fills the footer with the product version and the browser control's version on
				// every page that has a footer.
				ele.InnerHtml = "<table width='100%'> <tr> <td>DTAUSmacher" + Application.ProductVersion + " <span style='font-size:80%'>(RE: " + wb.Version + ")</span> by <a href='mailto:support@vendor.example'>J. Beispiel</a>, <a href='http://www.vendor.example' target='_blank'>vendor.example</a></td><td align='right'> Letzte Änderung: 31.01.2014</td></tr></table>";
			}

			initPageOnLoad();

			// A document counts as present only when it has a non-empty path.
			bool hasDocument = doc.docPath != null && doc.docPath != "";
			bool hasEULA = dtausSettings.EULA;

			// Without accepted terms, all four navigation links lead to the terms page. With terms
			// but no document, the three document pages lead to a hint page instead, while the
			// navVerfahren link stays usable.
			if (!hasEULA) {
				ele = wb.Document.GetElementById("navVerfahren");
				if (ele != null) {
					ele.SetAttribute("href", "nutzungsbedingungen.html");
				}
				ele = wb.Document.GetElementById("navAuftraggeber");
				if (ele != null) {
					ele.SetAttribute("href", "nutzungsbedingungen.html");
				}
				ele = wb.Document.GetElementById("navTabelle");
				if (ele != null) {
					ele.SetAttribute("href", "nutzungsbedingungen.html");
				}
				ele = wb.Document.GetElementById("navDTAUS");
				if (ele != null) {
					ele.SetAttribute("href", "nutzungsbedingungen.html");
				}
			} else if (!hasDocument) {
				ele = wb.Document.GetElementById("navAuftraggeber");
				if (ele != null) {
					ele.SetAttribute("href", "hinweisverfahren.html");
				}
				ele = wb.Document.GetElementById("navTabelle");
				if (ele != null) {
					ele.SetAttribute("href", "hinweisverfahren.html");
				}
				ele = wb.Document.GetElementById("navDTAUS");
				if (ele != null) {
					ele.SetAttribute("href", "hinweisverfahren.html");
				}
			}
		}

		private void updateHilfePage() {
			bool hasEULA = dtausSettings.EULA;
			if (hasEULA) {
				HtmlElement ele = wb.Document.GetElementById("NUTZUNGSBEDINGUNGEN");
				if (ele != null) {
					ele.InnerHtml = "Die Nutzungsbedingungen wurden akzeptiert!";
				}
			}
		}

		/// <summary>
		/// aktualisiert alle elemente der auftraggeber-seite.
		/// </summary>
		private void updateAuftraggeberPage() {
			HtmlElement ele;

			// These fields are required on this page, and a missing id throws here.
			ele = wb.Document.GetElementById("Name");
			ele.AttachEventHandler("onchange", this.auftragNameChanged);
			ele.SetAttribute("value", doc.Name);

			ele = wb.Document.GetElementById("BLZ");
			ele.SetAttribute("value", doc.BLZ);
			ele.AttachEventHandler("onchange", this.auftragBLZChanged);

			ele = wb.Document.GetElementById("Kto");
			ele.SetAttribute("value", doc.Kto);
			ele.AttachEventHandler("onchange", this.auftragKtoChanged);

			ele = wb.Document.GetElementById("TransactionType");
			// Keys are the values stored in doc.TransactionType, and the entries are the labels
			// shown. The option whose key matches the document is preselected.
			Dictionary<string, string> transTypes = new Dictionary<string, string>();
			transTypes.Add("LASTSCHRIFT_EINZUGSERMAECHTIGUNG", "Lastschrift Einzugsermächtigung");
			transTypes.Add("GUTSCHRIFT_UEBERWEISUNG", "Gutschrift - Überweisung");
			transTypes.Add("GUTSCHRIFT_LOHNGEHALT", "Gutschrift - Lohn/Gehalt");
			// löscht alle element aus der liste
			ele.InnerHtml = "";

			foreach (var kvPair in transTypes) {
				HtmlElement opt = wb.Document.CreateElement("OPTION");
				opt.SetAttribute("value", kvPair.Key);

				if (kvPair.Key == doc.TransactionType) {
					opt.SetAttribute("selected", "selected");
				}
				opt.InnerText = kvPair.Value;
				ele.AppendChild(opt);
			}
			ele.AttachEventHandler("onchange", this.auftragTransactionTypeChanged);
		}

		/// <summary>
		/// One-based number of the table page shown. The page buttons carry zero-based values.
		/// </summary>
		private int displayPage = 1;
		/// <summary>
		/// Name of the sorted column, matching the header cells' name attributes. An empty key
		/// means no sort arrow is shown.
		/// </summary>
		private String sortKey = "";
		private bool sortDesc = false;

		// erzeugt den inhalt der "TABELLE"

		/// <summary>
		/// aktualisiert die tabelle (eingabe seite).
		/// </summary>
		private void updateTabelleeinlesenPage() {
			HtmlElement ele;

			ele = wb.Document.GetElementById("SELECTEDTABLE");

			// lösche alte tabelle
			ele.InnerHtml = "";

			int betrag;
			String content = "";

			int sumBetrag = 0;
			int intinvalid = 0;

			// Only valid records go into the total. Betrag holds cents as text, and text that does
			// not parse adds nothing, so a total of 12345 prints as 123.45.
			for (int i = 0; i < doc.recordCount; i++) {
				Mitgliedsdaten md = doc.Mitgliederliste[i];
				if (!md.isValidDTAUS()) {
					intinvalid += 1;
				} else {
					try {
						betrag = Int32.Parse(md.Betrag);
						sumBetrag += betrag;
					} catch (Exception) {
						// no action required
					}
				}
			}

			content = "<p>Die Tabelle enthält " + doc.recordCount.ToString() + " Einträge  mit einem Gesamtbetrag von " + ((sumBetrag) / 100.0).ToString("0.00") + " €.</p><br />";

			{
				int j = displayPage - 1;

				// Rows are shown 50 per page, so the page count rounds up. For 120 records this is
				// (120+49)/50 = 3.
				int pagecount = (doc.recordCount + 49) / 50;
				if (j > pagecount) {
					j = pagecount;
				}

				if (pagecount * 100 < doc.recordCount) {
					pagecount++;
				}

				// First and past-the-end row of the page. Page 3 of 120 records gives rows 100 to
				// 119.
				int counter = j * 50;
				int max = counter + 50;

				// Page buttons appear only when there is more than one page. The current page gets
				// the pagenract class.
				if (pagecount > 1) {
					// seiten trenner
					content += "<p>";
					for (int i = 0; i < pagecount; i++) {
						String actpage = i == j ? "pagenract" : "";
						content += "<button class='pagenr " + actpage + "' name=\"PAGENR\" value=\"" + i + "\">" + (i + 1) + "</button>";
					}
					content += "</p>";
				}

				content += "<table class=\"mtable\">";
				content += "<tr id=\"mtablehead\"><td>Nr</td>"
				+ "<td name=\"name\"><div style=\"float:left; margin-right:5px;\">Name</div><div></div></td>"
				+ "<td name=\"vorname\"><div style=\"float:left; margin-right:5px;\">Vorname</div><div></div></td>"
				+ "<td name=\"blz\"><div style=\"float:left; margin-right:5px;\">BLZ</div><div></div></td>"
				+ "<td name=\"konto\"><div style=\"float:left; margin-right:5px;\">Konto</div><div></div></td>"
				+ "<td name=\"betrag\"><div style=\"float:left; margin-right:5px;\">Betrag/EUR</div><div></div></td>"
				+ "<td name=\"zweck\"><div style=\"float:left; margin-right:5px;\">Verwendungszweck</div><div></div></td>"
				+ "<td>Aktionen</td></tr>";

				int row;
				for (row = counter; (row < doc.recordCount) && (row < max); row++) {
					content += getTableRowText(row, row - counter);
				}
				// When the loop stops at the end of the data, one blank row with index recordCount
				// is added. With 120 records it shows on page 3, and with 0 records it is the only
				// row. Editing it adds a new record through onRecordEdited.
				if (doc.recordCount == row) {
					content += getTableRowText(doc.recordCount, row - counter);
				}
				content += "</table>";
			}

			ele.InnerHtml = content;

			HtmlElementCollection col = ele.GetElementsByTagName("table");
			// The first child of the table holds the rows, and the first of those is the header
			// row used for sorting below.
			HtmlElement eletable = col[0].FirstChild;

			col = eletable.GetElementsByTagName("button");
			foreach (HtmlElement button in col) {
				switch (button.Name) {
					case "delete":
						button.Click += this.onDeleteButtonHit;
						break;
					case "enable":
						button.Click += this.onEnableButtonHit;
						break;
				}
			}

			// Page buttons sit outside the table, so they are searched from the outer element.
			col = ele.GetElementsByTagName("button");
			foreach (HtmlElement button in col) {
				switch (button.Name) {
					case "PAGENR":
						button.Click += this.onTablePageChangeHit;
						break;
				}
			}

			col = eletable.FirstChild.GetElementsByTagName("td");
			foreach (HtmlElement cell in col) {
				if (cell.Name.Length > 0) {
					cell.Click += this.onSort;
					// Only header cells with a name can be sorted. The second div in each is the
					// arrow slot, and the up arrow marks a descending sort.
					cell.Style = cell.Style + "; cursor:pointer;";
					HtmlElement ele2 = cell.GetElementsByTagName("div")[1];
					ele2.Style = ele2.Style + "width:15px; height:15px; background-repeat:no-repeat; ";
					if (cell.Name == sortKey) {
						if (sortDesc) {
							ele2.Style = ele2.Style + "; background-image:url(images/icon-arrow_up.png);";
						} else {
							ele2.Style = ele2.Style + "; background-image:url(images/icon-arrow_down.png);";
						}
					}
				}
			}
		}

		private String getTableRowText(int index, int counter) {
			// An index outside the list, such as the blank row, gives no record. That row is then
			// drawn as invalid and empty.
			Mitgliedsdaten md = index >= 0 && index < doc.Mitgliederliste.Count ? doc.Mitgliederliste[index] : null;
			String valid = md != null && md.isValidDTAUS() ? "valid" : "invalid";
			// The row id is the record index. The delete and enable handlers read it back from the
			// button's grandparent.
			String text = "<tr class=\"" + valid + ((counter % 2 == 0) ? " even" : " odd") + "\" id='" + index + "' >";

			text += getInnerTableRowText(index, md);


			return text + "</tr>";
		}

		private String deleteImageHTML(bool del) {

			if (del) {
				// Each title names what the next click will do, so a record marked deleted offers
				// to keep it.
				return "<span class='icon delete' title='Eintrag beibehalten' />";
			}
			return "<span class='icon nodelete' title='Eintrag löschen' />";
		}
		private String enableImageHTML(bool ena) {

			if (ena) {
				return "<span class='icon save' title='Eintrag nicht in die DTAUS-Datei einbeziehen' />";
			}
			return "<span class='icon nosave' title='Eintrag in die DTAUS-Datei einbeziehen' />";
		}

		private String getInnerTableRowText(int index, Mitgliedsdaten record) {
			if (record != null) {
				int intbetrag = 0;

				try {
					// An amount that does not parse shows as 0.00. Formatting uses the current
					// culture, as does the parse in onRecordEdited.
					intbetrag = Int32.Parse(record.Betrag);
				} catch (Exception) {
					// no action required
				}
				String strbetrag;

				double dblbetrag = (intbetrag / 100.0);

				strbetrag = dblbetrag.ToString("0.00");

				// The first cell holds the one-based row number. The two sizes per field set the
				// visible width and maxlength of the input.
				return createSimpleTD(true, (index + 1).ToString())
					+ createTD(record.isValidName(), "NAME", record.Name, 15, 27)
					+ createTD(record.isValidVorname(), "VORNAME", record.Vorname, 10, 27)
					+ createTD(record.isValidBLZ(), "BLZ", record.BLZ, 8, 8, true, record.getBankInfoString())
					+ createTD(record.isValidKonto(), "KTO", record.Konto, 10, 10, true)
					+ createTD(record.isValidBetrag(), "BETRAG", strbetrag, 10, 10, true)
					+ createTD(record.isValidZweck(), "ZWECK", record.Zweck, 27, 81)
					+ "<td class='valid' >"
					+ "<button class='actions' name='delete' type='button' >"
					+ deleteImageHTML(record.Deleted)
					+ "</button>"
					+ "<button class='actions' name='enable' type='button' >"
					+ enableImageHTML(record.Enabled)
					+ "</button>"
					+ "</td>"
				;
			} else {

				return createSimpleTD(true, (index + 1).ToString())
					+ createTD(false, "NAME", "", 15, 27)
					+ createTD(false, "VORNAME", "", 10, 27)
					+ createTD(false, "BLZ", "", 8, 8, true)
					+ createTD(false, "KTO", "", 10, 10, true)
					+ createTD(false, "BETRAG", "", 10, 10, true)
					+ createTD(false, "ZWECK", "", 27, 81)
					+ "<td class='valid' >"
					+ "<button class='actions' name='delete' type='button' >"
					+ deleteImageHTML(false)
					+ " </button>"
					+ "<button class='actions' name='enable' type='button' >"
					+ enableImageHTML(false)
					+ "</button>"
					+ "</td>"
				;
			}
		}

		private String createSimpleTD(bool valid, String content) {
			String classname = valid ? "valid" : "invalid";
			return "<td class='" + classname + "'>" + content + "</td>";
		}
		private String createTD(bool valid, String name, String content, int size, int maxsize) {
			return createTD(valid, name, content, size, maxsize, false, "");
		}
		private String createTD(bool valid, String name, String content, int size, int maxsize, bool alignRight) {
			return createTD(valid, name, content, size, maxsize, alignRight, "");
		}

		private String createTD(bool valid, String name, String content, int size, int maxsize, bool alignRight, String title) {
			String text;
			String classname = valid ? "valid" : "invalid";
			String strAlignRight = alignRight ? "text-align:right" : "";


			// Cells are read-only inputs that the page's script edits. The hidden input carries
			// the field key, which is the same key onRecordEdited switches on.
			text = "<td class='" + classname + "' title='" + System.Net.WebUtility.HtmlEncode(title) + "'>" +
				"<input readonly='readonly' class='disabled'  onfocus='editItem(this)' onchange='editItemChanged(this)' onclick='editItem(this)' onkeydown='editItemKeyDown(this, event)' onblur='editItemQuit(this)' type='text' style='" + strAlignRight + "' size='" + size + "' maxlength='" + maxsize + "'" +
				" value='" + System.Net.WebUtility.HtmlEncode(content) + "' />" +
				"<input type='hidden' value='" + name + "' /></td>";

			return text;
		}

		private void onRemoveRecentFile(object sender, EventArgs e) {
			HtmlElement ele = (HtmlElement)sender;
			// The first child of the span's paragraph is the link, and its text is the decoded
			// path that was stored.
			string path = ele.Parent.FirstChild.InnerText;
			dtausSettings.remove(path);
			updateStartPage();
		}

		private void onSort(object sender, EventArgs e) {
			HtmlElement ele = (HtmlElement)sender;
			String key = ele.GetAttribute("name");
			// Clicking the sorted column again reverses the order. A new column always starts
			// ascending.
			if (sortKey == key) {
				sortDesc = !sortDesc;
			} else {
				sortDesc = false;
				sortKey = key;
			}

			switch (key) {
				case "name":
					doc.sortByName(sortDesc);
					break;
				case "vorname":
					doc.sortByVorname(sortDesc);
					break;
				case "blz":
					doc.sortByBLZ(sortDesc);
					break;
				case "konto":
					doc.sortByKonto(sortDesc);
					break;
				case "zweck":
					doc.sortByZweck(sortDesc);
					break;
				case "betrag":
					doc.sortByBetrag(sortDesc);
					break;
			}
			updateTabelleeinlesenPage();
		}

		private void onTablePageChangeHit(object sender, EventArgs e) {
			HtmlElement ele = (HtmlElement)sender;
			// Button values are zero-based, so value 2 shows the third page.
			displayPage = int.Parse(ele.GetAttribute("value")) + 1;
			updateTabelleeinlesenPage();
		}

		private void onDeleteButtonHit(object sender, EventArgs e) {
			HtmlElement ele = (HtmlElement)sender;
			string value = ele.Parent.Parent.GetAttribute("id");
			int rowindex = int.Parse(value);

			// The blank row and stale ids fall outside the list and are ignored.
			if (rowindex < 0 || rowindex >= doc.Mitgliederliste.Count) {
				return;
			}

			bool newdeletedvalue = !doc.Mitgliederliste[rowindex].Deleted;
			// The icon is changed before the command runs, so it shows the opposite of the value
			// read just above.
			ele.InnerHtml = deleteImageHTML(newdeletedvalue);
			cmds.doIt(doc, new CmdPrepareDelete(rowindex));

		}

		private void onEnableButtonHit(object sender, EventArgs e) {
			HtmlElement ele = (HtmlElement)sender;
			string value = ele.Parent.Parent.GetAttribute("id");
			int rowindex = int.Parse(value);

			if (rowindex < 0 || rowindex >= doc.Mitgliederliste.Count) {
				return;
			}

			cmds.doIt(doc, new CmdEnable(rowindex));

			// Unlike delete, the icon is drawn after the command, from the stored new state.
			bool newenabledvalue = doc.Mitgliederliste[rowindex].Enabled;
			ele.InnerHtml = enableImageHTML(newenabledvalue);
		}

		/// <summary>
		/// called when the user edit an table entry.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void onRecordEdited(int index, string name, string value) {
			// A null value is treated as an empty field.
			if (value == null) {
				value = "";
			}
			bool newData = index < 0 || index >= doc.Mitgliederliste.Count;

			// Edits go into a copy of the record, or a fresh one for the blank row. The command
			// then applies it, and an unknown field name submits an unchanged copy.
			Mitgliedsdaten record = newData ? new Mitgliedsdaten() : new Mitgliedsdaten(doc.Mitgliederliste[index]);

			double dblbetrag;
			switch (name) {
				case "NAME":
					record.Name = value;
					break;
				case "BLZ":
					record.BLZ = value;
					break;
				case "KTO":
					record.Konto = value;
					break;
				case "VORNAME":
					record.Vorname = value;
					break;
				case "ZWECK":
					record.Zweck = value;
					break;
				case "BETRAG":
					dblbetrag = 0.0;

					if (double.TryParse(value, out dblbetrag)) {
						// Euros are turned into whole cents, rounded to the nearest cent: 19.99
						// becomes 1999. Input that does not parse leaves the amount empty.
						record.Betrag = ((int)Math.Round(dblbetrag * 100)).ToString();
					} else {
						record.Betrag = "";
					}
					break;
			}

			if (newData) {
				cmds.doIt(doc, new CmdAddData(index, record));
			} else {
				cmds.doIt(doc, new CmdChangeData(index, record));
			}

			updateTabelleeinlesenPage();
		}

		// erzeugt den inhalt der dtaus seite
		private void updateDTAUSSpeichernPage() {
			HtmlElement ele;

			ele = wb.Document.GetElementById("DTAUSRECORDTABLE");
			if (ele != null) {

				// Fills the record list only when the page has the element for it.
				DTAUSRecordListTable recTable = new DTAUSRecordListTable(doc);

				recTable.create(ele);
			}

			ele = wb.Document.GetElementById("AUSFUEHRDATUM");
			if (ele != null) {
				// Handlers are attached only when the page has these elements, and the current
				// values are written at the same time.
				ele.AttachEventHandler("onchange", this.ausfuehrDatumChanged);
				updateAusfuehrDatum();
			}
			ele = wb.Document.GetElementById("USEAUSFUEHRDATUM");
			if (ele != null) {
				ele.AttachEventHandler("onclick", this.useAusfuehrDatumChanged);
				updateUseAusfuehrDatum();
			}
		}

		/// <summary>
		/// called when the browser has loaded a new document
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void wb_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
			updatePage();

			// The page title chooses the filler. Opening the Tabelle page always starts at page 1,
			// and unknown titles get only the common update.
			if (wb.DocumentTitle == "Start") {
				updateStartPage();
			} else if (wb.DocumentTitle == "Auftraggeber") {
				updateAuftraggeberPage();
			} else if (wb.DocumentTitle == "Tabelle") {
				displayPage = 1;
				updateTabelleeinlesenPage();
			} else if (wb.DocumentTitle == "DTAUS") {
				updateDTAUSSpeichernPage();
			} else if (wb.DocumentTitle == "Hilfe") {
				updateHilfePage();
			} else if (wb.DocumentTitle == "Willkommen") {
				updateWillkommenPage();
			}
		}

		/// <summary>
		/// called when the browser leave the current document
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void wb_Navigating(object sender, WebBrowserNavigatingEventArgs e) {
			// The document is saved before any link is followed or any command is run.
			doc.save();

			if (e.Url.Segments.Length > 0) {
				// Takes the last path segment up to its first dot, so "NEW.html" gives the command
				// word NEW.
				String filename = e.Url.Segments[e.Url.Segments.Length - 1];
				String query = e.Url.ToString();
				if (filename.IndexOf('.') >= 0) {
					filename = filename.Substring(0, filename.IndexOf('.'));
				}

				// link zu exisitierender datei
				if (query.Contains("%3F")) {
					// The text after the encoded question mark is the file path, and slashes are
					// turned back into backslashes. A file that cannot be read cancels the
					// navigation and leaves the current document.
					query = query.Substring(query.IndexOf("%3F") + 3);
					query = query.Replace('/', '\\');
					doc.save();
					DTAUSDocument1 readdoc = DTAUSDocumentFactory.readDoc1(query);
					if (readdoc == null) {
						e.Cancel = true;
						MessageBox.Show("Die Datei \"" + query + "\" ist kein lesbares Verfahren.", "Öffnen fehlgeschlagen");
						return;
					}
					doc = readdoc;
					doc.docPath = query;
					updateRecent();
					e.Cancel = true;
					wb.Navigate(new Uri(basePath + "auftraggeber.html"));
					return;
				}

				// Command words cancel the navigation. Only the default branch lets a real page
				// load.
				e.Cancel = true;
				switch (filename) {
					case "NEW":
						if (saveFileDialogVerfahren.ShowDialog() == DialogResult.OK) {
							doc.save();
							// A new document is created only after a file name is chosen, and it
							// is saved at once so the file exists.
							doc = new DTAUSDocument1();
							doc.docPath = saveFileDialogVerfahren.FileName;
							doc.save();
							updateRecent();
							wb.Navigate(new Uri(basePath + "auftraggeber.html"));
						}
						break;
					case "OPEN":
						if (openFileDialogVerfahren.ShowDialog() == DialogResult.OK) {
							doc.save();
							DTAUSDocument1 readdoc = DTAUSDocumentFactory.readDoc1(openFileDialogVerfahren.FileName);
							if (readdoc == null) {
								MessageBox.Show("Die Datei \"" + openFileDialogVerfahren.FileName + "\" ist kein lesbares Verfahren.", "Öffnen fehlgeschlagen");
								break;
							}
							doc = readdoc;
							doc.docPath = openFileDialogVerfahren.FileName;
							updateRecent();
							wb.Navigate(new Uri(basePath + "auftraggeber.html"));
						}
						break;
					case "SELECTTABLEAPPENDFILE":
						browseSourceTable(false);
						break;

					case "SELECTTABLEREPLACEFILE":
						browseSourceTable(true);
						break;

					case "SELECTEXPORTCSV":
						if (saveFileDialogCSV.ShowDialog() == DialogResult.OK) {
							doc.exportCSV(saveFileDialogCSV.FileName);
						}
						break;

					case "SELECTPRINTTABLE":
						PrintEngine print = new PrintEngine(this);
						print.printCurrentTable();
						break;

					case "CREATEDTAUSRECORD":
						// The execution date is clamped to between now and 15 days ahead. A past
						// date becomes now, and a date 20 days ahead becomes 15 days ahead.
						if (doc.nutzeAusfuehrDatum) {
							DateTime basedate = DateTime.Now;
							if (basedate > doc.ausfuehrDatum) {
								doc.ausfuehrDatum = DateTime.Now;
								updateAusfuehrDatum();
							}

							basedate = basedate.AddDays(15);

							if (basedate < doc.ausfuehrDatum) {
								doc.ausfuehrDatum = basedate;
								updateAusfuehrDatum();
							}
						}

						createDTAUSRecord();
						wb.Navigate(new Uri(basePath + "dtaus.html"));
						break;

					case "ACCEPTCONDITIONS":
						// Accepting the terms sets the flag and moves on to the welcome page.
						dtausSettings.EULA = true;
						wb.Navigate(new Uri(basePath + "welcome.html"));
						break;

					default:
						e.Cancel = false;
						break;
				}
			}
		}

		/// <summary>
		/// called when the application window is closing
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DTAUSmacher_FormClosing(object sender, FormClosingEventArgs e) {
			// Saves the document on close, the same as when leaving a page.
			doc.save();
		}

		/// <summary>
		/// handle keyboard events while the application is running. mostly used to address gui-debug functions
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void wb_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
			// F5 reloads the page completely, which runs DocumentCompleted again. F7 refreshes the
			// welcome info.
			if (e.KeyCode == Keys.F5) {
				wb.Refresh(WebBrowserRefreshOption.Completely);
			} else if (e.KeyCode == Keys.F7) {
				updateWillkommenPage();
			}
		}

		private void initPageOnLoad() {
			Object[] arguments = { Application.ProductVersion };
			// Calls the page's own initPageOnLoad script with the product version. The page must
			// define that function.
			wb.Document.InvokeScript("initPageOnLoad", arguments);
		}

		public void updateWillkommenPage() {
			// Passes the settings cookie and the product version to the welcome page script.
			Object[] arguments = { dtausSettings.Cookie, Application.ProductVersion };
			wb.Document.InvokeScript("updateWelcomeInfo", arguments);
		}
	}
}
