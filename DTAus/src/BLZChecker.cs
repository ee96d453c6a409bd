/*
 * Looks up German bank codes in a fixed-width file, blz.txt, read from the executable's directory
 * on the first call to Exists and kept in a static dictionary for the rest of the process.
 * BLZFileData.Read pulls one record's fields as raw bytes in the order of the layout comment
 * below, and BLZData decodes them with code page 1252. Records that share a code collapse into one
 * dictionary entry: the record flagged as leading supplies its fields, the others go into its
 * institutes list. Get does not load the file itself, so it works only after Exists has run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace DTAus
{
    class BLZChecker
    {
        /// <summary>
        /// Null until the first Exists call and never rebuilt afterwards, so a load that failed
        /// part way leaves an empty or partial map. Keys are the decoded 8-character code fields
        /// exactly as stored.
        /// </summary>
        private static Dictionary<string, BLZChecker.BLZData> blzMap;

        // BLZ-Datei folgendermaßen aufgebaut:
        // 'c'      8      Bankleitzahl
        //          1      blzFührend
        // 'c'      58     Bankenname
        // 'c'      5      Postleitzahl
        // 'c'      35     Ort
        // 'c'      27     kurzbezeichnung
        // 'c'      5      Instituts-Nr. für PAN
        // 'c'      11     BIC
        // 'c'      2      Nummer des Prüfziffern-verfahrens
        // 'c'      6      interne Lfd.Nummer der Bundesbank
        //          1      Merkmalsschlüssel(Änderungskennz.)
        //          1      Kennzeichen für eine Bankleitzahl, die nicht gelöscht werden darf. 
        //          8      Nachfolgendes BLZ-Feld 

        private static void loadBLZFile() 
        {
            // Created before the file is opened, so the map is non-null even when opening throws,
            // and verifyBLZMap does not retry.
            blzMap = new Dictionary<string, BLZChecker.BLZData>();
            FileStream fs = null;
            try 
            {
                string basePath = Path.GetDirectoryName( Application.ExecutablePath );
                string bf = basePath + Path.DirectorySeparatorChar + "blz.txt";
                fs = new FileStream( bf, FileMode.Open, FileAccess.Read );
		        BLZChecker.BLZFileData fileData = new BLZChecker.BLZFileData();
                // Read returns false at the first short read, so a truncated final record is
                // dropped and ends the loop.
                while( fileData.Read( fs ) ) 
		        {
			        BLZChecker.BLZData blzData = new BLZChecker.BLZData( fileData );
			        if ( blzMap.ContainsKey( blzData.BLZ ) ) 
			        {
				        // A leading record overwrites the existing entry's fields; any other
				        // record is appended to its institutes list.
				        blzMap[blzData.BLZ].add( fileData );
			        } 
			        else 
			        {
				        // For a new code the record also goes through add. A leading record just
				        // reassigns the same data. A non-leading first record, for example, yields
				        // an entry with its own fields plus a copy of itself as one institute.
				        blzData.add( fileData );
				        blzMap.Add( blzData.BLZ, blzData );
			        }
		        }
            } 
            catch ( Exception e )
            {
                // Errors are shown in a message box and swallowed; records read before the failure
                // stay in the map.
                MessageBox.Show( e.Message, "Fehler beim Einlesen der Bankleitzahlendatei" );
            }
            finally
            {
                if ( fs != null ) 
                {
                    fs.Close();
                }
            }
        }
                             
	    private static void verifyBLZMap() 
	    {
		    if ( blzMap == null ) 
		    {
			    loadBLZFile();
		    }
	    }

        /// <summary>
        /// Triggers the one-time load, then answers by exact key match against the stored
        /// 8-character field text.
        /// </summary>
        public static bool Exists( string BLZ ) 
	    {
		    verifyBLZMap();
		    return blzMap.ContainsKey( BLZ );
	    }

	    /// <summary>
	    /// Throws if the map is not loaded yet or the code is absent; callers check with Exists
	    /// first.
	    /// </summary>
	    public static BLZChecker.BLZData Get(string BLZ) 
	    {
		    return blzMap[BLZ];
	    }

        public class BLZFileData 
	    {
            public byte[]  blz = new byte[8];
            public byte[]  name = new byte[58];
            public byte[]  plz = new byte[5];
            public byte[]  ort = new byte[35];
            public byte[]  kurzbez = new byte[27];
            public byte[]  instNummerPAN = new byte[5];
            public byte[]  bic = new byte[11];
            public byte[]  pzVerfahren = new byte[2];
            public byte[]  nr = new byte[6];
            public byte    blzFuehrend;
            public byte    changeID;
            public byte    delInd;
            public byte[]  nachFolge = new byte[8];

            public bool isFuehrend() 
	        {
                // 49 is the ASCII digit '1' in the leading-code flag byte.
                return blzFuehrend == 49;
            }

            /// <summary>
            /// Fills the buffers in file order and returns false as soon as a field comes back
            /// short, leaving the buffers partly overwritten. A complete record is 168 bytes of
            /// fields plus the two skipped bytes, 170 in all.
            /// </summary>
            public bool Read( FileStream fs ) 
	        {
                if ( fs.Read(blz, 0, blz.Length) != blz.Length ) 
		        { 
			        return false;
		        }
                int data;
                if ((data = fs.ReadByte()) < 0) 
		        {
			        return false;
		        }
                blzFuehrend = (byte) data;

                if ( fs.Read(name, 0, name.Length) != name.Length ) 
			        { return false;	}

                if ( fs.Read(plz, 0, plz.Length) != plz.Length ) 
			        { return false;	}

                if ( fs.Read(ort, 0, ort.Length) != ort.Length ) 
			        { return false;	}

                if ( fs.Read(kurzbez, 0, kurzbez.Length) != kurzbez.Length ) 
			        { return false;	}

                if ( fs.Read(instNummerPAN, 0, instNummerPAN.Length) != instNummerPAN.Length ) 
			        { return false;	}

                if ( fs.Read(bic, 0, bic.Length) != bic.Length ) 
			        { return false;	}

                if ( fs.Read(pzVerfahren, 0, pzVerfahren.Length) != pzVerfahren.Length ) 
			        { return false;	}

                if ( fs.Read(nr, 0, nr.Length) != nr.Length ) 
			        { return false;	}

                if ((data = fs.ReadByte()) < 0) 
		        {
			        return false;
		        }
                changeID = (byte) data;

                if ((data = fs.ReadByte()) < 0) 
		        {
			        return false;
		        }
                delInd = (byte) data;

                if ( fs.Read(nachFolge, 0, nachFolge.Length) != nachFolge.Length ) 
			        { return false;	}

                // These two bytes are discarded unchecked, so any other gap between records shifts
                // every later record.
                fs.ReadByte();
                fs.ReadByte();
                
                return true;
	        }
        } 

        /// <summary>
        /// Strings keep any padding from the fixed-width fields, because nothing is trimmed.
        /// </summary>
        public class BLZData 
	    {
		    private String blz;
		    private String name;
		    private String plz;
		    private String ort;
		    private String kurzbez;
		    private int pzVerfahren;
		    private List<BLZChecker.BLZData> institutes;

		    public BLZData( BLZChecker.BLZFileData fd ) 
		    {
                assign(fd);
            }

            public String BLZ 
	        {
			    get { return blz;}
		    }

		    public String Name 
	        {
			    get { return name;}
		    }

		    public String Ort 
	        {
			    get { return ort;}
		    }

		    public String KurzBez 
	        {
			    get { return kurzbez;}
		    }

		    public int KontoPruefverfahren 
	        {
			    get { return pzVerfahren;}
		    }

		    /// <summary>
		    /// Called by the constructor, and again by add when a leading record arrives.
		    /// </summary>
		    protected void assign( BLZChecker.BLZFileData fd ) 
	        {
			    System.Text.Encoding WesternEuropean = System.Text.Encoding.GetEncoding(1252);

			    blz = WesternEuropean.GetString( fd.blz );
                name = WesternEuropean.GetString( fd.name );
                plz = WesternEuropean.GetString( fd.plz );
                ort = WesternEuropean.GetString( fd.ort );
                kurzbez = WesternEuropean.GetString( fd.kurzbez );
                pzVerfahren = 0;
            }

            /** Adds a Institute that has the same BLZ this. */
		    public void add( BLZChecker.BLZFileData fd ) 
	        {
			    if ( fd.isFuehrend() ) 
			    {
				    assign( fd ); // the leading Institute is the "parent" of these with the same BLZ
				    return;
			    }
			    if (institutes == null) 
		        {
			        institutes = new List<BLZChecker.BLZData>();
		        }
			    institutes.Add( new BLZChecker.BLZData( fd ) );
		    }
        }
    }
}
