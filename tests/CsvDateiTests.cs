/*
 * Checks CsvDatei against real files in a temporary folder: loading into a ListView and a
 * DataGridView, and saving both back out. Each test writes its input with Datei in a chosen
 * encoding, calls CsvDatei, and compares the filled controls, or the lines read back with
 * File.ReadAllLines. The test that saves through a dialog answers that modal dialog from a
 * WinForms timer, which ticks inside the dialog's own message loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Briromex.Excel;
using Xunit;

namespace Tests
{
    public class CsvDateiTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits and no hyphens, so each test instance (xUnit makes a
        /// new one per test) works in its own folder; Dispose removes the folder with all its
        /// files.
        /// </summary>
        private readonly string strOrdner = Path.Combine(Path.GetTempPath(), "csv" + Guid.NewGuid().ToString("N"));
        private readonly CsvDatei csv = new CsvDatei();

        public CsvDateiTests()
        {
            Directory.CreateDirectory(strOrdner);
        }

        public void Dispose()
        {
            Directory.Delete(strOrdner, true);
        }

        private string Datei(string strName, string strInhalt, Encoding encoding)
        {
            string strPfad = Path.Combine(strOrdner, strName);
            File.WriteAllText(strPfad, strInhalt, encoding);
            return strPfad;
        }

        private static ListView Liste()
        {
            var lv = new ListView();
            lv.Columns.Add("Nr");
            lv.Columns.Add("Name");
            lv.Items.Add("1").SubItems.Add("Lüfter");
            lv.Items.Add("2").SubItems.Add("Motor");
            return lv;
        }

        [Fact]
        public void ListviewReadsHeaderItemsAndTrimsQuotesInCodePage437()
        {
            // The first two lines are quoted as a whole and still split into three fields, so the
            // quotes are expected to be trimmed from the line before splitting. The empty middle
            // field of line three must stay an empty subitem, and the umlauts survive only if the
            // file is read in code page 437.
            string strPfad = Datei("k.csv", "\"Nr;Name;Ort\"\r\n\"1;Müller;Köln\"\r\n2;;Straße\r\n", Encoding.GetEncoding(437));
            var lv = new ListView();
            csv.GetCsvFileInListview(strPfad, ";", lv, true);

            Assert.Equal(new[] { "Nr", "Name", "Ort" }, lv.Columns.Cast<ColumnHeader>().Select(c => c.Text));
            Assert.Equal(2, lv.Items.Count);
            Assert.Equal(new[] { "1", "Müller", "Köln" }, lv.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Assert.Equal(new[] { "2", "", "Straße" }, lv.Items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
        }

        [Fact]
        public void DataGridviewGetsHeaderTextsAndCells()
        {
            // Line three is quoted as a whole, so it is expected to give three cells, not one cell
            // that contains commas.
            string strPfad = Datei("g.csv", "A,B,C\n1,2,3\n\"4,5,6\"\n", new UTF8Encoding(false));
            // With AllowUserToAddRows left on, the grid would keep an empty new row and RowCount
            // would be one higher.
            var dgv = new DataGridView { AllowUserToAddRows = false, ColumnCount = 3 };
            csv.GetCsvFileInDataGridview(strPfad, ",", dgv, true, false);

            Assert.Equal(new[] { "A", "B", "C" }, dgv.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            Assert.Equal(2, dgv.RowCount);
            Assert.Equal(new object[] { "1", "2", "3" }, dgv.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
            Assert.Equal(new object[] { "4", "5", "6" }, dgv.Rows[1].Cells.Cast<DataGridViewCell>().Select(c => c.Value));

            // without a header line the first line is a row and the header texts stay
            csv.GetCsvFileInDataGridview(strPfad, ",", dgv, false, false);
            Assert.Equal(new[] { "A", "B", "C" }, dgv.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            Assert.Equal(new object[] { "A", "B", "C" }, dgv.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
            // The file has three lines; a count of 3 rather than 2 + 3 = 5 shows the rows from the
            // earlier call are expected to be cleared before loading.
            Assert.Equal(3, dgv.RowCount);

            csv.GetCsvFileInDataGridview(Datei("h.csv", "X,Y,Z\n", new UTF8Encoding(false)), ",", dgv, true, false);
            Assert.Equal(new[] { "X", "Y", "Z" }, dgv.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            Assert.Equal(0, dgv.RowCount);
        }

        [Fact]
        public void ListviewIsSavedWithAndWithoutTextQuotes()
        {
            string strPfad = Path.Combine(strOrdner, "l.csv");
            csv.ListviewInCsvDateiSpeichern(Liste(), strPfad, ";", false, false);
            Assert.Equal(new[] { "Nr;Name", "1;Lüfter", "2;Motor" }, File.ReadAllLines(strPfad));

            csv.ListviewInCsvDateiSpeichern(Liste(), strPfad, ";", true, false);
            Assert.Equal(new[] { "\"Nr\";\"Name\"", "\"1\";\"Lüfter\"", "\"2\";\"Motor\"" }, File.ReadAllLines(strPfad));
        }

        [Fact]
        public void ListviewIsSavedThroughTheSaveFileDialog()
        {
            string strPfad = Path.Combine(strOrdner, "d.csv");
            // The save call below blocks in its dialog. The timer polls every 300 ms, finds the
            // dialog by its title in Application.OpenForms and stops itself so it acts once. It
            // then types the path into the editable combo box and clicks Save. This relies on the
            // dialog being a Form with ordinary child controls.
            using (var timer = new Timer { Interval = 300 })
            {
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Liste speichern");
                    if (dialog == null) return;
                    timer.Stop();
                    Alle(dialog).OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = strPfad;
                    Alle(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
                };
                timer.Start();
                csv.ListviewInCsvDateiSpeichern(Liste(), "Messwerte", "Liste speichern", ";", true, false);
            }

            // Unlike the overload that takes a path, this one is expected to write the heading
            // text and an empty line first, and to end each record with the separator.
            Assert.Equal(new[] { "Messwerte", "", "\"Nr\";\"Name\";", "\"1\";\"Lüfter\";", "\"2\";\"Motor\";" }, File.ReadAllLines(strPfad));
        }

        /// <summary>
        /// Depth-first: each control comes before its own children, so controls nested inside
        /// panels of the dialog are found too.
        /// </summary>
        private static Control[] Alle(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Alle(c))).ToArray();
        }

        [Fact]
        public void DataGridViewCellWithoutValueGivesAnEmptyField()
        {
            var dgv = new DataGridView { AllowUserToAddRows = false, ColumnCount = 3 };
            dgv.Columns[0].HeaderText = "A";
            dgv.Columns[1].HeaderText = "B";
            dgv.Columns[2].HeaderText = "C";
            dgv.Rows.Add("1", null, "3");
            string strPfad = Path.Combine(strOrdner, "v.csv");

            csv.DataGridViewInCsvDateiSpeichern(dgv, strPfad, ";", false, false);
            Assert.Equal(new[] { "A;B;C", "1;;3" }, File.ReadAllLines(strPfad));

            csv.DataGridViewInCsvDateiSpeichern(dgv, strPfad, ";", true, false);
            Assert.Equal(new[] { "\"A\";\"B\";\"C\"", "\"1\";\"\";\"3\"" }, File.ReadAllLines(strPfad));
        }

        [Fact]
        public void EmptyTablesWriteNoFile()
        {
            // No timer runs here, so the dialog overload must return without showing its dialog,
            // or the test would block.
            string strPfad = Path.Combine(strOrdner, "leer.csv");
            var lv = new ListView();
            lv.Columns.Add("Nr");
            csv.ListviewInCsvDateiSpeichern(lv, strPfad, ";", false, false);
            csv.ListviewInCsvDateiSpeichern(lv, "Kopf", "Titel", ";", false, false);
            csv.DataGridViewInCsvDateiSpeichern(new DataGridView { AllowUserToAddRows = false, ColumnCount = 1 }, strPfad, ";", false, false);
            Assert.False(File.Exists(strPfad));
        }
    }
}
