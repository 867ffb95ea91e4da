using System;
using System.Data;
using System.IO;
using TreeMapDemo;

namespace CsvExample
{
    /// <summary>
    /// Finds the Data folder from the folder given first, reads the CSV file named second from it,
    /// then prints the column names and each row, text in quotes and numbers as read.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string dataFolder = Utils.FindDataFolder(args[0]);
            DataTable table = Utils.ReadCSVData(Path.Combine(dataFolder, args[1]));

            foreach (DataColumn column in table.Columns)
                Console.Write(column.ColumnName + "\t");
            Console.WriteLine();
            foreach (DataRow row in table.Rows)
            {
                foreach (object cell in row.ItemArray)
                    Console.Write((cell is string ? "\"" + cell + "\"" : cell) + "\t");
                Console.WriteLine();
            }
        }
    }
}
