/*
 * Serializable document base with a Version string and an unserialized file path. Its constructor
 * fills two static tables shared by all instances: type-name text to ETransactionType, and type to
 * German display label.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DTAus
{
    public class DTAUSDocumentBase
    {
        public string Version;

        [XmlIgnore]
        public string docPath = null;


        [XmlIgnore]
        public static Dictionary<string, ETransactionType> transTypes;


        [XmlIgnore]
        public static Dictionary<ETransactionType, string> transNames;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. The null checks let only the first
        /// instance build the tables, and lookups such as the one in DTAusRecord.printDoc need one
        /// instance created beforehand.
        /// </summary>
        public DTAUSDocumentBase()
        {
            // workaround for xml deserialize that needs default constructor

            if (transTypes == null)
            {
                transTypes = new Dictionary<string, ETransactionType>();

                transTypes.Add("LASTSCHRIFT_EINZUGSERMAECHTIGUNG", ETransactionType.LASTSCHRIFT_EINZUGSERMAECHTIGUNG);
                transTypes.Add("GUTSCHRIFT_UEBERWEISUNG", ETransactionType.GUTSCHRIFT_UEBERWEISUNG);
                transTypes.Add("GUTSCHRIFT_LOHNGEHALT", ETransactionType.GUTSCHRIFT_LOHNGEHALT);
            }

            if (transNames == null)
            {
                transNames = new Dictionary<ETransactionType, string>();

                transNames.Add(ETransactionType.LASTSCHRIFT_EINZUGSERMAECHTIGUNG, "Lastschriften - Einzugsermächtigung");
                transNames.Add(ETransactionType.GUTSCHRIFT_UEBERWEISUNG, "Gutschriften - Überweisungen");
                transNames.Add(ETransactionType.GUTSCHRIFT_LOHNGEHALT, "Gutschriften - Lohn/Gehalt/Rente");
            }
        }

    }
}
