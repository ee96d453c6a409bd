/*
 * Converts spreadsheet files to CSV through Excel automation. The constructor starts and quits one
 * Excel instance only to learn whether automation works, and createCSVFile returns null unless it
 * did. Each conversion opens the workbook read-only, saves it as CSV under a free temporary name
 * in the user's application data folder, and records that name. deleteTempCSVFiles, which the
 * finalizer also runs, removes the recorded files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;

namespace DTAus
{
	internal class ExcelImporter
	{
		private bool excelAvailable;
		private List<string> tempFiles;
		
		public ExcelImporter()
		{
			tempFiles = new List<string>();
			Excel.Application obj = null;
			try {
				Type objType = Type.GetTypeFromCLSID(
					new Guid("00024500-0000-0000-C000-000000000046"));
				obj = (Excel.Application)Activator.CreateInstance(objType);
			}
			catch(Exception) {
			}
			if(obj != null) {
				excelAvailable = true;
				obj.Quit();
			}			
		}
		
		~ExcelImporter()
		{
			deleteTempCSVFiles();
		}
		
		public void deleteTempCSVFiles()
		{
			foreach(string f in tempFiles) {
				FileInfo fi = new FileInfo(f);
				if(fi.Exists)
					fi.Delete();
			}
		}
		
		public bool available {
			get { return excelAvailable; }
		}
		
		/// <summary>
		/// Tries ~excimp1.csv, ~excimp2.csv and so on, returning the first name that does not
		/// exist; if 1 and 2 exist, the result ends in ~excimp3.csv. The name is not reserved until
		/// SaveAs creates the file.
		/// </summary>
		private string generateUniqueTempFileName()
		{
			string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
				+ "\\DTAUSmacher";
			Directory.CreateDirectory(path);
			FileInfo fi;
			int i=1;
			string name;
			do {
				name = path + "/~excimp" + i.ToString() + ".csv";
				fi = new FileInfo(name);
				i++;
			} while(fi.Exists == true);
			return name;
		}
		
		public string createCSVFile(string srcFile)
		{
			if(excelAvailable == false)
				return null;
			Excel.Application obj;
			Type objType = Type.GetTypeFromCLSID(
					new Guid("00024500-0000-0000-C000-000000000046"));
			obj = (Excel.Application)Activator.CreateInstance(objType);
			// Opened read-only with link updates off, so the source workbook is left unchanged.
			Excel.Workbook wb = obj.Workbooks.Open(srcFile, Excel.XlUpdateLinks.xlUpdateLinksNever,
				true, 5, "", "", true,
				Excel.XlPlatform.xlWindows, "\t", false, false, 0, false,
				false, Excel.XlCorruptLoad.xlNormalLoad);
			string targetFile = generateUniqueTempFileName();
			wb.SaveAs(targetFile, Excel.XlFileFormat.xlCSV, "", "", false, false, Excel.XlSaveAsAccessMode.xlNoChange, Excel.XlSaveConflictResolution.xlUserResolution, false, "", "", false);
			tempFiles.Add(targetFile);
			// Closes without saving, then quits the instance started above.
			wb.Close(false, "", false);
			obj.Quit();
			return targetFile;
		}
	}
}
