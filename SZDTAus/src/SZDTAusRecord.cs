/// <summary>
/// The order types of a DTAUS file: LK with text key 05 for debits, GK with 51 or 53 for credits.
/// </summary>
public enum ETransactionType
{
	LASTSCHRIFT_EINZUGSERMAECHTIGUNG,
	GUTSCHRIFT_UEBERWEISUNG,
	GUTSCHRIFT_LOHNGEHALT
}

/// <summary>
/// One payer or payee. Betrag holds whole cents as text, as Mitgliedsdaten keeps it.
/// </summary>
public class SZDTAusRecord
{
	public string Name;
	public string Vorname;
	public string BLZ;
	public string Konto;
	public string Betrag;
	public string Zweck;
}

/// <summary>
/// The A and E record figures that SZDTAus.getResult reads from the file block.
/// </summary>
public class SZDTAusResult
{
	public string Name;
	public string CreationDate;
	public string PerformDate;
	public string KTONR;
	public string BLZ;
	public string ChkBLZ;
	public string ChkKtoNr;
	public string TotalEUR;
	public string NumberOfCSets;
	public ETransactionType TransType;
}
