/*
 * One member's payment entry as plain strings, with Deleted and Enabled flags toggled by the undo
 * commands. It converts to and from SZDTAusRecord and validates fields for DTAUS output. The bank
 * code check consults BLZChecker, which loads the bank file on first use.
 */
namespace DTAus
{
    public class Mitgliedsdaten
    {
        public string Name;
        public string Vorname;
        public string BLZ;
        public string Konto;
        public string Betrag;
        public string Zweck;

        /// <summary>
        /// Empty strings keep the validators from dereferencing null.
        /// </summary>
        public Mitgliedsdaten()
        {
            Name = "";
            Vorname = "";
            BLZ = "";
            Konto = "";
            Betrag = "";
            Zweck = "";
        }


        /// <summary>
        /// Flags start as not deleted and enabled; only the six text fields are copied.
        /// </summary>
        public Mitgliedsdaten(SZDTAusRecord copyRec)
        { 
            BLZ = copyRec.BLZ;
            Betrag = copyRec.Betrag;
            Konto = copyRec.Konto;
            Name = copyRec.Name;
            Vorname = copyRec.Vorname;
            Zweck = copyRec.Zweck;
            enabled = true;
        }

        /// <summary>
        /// Copies the flags too, unlike the SZDTAusRecord constructor.
        /// </summary>
        public Mitgliedsdaten(Mitgliedsdaten copyRec)
        { 
            BLZ = copyRec.BLZ;
            Betrag = copyRec.Betrag;
            Konto = copyRec.Konto;
            Name = copyRec.Name;
            Vorname = copyRec.Vorname;
            Zweck = copyRec.Zweck;
            Deleted = copyRec.Deleted;
            Enabled = copyRec.Enabled;
        }

        /// <summary>
        /// The flags are not carried into the record.
        /// </summary>
        public SZDTAusRecord getSZRec()
        { 
            SZDTAusRecord rec = new SZDTAusRecord();
            rec.BLZ = BLZ;
            rec.Betrag = Betrag;
            rec.Konto = Konto;
            rec.Name = Name;
            rec.Vorname = Vorname;
            rec.Zweck = Zweck;
            return rec;
        }

        private bool deleted = false;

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

        private bool enabled = true;

        public bool Enabled
        {
            set
            {
                enabled = value;
            }
            get
            {
                return enabled;
            }
        }

        /// <summary>
        /// Accepts only ASCII 0 to 9. An empty string returns true because the loop never runs, so
        /// callers test the length separately.
        /// </summary>
        public static bool justContainsDigits(string text)
        {
            string valids = "0123456789";

            bool isValid = false;

            foreach (char ch in text)
            {
                isValid = false;

                foreach (char valid in valids)
                {
                    if (valid == ch)
                    {
                        isValid = true;
                        break;
                    }
                }

                if (!isValid)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True once any character is not '0': "0070" gives true, while "000" and "" give false.
        /// </summary>
        public static bool isNotZero(string text)
        { 
            foreach (char ch in text)
            {
                if (ch != '0')
                {
                    return true;
                }
            }

            return false;
        }

        public bool isValidName()
        {
            return Name.Length > 0;
        }

        public bool isValidVorname()
        {
            return Vorname.Length > 0;
        }

        public bool isValidZweck()
        {
            return true;
        }

        public bool isWarningZweck()
        {
            return true;
        }

        public bool isValidDTAUS()
        {
            return isValidBLZ() && isValidKonto() && isValidBetrag();
        }

        public bool isValidBLZ()
        {
            // && short-circuits, so BLZChecker.Exists, and with it the first file load, runs only
            // for strings of 1 to 8 digits.
            return justContainsDigits( BLZ ) && BLZ.Length <= 8 && BLZ.Length > 0 && BLZChecker.Exists( BLZ );
        }

        public bool isValidKonto()
        {
            // Up to 10 digits and not all zeros, so "0000" is rejected.
            return justContainsDigits(Konto) && Konto.Length <= 10 && Konto.Length > 0 && isNotZero( Konto );
        }

        public bool isValidBetrag()
        {
            int t;
            bool b = int.TryParse(Betrag, out t);
            // The digit test rules out signs and separators. TryParse fails above int.MaxValue
            // (2147483647), and t > 0 rejects "0" or "000".
            return justContainsDigits(Betrag) && Betrag.Length > 0 && b != false && t > 0;
        }

        public string getBankInfoString()
        {
            if (!isValidBLZ())
            {
                // The placeholder carries escaped angle brackets, so it displays literally when
                // placed in HTML.
                return "&lt;unbekannte Bank&gt;";
            } 
            else 
            {
                // Reached only after isValidBLZ found the key through Exists, so the map is loaded
                // and Get finds the entry.
                BLZChecker.BLZData blz = BLZChecker.Get(BLZ);
                return blz.KurzBez;
            }
        }
    }
}
