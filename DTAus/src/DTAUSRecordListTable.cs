/*
 * Renders the document's history of generated DTAUS buffers as an HTML table inside a WebBrowser
 * element and wires each row's buttons to actions on the matching DTAusRecord. Each row carries
 * its list index in a name attribute, and every handler climbs from the clicked button to that row
 * and parses the index back. create must therefore run again whenever DTAUSRecordList changes
 * length or order. The totals shown per row are recomputed by loading each stored record into a
 * fresh SZDTAus.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace DTAus
{
	internal class DTAUSRecordListTable
	{
		/// <summary>
		/// The document is shared with the caller; the handlers read and change its list directly,
		/// without saving.
		/// </summary>
		private DTAUSDocument1 doc;
		
		public DTAUSRecordListTable(DTAUSDocument1 doc)
		{
			this.doc = doc;
		}
		
		private static string htmlText(object value)
		{
			return WebUtility.HtmlEncode(Convert.ToString(value));
		}

		/// <summary>
		/// An empty history shows only a notice. Displayed numbers start at 1 while the name
		/// attribute holds the zero-based index, so the newest buffer is Nr 1. Click handlers are
		/// attached after InnerHtml is set because the button elements exist only once the markup
		/// is parsed; each call creates new elements, so no button gets a handler twice.
		/// </summary>
		public void create(HtmlElement root)
		{
			string html = "";
			if(this.doc.dtausCount == 0) {
				html = "<p>Bisher wurde keine DTAUS-Datei erzeugt</p>";
			}
			else {
				html += "<table class='RECTABLE'>" +
					"<tr><th>Nr</th><th>Datum</th><th>Uhrzeit</th><th>Ausführungsdatum</th><th>Auftraggeber</th><th>BLZ</th><th>Konto</th><th>Betragssumme</th><th>Aktionen</th></tr>";
				for(int i=0; i<this.doc.dtausCount; i++) {
					SZDTAus dtaus = new SZDTAus();
					// fillDTAUS loads the stored record into the empty buffer so getResult can
					// report its name, totals and execution date.
					this.doc.DTAUSRecordList[i].fillDTAUS(dtaus);
					SZDTAusResult res = dtaus.getResult();
					html += "<tr name='" + i.ToString() + "'>"
						+ "<td>" + (i+1).ToString() + "</td>"
						+ "<td>" + this.doc.DTAUSRecordList[i].erstellungsDatum.ToShortDateString() + "</td>"
						+ "<td>" + this.doc.DTAUSRecordList[i].erstellungsDatum.ToShortTimeString() + "</td>"
						+ "<td>" + htmlText(res.PerformDate) + "</td>"
						+ "<td>" + htmlText(res.Name) + "</td>"
						+ "<td>" + htmlText(res.BLZ) + "</td>"
						+ "<td>" + htmlText(res.KTONR) + "</td>"
						+ "<td>" + htmlText(res.TotalEUR) + " €</td>"
						+ "<td>"
						+ "<button class='actions' name='view' type='button' title='Datensatz anzeigen'><span class='icon view disabled' /> </button>"
						+ "<button class='actions' name='print' type='button' title='Datensatz ausdrucken'><span class='icon print disabled' /> </button>"
						+ "<button class='actions' name='savedoc' type='button' title='Begleitschreiben ausdrucken'><span class='icon document disabled' /> </button>"
						+ "<button class='actions' name='save' type='button' title='Datensatz auf dem Desktop abspeichern'><span class='icon save disabled' /> </button>"
						+ "<button class='actions' name='delete' type='button' title='Datensatz löschen'>" 
						+ this.deleteImageHTML(this.doc.DTAUSRecordList[i].Deleted)
						+	" </button>"
						+	"</td>"
						+	"</tr>";
				}
				html += "</table>";
			}
			root.InnerHtml = html;
			
			HtmlElementCollection buttons = root.GetElementsByTagName("button");
			foreach(HtmlElement button in buttons) {
				// Buttons are told apart only by their name attribute; a button with any other
				// name gets no handler.
				switch(button.Name) {
					case "delete":
						button.Click += new HtmlElementEventHandler(this.onDeleteButtonHit);
						break;
					case "save":
						button.Click += new HtmlElementEventHandler(this.onSaveButtonHit);
						break;
					case "savedoc":
						button.Click += new HtmlElementEventHandler(this.onSaveDocButtonHit);
						break;
					case "view":
						button.Click += new HtmlElementEventHandler(this.onViewButtonHit);
						break;
					case "print":
						button.Click += new HtmlElementEventHandler(this.onPrintButtonHit);
						break;
				}
			}
			
		}
		
		/// <summary>
		/// The icon shows the current state and the title names the action a click will take, so a
		/// flagged record offers to be kept.
		/// </summary>
		private String deleteImageHTML(Boolean del)
		{
			if(del == true) {
				return "<span class='icon delete' title='Datensatz beibehalten' />";
			}
			return "<span class='icon nodelete' title='Datensatz löschen' />";
		}
		
		/// <summary>
		/// Only toggles the Deleted flag and swaps the icon in place, without rebuilding the table;
		/// the document's next save removes the record. Parent.Parent is the row because each
		/// button sits in a td inside the tr.
		/// </summary>
		private void onDeleteButtonHit(object sender, EventArgs e)
		{
			HtmlElement button = ((HtmlElement)sender);
			HtmlElement row = button.Parent.Parent;
			string nr = row.GetAttribute("name");
			int index = int.Parse(nr);
			bool target = !this.doc.DTAUSRecordList[index].Deleted;
			this.doc.DTAUSRecordList[index].Deleted = target;
			button.InnerHtml = this.deleteImageHTML(target);
		}
		
		/// <summary>
		/// Finds the index the same way as onDeleteButtonHit.
		/// </summary>
		private void onSaveButtonHit(object sender, EventArgs e)
		{
			HtmlElement button = ((HtmlElement)sender);
			HtmlElement row = button.Parent.Parent;
			string nr = row.GetAttribute("name");
			int index = int.Parse(nr);
			this.doc.DTAUSRecordList[index].saveToDesktop();
		}

		private void onSaveDocButtonHit(object sender, EventArgs e)
		{
			HtmlElement button = ((HtmlElement)sender);
			HtmlElement row = button.Parent.Parent;
			string nr = row.GetAttribute("name");
			int index = int.Parse(nr);
			this.doc.DTAUSRecordList[index].printDoc();
		}
		
		private void onPrintButtonHit(object sender, EventArgs e)
		{
			HtmlElement button = ((HtmlElement)sender);
			HtmlElement row = button.Parent.Parent;
			string nr = row.GetAttribute("name");
			int index = int.Parse(nr);
			this.doc.DTAUSRecordList[index].print();
		}
		
		/// <summary>
		/// Builds a detail table of the record's transactions, with amounts shown as stored cents,
		/// and hands the markup to the page script showRecord as its single argument, so the loaded
		/// page must define that function.
		/// </summary>
		private void onViewButtonHit(object sender, EventArgs e)
		{
			HtmlElement button = ((HtmlElement)sender);
			HtmlElement row = button.Parent.Parent;
			string nr = row.GetAttribute("name");
			int index = int.Parse(nr);
			
			DTAusRecord rec = this.doc.DTAUSRecordList[index];
			SZDTAus dtaus = new SZDTAus();
			rec.fillDTAUS(dtaus);
			SZDTAusResult res = dtaus.getResult();
			
			string html = "<h2>Details zum " + (index+1).ToString() 
				+ ". Eintrag vom " + rec.erstellungsDatum.ToShortDateString()
				+ ", " + rec.erstellungsDatum.ToShortTimeString() + " Uhr</h2>";
			html += "<table class='RECTABLE'><tr><th>Nr</th><th>Name</th><th>BLZ</th><th>Konto</th><th>Betrag in Cent</th><th>Zweck</th></tr>";
			for(int i=0; i<dtaus.getRecordCount(); i++) {
				SZDTAusRecord drec = dtaus.getRecord(i);
				html += "<tr name='" + i.ToString() + "'>"
					+ "<td>" + (i+1).ToString() + "</td>"
					+ "<td>" + htmlText(drec.Name) + "</td>"
					+ "<td>" + htmlText(drec.BLZ) + "</td>"
					+ "<td>" + htmlText(drec.Konto) + "</td>"
					+ "<td>" + htmlText(drec.Betrag) + "</td>"
					+ "<td>";
				html += htmlText(drec.Zweck);
				html += "</td></tr>";
			}
			html += "</table>";
			
			object[] param = new object[1];
			param[0] = html;
			
			button.Document.InvokeScript("showRecord", param);
		}
	}
}
