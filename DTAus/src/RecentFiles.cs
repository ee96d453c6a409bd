/*
 * Holds the program's lasting settings, namely the recently used files with the newest first, the
 * EULA flag and a cookie, and stores them as XML in settings.dat under the local application-data
 * folder. Every change goes through save(), which serializes the whole object and swallows any
 * error. read() deserializes with the static reading flag set, so the EULA and Cookie setters that
 * XmlSerializer calls during the load do not write the file back. A missing or unreadable file
 * gives default settings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace DTAus
{
    public class RecentFileData
    {
        public string path;
        public DateTime lastUsed;
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild entries from the file.
        /// </summary>
        public RecentFileData()
        {
            
        }
        public RecentFileData(DateTime date, string path)
        {
            this.path = path;
            this.lastUsed = date;
        }
    }

    public class DTAUSSettings
    {
        private Boolean NutzungsBedingungen=false;
        
        public List<RecentFileData> recFiles=new List<RecentFileData>();
        private static Boolean reading=false;

        private String cookie="";

        public void update(String path)
        {
            // Forward slashes become backslashes first, so C:/a.dta and C:\a.dta count as one
            // entry.
            path = path.Replace('/', '\\');
            if (use(path))
                return;

            recFiles.Insert(0,new RecentFileData(DateTime.Now,path));
            save();
        }

        private bool use(string path)
        {
         

            // A match gets a new timestamp and moves to index 0. Returning right after Remove and
            // Insert matters, because the foreach would throw on its next step over the changed
            // list.
            foreach (RecentFileData d in recFiles)
            {
                if (path == d.path)
                {
                    d.lastUsed = DateTime.Now;
                    recFiles.Remove(d);
                    recFiles.Insert(0, d);
                    save();
                    return true;
                }
            }

            return false;
        }

        public Boolean EULA
        {
            get
            {
                return NutzungsBedingungen;
            }
            set
            {
                NutzungsBedingungen = value;
                save();
            }
        }

        public String Cookie
        {
            get
            {
                return cookie;
            }
            set
            {
                cookie = value;
                save();
            }
        }

        public void remove(String path)
        {
            foreach (RecentFileData d in recFiles)
            {
                // A culture-aware comparison, unlike the == test in use(); only the first match
                // is removed.
                if (d.path.CompareTo(path) == 0)
                {

                    recFiles.Remove(d);
                    // break leaves the loop before the enumerator can see the changed list.
                    break;
                }
            }

            this.save();
        }

        private static String getPath()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\DTAUSmacher";
            Directory.CreateDirectory(path);
            path += "\\settings.dat";
            return path;
        }
        /// <summary>
        /// Skipped while read() runs, so loading never writes the file back.
        /// </summary>
        private void save()
        {
            if (reading)
                return;

            string path = getPath();
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(DTAUSSettings));
                using (TextWriter writer = new StreamWriter(path))
                {
                    xs.Serialize(writer, this);
                }
            }
            catch (Exception)
            {
            }
        }

        public static DTAUSSettings read()
        {
            reading = true;

            string path = getPath();
            
            DTAUSSettings ds=new DTAUSSettings();
            XmlSerializer xs = new XmlSerializer(ds.GetType());
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    ds = (DTAUSSettings)xs.Deserialize(reader);
                }
            }
            catch (Exception)
            {
            }
 
            // A GUID cookie is created when the loaded settings have none. With reading still true
            // the setter does not save it, so it reaches disk only with the next save.
            if (ds.Cookie.Length == 0)
                ds.Cookie = Guid.NewGuid().ToString();
            
            reading = false;
            return ds;
        }
    }
}
