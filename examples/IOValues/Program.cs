/*
 * Seeds a three-column grid with one row per Address of the named group, passes it to
 * D_AppConfig.ReadXmlTodgv, prints it, edits matching rows and passes it to WriteDtToXml. The grid
 * is never shown and only carries values between the file and D_AppConfig.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using ControllerDAL;

namespace IOValues
{
    /// <summary>
    /// Reads an I/O group of an XML file into a grid through D_AppConfig, prints each ClientHandle
    /// with its IOValue, applies handle=value pairs and writes the grid back to the file.
    /// Usage: IOValues.exe FILE GROUP [handle=value ...]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Fewer than a file and a group ends the run with exit code 2.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: IOValues.exe FILE GROUP [handle=value ...]");
                return 2;
            }
            var grid = new DataGridView { AllowUserToAddRows = false };
            grid.Columns.Add("ClientHandle", "ClientHandle");
            grid.Columns.Add("IOValue", "IOValue");
            grid.Columns.Add("IOName", "IOName");
            var xml = new XmlDocument();
            xml.Load(args[0]);
            foreach (XmlElement address in xml.SelectNodes("//IOGroup[@Name = '" + args[1] + "']/Address"))
                grid.Rows.Add(address.GetAttribute("ClientHandle"), null, address.GetAttribute("IOName"));

            var config = new D_AppConfig();
            config.ReadXmlTodgv(args[1], args[0], grid);
            foreach (DataGridViewRow row in grid.Rows)
                Console.WriteLine("{0}\t{1}", row.Cells["ClientHandle"].Value, row.Cells["IOValue"].Value);

            for (int i = 2; i < args.Length; i++)
            {
                string[] pair = args[i].Split('=');
                foreach (DataGridViewRow row in grid.Rows)
                {
                    // Every row with that handle changes, so duplicate handles all take the value.
                    if (row.Cells["ClientHandle"].Value.ToString() == pair[0])
                    {
                        var cell = row.Cells["IOValue"];
                        // A bool cell becomes true only for "1", so "Q1=1" gives true and "Q1=0"
                        // or "Q1=on" gives false; other cells keep the text.
                        cell.Value = cell.Value is bool ? (object)(pair[1] == "1") : pair[1];
                    }
                }
            }
            // With no pairs, the file is not written.
            if (args.Length > 2)
                config.WriteDtToXml(args[1], args[0], grid);
            return 0;
        }
    }
}
