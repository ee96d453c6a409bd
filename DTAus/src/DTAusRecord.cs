/*
 * Holds one generated DTAUS file as bytes from SZDTAus.Write2Mem, with its creation time and a
 * deleted flag. fillDTAUS parses the bytes back into an SZDTAus. printDoc and print read that to
 * build HTML: a cover slip with totals and checksums, or a table of all payment records. Both load
 * into an off-screen WebBrowser whose DocumentCompleted handler opens the print dialog.
 * saveToDesktop writes the raw bytes to a file instead.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace DTAus
{
    public class DTAusRecord
    {
        public DateTime erstellungsDatum;
        public byte[] data;
        private bool deleted = false;

        /// <summary>
        /// Leaves data null and the date at its default until the fields are assigned.
        /// </summary>
        public DTAusRecord()
        { 
        }

        public DTAusRecord( SZDTAus dtaus )
        {
            erstellungsDatum = DateTime.Now;
            // The timestamp is taken at conversion time, not read from the DTAUS content.
            data = dtaus.Write2Mem();
        }

        public bool fillDTAUS(SZDTAus dtaus)
        {
            // Returns whatever ReadFromMem reports about parsing the stored bytes.
            return dtaus.ReadFromMem(data);
        }

        public bool Deleted
        {
            set
            {
                deleted = value;
            }
            get
            {
                return deleted;
            }
        }

        public  void saveToDesktop()
        {
            // save
            String filename = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Fixed file name; FileMode.Create replaces an existing file of that name on every
            // save.
            filename += "\\dtaus0.txt";
            try
            {
                using (FileStream ostream = new FileStream(filename, FileMode.Create))
                {
                    BinaryWriter writer = new BinaryWriter(ostream);
                    // Write(byte[]) emits the bytes as they are, with no length prefix, so the
                    // file holds exactly the DTAUS data.
                    writer.Write(data);
                    writer.Close();
                }
            }
            catch (Exception e)
            { 
                // Failures are only shown to the user; the caller gets no error signal.
                MessageBox.Show(e.Message, "DTAUS-Datei \"" + filename + "\" konnte nicht geschrieben werden");
            }
        }

        public void printDoc()
        {
            WebBrowser wb = new WebBrowser();
            // DocumentText loads asynchronously, so printing happens in _print once loading
            // finishes.
            wb.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(_print);

            SZDTAus dtaus = new SZDTAus();
            fillDTAUS(dtaus);
            SZDTAusResult result = dtaus.getResult();

            // The heading indexes transNames, which stays null until a DTAUSDocumentBase has been
            // constructed; an unknown type throws. Every result value passes through htmlText so
            // markup characters appear as text.
            string scriptString = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\"  \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"de\" dir=\"ltr\"><head>\n<title>DTAUS-Begleitzettel</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><style type=\"text/css\">body { font-family:Trebuchet MS, Tahoma, Arial, sans serif; }table { border-collapse:collapse; }td { padding:5px 0px; }td.right { padding:5px 30px; }td.mini { font-size:0.7em; margin:0px 0px 0px 30px; }</style></head><body><h1>Datenträger-Begleitzettel</h1><h2>Belegloser Datenträgeraustausch</h2><h3>" + DTAUSDocumentBase.transNames[result.TransType] +
                "</h3><table><tr><td>Erstellungsdatum:</td><td class=\"right\">" + htmlText(result.CreationDate) +
                "</td></tr><tr><td>Ausführungsdatum:</td><td class=\"right\">" + htmlText(result.PerformDate) +
                "</td></tr><tr><td>Anzahl der Datensätze C:</td><td class=\"right\">" + htmlText(result.NumberOfCSets) +
                "</td></tr><tr><td>Summe der Beträge in EUR:</td><td class=\"right\">" + htmlText(result.TotalEUR) +
                "</td></tr><tr><td>Kontrollsumme Kontonummern:</td><td class=\"right\">" + htmlText(result.ChkKtoNr) +
                "</td></tr><tr><td>Kontrollsumme Bankleitzahlen:</td><td class=\"right\">" + htmlText(result.ChkBLZ) +
                "</td></tr><tr><td>Name des Auftraggebers</td><td class=\"right\">" + htmlText(result.Name) +
                "</td></tr><tr><td>Bankleitzahl:</td><td class=\"right\">" + htmlText(result.BLZ) +
                "</td></tr><tr><td>Kontonummer:</td><td class=\"right\">" + htmlText(result.KTONR) +
                "</td></tr><tr><td><br /><br /></td><td class=\"right\"></td></tr><tr><td style=\"border-bottom: 1px solid black\"></td><td style=\"border-bottom: 1px solid black; padding-right:20px\"></td></tr><tr><td class=\"mini\">Ort, Datum, Unterschrift</td><td class=\"mini\"></td></tr></table></body></html>";

            wb.DocumentText = scriptString;
        }

        public void print()
        {
            WebBrowser wb = new WebBrowser();
            wb.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(_print);

            SZDTAus dtaus = new SZDTAus();
            fillDTAUS(dtaus);
            SZDTAusResult result = dtaus.getResult();

            // The stylesheet is linked by a file path built from DTAUSmacher.basePath, so the
            // printed look depends on that file existing.
            string scriptString = "<head><meta http-equiv='content-type' content='text/html; charset=utf-8' /><title>DTAUSmacher-Daten</title>  <link rel='stylesheet' type='text/css' href='" + DTAUSmacher.basePath + "basics\\printDTAUSRecord.css' /></head><html><body><div><div><h1>DTAUSmacher-Daten</h1><div id='SELECTEDTABLE'></div></div></div>";
            scriptString += "<p>Details zum DTAUS-Datensatz vom " + erstellungsDatum.ToShortDateString() + ", " + erstellungsDatum.ToShortTimeString() + " Uhr<br /><span style='font-size:80%'>Ausführungsdatum: " + htmlText(result.PerformDate) + ", Auftraggeber: " + htmlText(result.Name) + ", BLZ:" + htmlText(result.BLZ) + ", Konto:" + htmlText(result.KTONR) + ", Gesamtbetrag: " + htmlText(result.TotalEUR) + " €</span></p>";
            scriptString += "<table><tr><th>Nr</th><th>Name</th><th>BLZ</th><th>Konto</th><th>Betrag in Cent</th><th>Zweck</th></tr>";

            for (int i = 0; i < dtaus.getRecordCount(); ++i)
            {
                SZDTAusRecord rec = dtaus.getRecord(i);
                // The row name attribute is the zero-based record index, while the first cell
                // shows the one-based number.
                scriptString += "<tr name='" + i + "'><td>" + (i + 1).ToString() + "</td><td>" + htmlText(rec.Name) + "</td><td>" + htmlText(rec.BLZ) + "</td><td>" + htmlText(rec.Konto) + "</td><td>" + htmlText(rec.Betrag) + "</td><td>" + htmlText(rec.Zweck) + "</td></tr>";
            }
            scriptString += "</table>";
            scriptString += "</body></html>";

            wb.DocumentText = scriptString;
        }

        private static string htmlText(object value)
        {
            // null becomes an empty string; anything else is converted with ToString and
            // HTML-encoded, so "A & B" becomes "A &amp; B".
            return value == null ? "" : WebUtility.HtmlEncode(value.ToString());
        }

        /// <summary>
        /// Runs after the page has loaded; it shows the print dialog and then disposes the browser,
        /// which only the event sender still references.
        /// </summary>
        void _print(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            ((WebBrowser)sender).ShowPrintDialog();
            ((WebBrowser)sender).Dispose();
        }
    }
}
