/*
 * Turns the form document's member list into an HTML table and prints it through a WebBrowser
 * control that exists only for this job. printCurrentTable builds the page row by row with
 * getTableRowText, which wraps each field in getTD so that invalid fields get the "invalid" class
 * and brackets. Assigning DocumentText starts the load, and the DocumentCompleted handler opens
 * the print dialog and then disposes the browser.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

namespace DTAus
{
    class PrintEngine
    {
        DTAUSmacher form;
        public PrintEngine(DTAUSmacher form)
        {
            this.form = form;
        }

        /// <summary>
        /// The text is HTML-encoded before the brackets are added, so a name such as a&lt;b prints
        /// literally as [a&amp;lt;b] and does not break the markup.
        /// </summary>
        private string getTD(string name, Boolean valid)
        {
            string c = valid ? "valid" : "invalid";
            name = WebUtility.HtmlEncode(name);
            if (!valid)
                name = "["+name+"]";
            return "<td class='"+c+"'>"+name+"</td>";
        }

        private string getTableRowText(int index, Mitgliedsdaten record)
        {
            // Betrag holds cents as an integer string, and anything int.Parse rejects, such as
            // null or a decimal point, prints as zero. For example, "1234" becomes 12.34 and then
            // "12.34 €", with the current culture's decimal separator.
            int tBetrag = 0;
            try
            {
                tBetrag = int.Parse(record.Betrag);
            }
            catch (Exception) { }

            string tBetragText;
            double tBetragDouble = tBetrag / 100.0;
            tBetragText = tBetragDouble.ToString("0.00")+" €";

           string valid = record.isValidDTAUS() ? "valid" : "invalid";
           // "! " marks an invalid record in the number cell, while the cell itself is always
           // passed as valid; numbers shown are one-based.
           string index_text = record.isValidDTAUS() ? "" : "! ";
            
           return "<tr class='"+valid+"'>" + 
                   getTD(index_text+(index + 1).ToString(), true) +
                   getTD(record.Name, record.isValidName()) + 
                   getTD(record.Vorname, record.isValidVorname()) + 
                   getTD(record.BLZ, record.isValidBLZ()) + 
                   getTD(record.Konto, record.isValidKonto()) + 
                   getTD(tBetragText, record.isValidBetrag()) + 
                   getTD(record.Zweck, record.isValidZweck()) + 
                   "</tr>";
        }

        public void printCurrentTable()
        {
            WebBrowser wb = new WebBrowser();

            wb.DocumentCompleted += _printCurrentTable;

            string html = "<head><meta http-equiv='content-type' content='text/html; charset=utf-8' /><title>DTAUSmacher-Daten</title>" +
                "  <link rel='stylesheet' type='text/css' href='" + DTAUSmacher.basePath + "basics\\printCurrentTable.css' />" +
                 "</head><html><body><div><div><h1>DTAUSmacher-Daten</h1><div id='SELECTEDTABLE'></div></div></div>";

            List<Mitgliedsdaten> personen = form.doc.Mitgliederliste;

            html += "<table id='mtable'>";
            html += "<tr id='mtablehead'>";
            html += "<td>Nr</td>";
            html += "<td>Name</td>";
            html += "<td>Vorname</td>";
            html += "<td>BLZ</td>";
            html += "<td>Konto</td>";
            html += "<td>Betrag/EUR</td>";
            html += "<td>Verwendungszweck</td>";
            html += "</tr>";

            for (int i = 0; i < personen.Count; i++)
            {
                html += getTableRowText(i, personen[i]);
            }
            html += "</table>";

            html += "</body></html>";

            // The page loads asynchronously, which is why the print dialog is opened from the
            // DocumentCompleted handler and not here.
            wb.DocumentText = html;
        }

        private void _printCurrentTable(Object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            WebBrowser wb = (WebBrowser)sender;
            wb.ShowPrintDialog();
            wb.Dispose();
        }
    }
}
