/*
 * Checks how D_AppConfig copies IOValue attributes between an IO XML file and a DataGridView,
 * matching rows by ClientHandle. Each test writes the sample XML to a temp file, builds a grid
 * with ClientHandle, IOValue and IOName columns, runs the call, then reads the outcome back from
 * grid cells or, through Value, from the file.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ControllerDAL;
using Xunit;

namespace Tests
{
    public class AppConfigTests
    {
        /// <summary>
        /// Group Mixer holds three bool switches (values 1, empty and 2) and two untyped values
        /// (12.5 and empty), one for each case the read test asserts.
        /// </summary>
        private const string Xml = @"<IOConfig>
  <IOGroup Name=""Mixer"">
    <Address ClientHandle=""1"" IOValue=""1"" IOName=""Door"" Type=""bool"" />
    <Address ClientHandle=""2"" IOValue="""" IOName=""Ram"" Type=""bool"" />
    <Address ClientHandle=""3"" IOValue=""2"" IOName=""Lid"" Type=""bool"" />
    <Address ClientHandle=""4"" IOValue=""12.5"" IOName=""Temp"" />
    <Address ClientHandle=""5"" IOValue="""" IOName=""Speed"" />
  </IOGroup>
</IOConfig>";

        private readonly D_AppConfig config = new D_AppConfig("Data Source=127.0.0.1");

        private static DataGridView Grid(params string[] handles)
        {
            // Turning off AllowUserToAddRows keeps the blank new row out, so Rows holds only the
            // given handles.
            var grid = new DataGridView { AllowUserToAddRows = false };
            grid.Columns.Add("ClientHandle", "ClientHandle");
            grid.Columns.Add("IOValue", "IOValue");
            grid.Columns.Add("IOName", "IOName");
            foreach (string handle in handles)
                grid.Rows.Add(handle, null, "IO" + handle);
            return grid;
        }

        private static string WriteXml()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Xml);
            return path;
        }

        private static string Value(string path, string handle)
        {
            var xml = new XmlDocument();
            xml.Load(path);
            // XPath lookup by ClientHandle; null when no Address carries that handle.
            var node = xml.SelectSingleNode("//Address[@ClientHandle='" + handle + "']");
            return node == null ? null : node.Attributes["IOValue"].Value;
        }

        [Fact]
        public void ReadFillsSwitchesAsBoolsAndOtherValuesAsText()
        {
            string path = WriteXml();
            var grid = Grid("1", "2", "3", "4", "5");
            config.ReadXmlTodgv("Mixer", path, grid);
            // Switch value 1 reads as true, while 2 and empty read as false; untyped 12.5 stays
            // text and empty becomes "0".
            Assert.Equal(new object[] { true, false, false, "12.5", "0" },
                new[] { 0, 1, 2, 3, 4 }.Select(i => grid.Rows[i].Cells["IOValue"].Value));

            // An unknown group leaves the grid as it was, shown by row 3 still holding 12.5.
            config.ReadXmlTodgv("Missing", path, grid);
            Assert.Equal("12.5", grid.Rows[3].Cells["IOValue"].Value);
            File.Delete(path);
        }

        [Fact]
        public void WriteStoresGridValuesAndAppendsUnknownHandles()
        {
            string path = WriteXml();
            // Handle "04" is expected to match ClientHandle 4, and handle 9 has no Address, so one
            // is expected to be added for it.
            var grid = Grid("1", "04", "9");
            grid.Rows[0].Cells["IOValue"].Value = false;
            grid.Rows[1].Cells["IOValue"].Value = "30";
            grid.Rows[2].Cells["IOValue"].Value = "7";
            config.WriteDtToXml("Mixer", path, grid);
            // A false switch is stored as "0", and handle 3, which is not in the grid, keeps its
            // 2.
            Assert.Equal("0", Value(path, "1"));
            Assert.Equal("30", Value(path, "4"));
            Assert.Equal("7", Value(path, "9"));
            Assert.Equal("2", Value(path, "3"));

            string before = File.ReadAllText(path);
            // Writing to an unknown group must leave the file unchanged, byte for byte.
            config.WriteDtToXml("Missing", path, grid);
            Assert.Equal(before, File.ReadAllText(path));
            File.Delete(path);
        }
    }
}
