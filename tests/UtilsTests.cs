/*
 * Checks FindDataFolder and ReadCSVData against folder trees and files built under a fresh
 * temporary root, which Dispose deletes recursively; Make creates any missing parent folders and
 * can put an empty file in the new folder.
 */
using System;
using System.Globalization;
using System.IO;
using TreeMapDemo;
using Xunit;

namespace Tests
{
    public class UtilsTests : IDisposable
    {
        readonly string root = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(root, true);

        string Make(string folder, string file = null)
        {
            string path = Directory.CreateDirectory(Path.Combine(root, folder)).FullName;
            if (file != null)
                File.WriteAllText(Path.Combine(path, file), "");
            return path;
        }

        [Fact]
        public void FindDataFolderClimbsToTheDataFolderWithConfig()
        {
            string data = Make("Data", "config.xml");
            Make("a/b/Data");
            Make("a/Demos/Data", "config.xml");

            // Climbing from a/b/c passes over a/b/Data, which lacks config.xml, and the root's
            // Data is chosen over a/Demos/Data.
            Assert.Equal(data, Utils.FindDataFolder(Make("a/b/c")));
        }

        [Fact]
        public void FindDataFolderFallsBackToDemosDataElseThrows()
        {
            string start = Make("a/b/c");
            Assert.Equal("Could not locate the Data folder.", Assert.Throws<Exception>(() => Utils.FindDataFolder(start)).Message);

            string demos = Make("a/Demos/Data", "config.xml");
            Assert.Equal(demos, Utils.FindDataFolder(start));
        }

        [Fact]
        public void ReadCSVDataGivesFloatsByEnUsRulesAndKeepsText()
        {
            string csv = Path.Combine(root, "prices.csv");
            File.WriteAllText(csv, "Name,Price,Count\nApples,1234.5,-7\nPears,,3e\n");
            var culture = CultureInfo.CurrentCulture;
            // German culture reads a comma as the decimal mark, so getting 1234.5f from "1234.5"
            // shows the reader does not use the current culture; -7 also becomes a float, while
            // the empty field and "3e" stay text.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var table = Utils.ReadCSVData(csv);

                Assert.Equal(new object[] { "Apples", 1234.5f, -7f }, table.Rows[0].ItemArray);
                Assert.Equal(new object[] { "Pears", "", "3e" }, table.Rows[1].ItemArray);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            File.AppendAllText(csv, "Plums,2\n");
            // The Plums row has two fields under a three-column header, and the read throws.
            Assert.Throws<IndexOutOfRangeException>(() => Utils.ReadCSVData(csv));
        }
    }
}
