/*
 * Finds a demo data folder by walking up from the application folder, and loads comma-separated
 * text into a DataTable. FindDataFolder looks for a Data folder containing config.xml, falls back
 * to Demos/Data, and throws if neither is found. ReadCSVData names columns from the first line and
 * stores each cell as a float or a string.
 */
using System;
using System.Data;
using System.IO;

namespace TreeMapDemo
{
	public static class Utils
	{
		public static string FindDataFolder(string ApplicationFolder)
		{
			string DataFolder = string.Empty;
			string StartFolder = ApplicationFolder;
			// Each pass checks the current folder and then appends "..", so six passes cover the
			// start folder and five ancestors.
			for (int i = 0; i < 6; i++)
			{
				string DataFolderName = System.IO.Path.Combine(StartFolder, @"Data");
				if (Directory.Exists(DataFolderName))
				{
					string ExamlesDataFolder = Path.GetFullPath(DataFolderName);
					if (File.Exists(System.IO.Path.Combine(ExamlesDataFolder, @"config.xml")))
					{
						DataFolder = ExamlesDataFolder; break;
					}
				}
				StartFolder = Path.Combine(StartFolder, @"..");
			}
			// This fallback search runs only when the first search found nothing.
			if (DataFolder == "")
			{
				StartFolder = ApplicationFolder;
				for (int i = 0; i < 6; i++)
				{
					string DataFolderName = Path.Combine(StartFolder, @"Demos", @"Data");
					if (Directory.Exists(DataFolderName))
					{
						string ExamlesDataFolder = Path.GetFullPath(DataFolderName);
						if (File.Exists(System.IO.Path.Combine(ExamlesDataFolder, @"config.xml")))
						{
							DataFolder = ExamlesDataFolder; break;
						}
					}
					StartFolder = Path.Combine(StartFolder, @"..");
				}
			}
			if (DataFolder == "")
				throw new Exception("Could not locate the Data folder.");
			return DataFolder;
		}

		public static DataTable ReadCSVData(string fileName)
		{
			System.Globalization.NumberStyles styles = System.Globalization.NumberStyles.Number;
			// The fixed en-US culture makes "." the decimal point whatever the machine's locale
			// is.
			System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

			DataTable dt = new DataTable();
			using (StreamReader sr = new StreamReader(fileName))
			{

				var headers = sr.ReadLine().Split(',');

				foreach (string header in headers)
				{
					// Columns are typed object so that one column can hold both floats and
					// strings.
					dt.Columns.Add(header, typeof(object));
				}

				while (!sr.EndOfStream)
				{
					var rows = sr.ReadLine().Split(',');
					DataRow dr = dt.NewRow();

					// Each row must have at least as many fields as there are headers, and extra
					// fields are ignored.
					for (int i = 0; i < headers.Length; i++)
					{
						float value;
						// For example, "3.5" is stored as the float 3.5, while "abc" is kept as
						// the string.
						if (float.TryParse(rows[i], styles, provider, out value))
							dr[i] = value;
						else
							dr[i] = rows[i];

					}
					dt.Rows.Add(dr);
				}
			}
			return dt;


		}

	}
}
