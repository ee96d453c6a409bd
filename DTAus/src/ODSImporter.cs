/*
 * Starts the UNO runtime through reflection and hands out numbered temporary CSV paths under the
 * roaming application-data folder. A finalizer and a public method delete whatever paths tempFiles
 * holds. createCSVFile returns null unless ooAvailable is set, and otherwise returns a fresh path
 * from generateUniqueTempFileName.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using System.IO;

namespace DTAus
{
    class ODSImporter
    {
        bool ooAvailable;
        List<string> tempFiles = new List<string>();
        public ODSImporter()
        {
            // Loading by name through reflection needs no compile-time reference, but a missing
            // assembly, type or method makes the constructor throw.
            Assembly assembly = Assembly.Load("cli_cppuhelper");
            object bootstrap = assembly.CreateInstance("uno.util.Bootstrap");
            Type[] argTypes = new Type[0];
            MethodInfo meth = bootstrap.GetType().GetMethod("bootstrap", argTypes);
            object[] methArgs = new object[0];
            meth.Invoke(bootstrap, methArgs);
        }

        ~ODSImporter()
        {
            deleteTempCSVFiles();
        }

        public void deleteTempCSVFiles()
        {
            FileInfo f;
            foreach(string s in tempFiles)
            {
                f = new FileInfo(s);
                if (f.Exists)
                    f.Delete();
            }
        }

        public bool available
        {
            get { return ooAvailable; }
        }

        /// <summary>
        /// Tries ~ooimp1.csv, ~ooimp2.csv and so on, and returns the first name with no file behind
        /// it. Nothing is created here, so the name stays free only until some file takes it.
        /// </summary>
        private string generateUniqueTempFileName()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                       "\\DTAUSmacher";
            Directory.CreateDirectory(dir);

            FileInfo fi;
            int n = 1;
            string path;
            do
            {
                path = dir + "/~ooimp" + (n++).ToString() + ".csv";
                fi = new FileInfo(path);
            } while (fi.Exists);
            return path;
        }

        public string createCSVFile(string srcFile)
        {
            if (!ooAvailable)
                return null;

            string path = generateUniqueTempFileName();

            return path;
        }
    }
}
