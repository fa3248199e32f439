namespace Briromex.Excel
{
    using System;
    using System.Data;
    using System.Data.OleDb;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Loads delimited text files into ListView or DataGridView controls and writes their contents
    /// back as delimited files.
    /// </summary>
    internal class CsvDatei
    {
        // Dataset in Listview
        private void FillDatasetInListView(DataSet DS, ListView lv)
        {
            var intCols = 0;

            // Only the first table is shown. A DataSet without tables makes this index throw.
            DataTable dt = DS.Tables[0];

            // Get the column count of the column in the datatable.
            intCols = dt.Columns.Count;

            // set the basics of the columns.
            
            lv.Clear();
            lv.GridLines = true;
            lv.View = View.Details;
            lv.FullRowSelect = true;
           
            //  remove all stuff inside
            lv.Columns.Clear();
            lv.Items.Clear();

            // render all Columns
            for (int i = 0; i < intCols; i++)
            {
                lv.Columns.Add(dt.Columns[i].ToString());
            }

            foreach (DataRow dr in dt.Rows)
            {
                var items = new string[intCols];
                object[] objectArray = dr.ItemArray;

                // Copy Objects in Items
                for (int j = 0; j < intCols; j++)
                {
                    // DBNull.Value.ToString() gives an empty string, so null cells show as blank.
                    items[j] = objectArray[j].ToString();
                }

                var lvi = new ListViewItem(items);
                lv.Items.Add(lvi);
            }

            // Spaltenbreite automatisch anpassen.
            lv.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }

        // Datenset von CSV-Datei holen (Jet-Driver)
        public DataSet GetCsvFileInDataset(string strFilename)
        {
            var DS = new DataSet();
            // The Jet text driver treats the folder as the database and each file in it as a
            // table, so the path is split into Data Source and table name.
            string strPath = Path.GetDirectoryName(strFilename);
            string strFile = Path.GetFileName(strFilename);

            // Open text file as database.

            var conn = new OleDbConnection(
                "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + strPath + ";Extended Properties=Text;");

            // A ']' in the file name would end the bracketed table name early, so it is stripped.
            var comd = new OleDbCommand("SELECT * FROM [" + strFile.Replace("]", string.Empty) + "]", conn);
            var da = new OleDbDataAdapter(comd);
            conn.Open();
            try
            {
                // Fill adds one table to DS, which FillDatasetInListView later reads as Tables[0].
                da.Fill(DS);
            }
            finally
            {
                conn.Close();
            }

            return DS;
        }

        // CSV-Datei in Listview holen (Jet-Driver)
        public void GetCsvFileInListview(string strFilename, ListView lv)
        {
            var DS = GetCsvFileInDataset(strFilename);
            this.FillDatasetInListView(DS, lv);
        }


        // Für kyocera und andere: Encoding437
        public void GetCsvFileInListview(
            string strFilename, string strTrennzeichen, ListView lv, bool bEncoding437)
        {
            // The first line gives the column headers and each further line one item. Fields are
            // split on strTrennzeichen as a whole string, not on each of its characters.
            string line;
            string[] subResult;

            StreamReader rdr;
            // Uses code page 437 when flagged. Otherwise it uses the StreamReader default, UTF-8
            // with byte order mark detection.
            if (bEncoding437)
            {
                rdr = new StreamReader(strFilename, Encoding.GetEncoding(437));
            }
            else
            {
                rdr = new StreamReader(strFilename);
            }

            try
            {
                // Lese Kopf-Zeile
                bool DoAddColumns = true;
                int intRowCounter = 0;
                // The file needs at least one line: on an empty file ReadLine returns null and Split
                // throws.
                line = rdr.ReadLine();
                // StringSplitOptions.None keeps empty fields, so "a;;b" split on ";" still gives three
                // fields and column positions stay aligned.
                subResult = line.Split(new[] { strTrennzeichen }, StringSplitOptions.None);

                // Bei Kyocera kommt ein " am Anfang. Deshalb entfernen
                if (subResult[0].StartsWith(@""""))
                {
                    // Only one quote at the very start of the line and one at its very end are
                    // removed. For example, "Name;Zahl" split on ";" gives "Name and Zahl", which are
                    // trimmed to Name and Zahl.
                    subResult[0] = subResult[0].Remove(0, 1);
                }

                // Bei Kyocera kommt ein " am Ende. Deshalb entfernen
                if (subResult[subResult.Count() - 1].EndsWith(@""""))
                {
                    subResult[subResult.Count() - 1] = subResult[subResult.Count() - 1].Remove(
                        subResult[subResult.Count() - 1].Length - 1, 1);
                }

                lv.Clear();
                lv.GridLines = true;
                lv.View = View.Details;
                lv.FullRowSelect = true;
            
                lv.Columns.Clear();
                lv.Items.Clear();

                // Solange noch nicht am Ende der Datei
                while (line != null)
                {
                    // Ist die erste Zeile --> Columns anlegen
                    if (DoAddColumns)
                    {
                        // Only the first pass creates columns; every later pass adds one item.
                        DoAddColumns = false;

                        // Render Columns
                        for (int i = 0; i < subResult.Count(); i++)
                        {
                            lv.Columns.Add(subResult[i]);
                        }

                        // Für den ersten DatenRow muss hier der Index wieder auf 0 gesetzt werden
                        intRowCounter = 0;
                    }
                    else
                    {
                        // add data rows (ab Row 2)

                        // Datenzeilen aufbauen
                        if (subResult.Count() > 0)
                        {
                            // Render first SubItems (Text)
                            lv.Items.Add(subResult[0]);
                        }
                        if (subResult.Count() > 1)
                        {
                            // Render other SubItems as SubItems
                            for (int i = 1; i < subResult.Count(); i++)
                            {
                                // intRowCounter was incremented when this line was read, so it is one
                                // ahead of the item index. Split always returns at least one element,
                                // so every data row adds exactly one item and intRowCounter - 1 is the
                                // item just added.
                                lv.Items[intRowCounter - 1].SubItems.Add(subResult[i]);
                            }
                        }
                    }

                    //  Lese nächste Zeile (evtl. ist das dann NULL)
                    line = rdr.ReadLine();

                    if (line != null)
                    {
                        subResult = line.Split(new[] { strTrennzeichen }, StringSplitOptions.None);

                        // Bei Kyocera kommt ein " am Anfang. Deshalb entfernen
                        if (subResult[0].StartsWith(@""""))
                        {
                            subResult[0] = subResult[0].Remove(0, 1);
                        }

                        // Bei Kyocera kommt ein " am Ende. Deshalb entfernen
                        if (subResult[subResult.Count() - 1].EndsWith(@""""))
                        {
                            subResult[subResult.Count() - 1] = subResult[subResult.Count() - 1].Remove(
                                subResult[subResult.Count() - 1].Length - 1, 1);
                        }

                        // Counts the lines read after the header, so the first data line gets 1.
                        intRowCounter++;
                    }
                }
            }
            finally
            {
                // Datei schließen
                rdr.Close();
            }

            lv.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }

        // Für kyocera und andere: Encoding437
        public void GetCsvFileInDataGridview(
            string strFilename, string strTrennzeichen, DataGridView dgv, bool bHeader, bool bEncoding437)
        {
            // The grid must already have at least as many columns as the widest line has fields.
            // Only header texts and cell values are set here, and Columns[i] or Cells[i] throw
            // otherwise.
            string line;
            string[] subResult;
            StreamReader rdr;

            if (bEncoding437)
            {
                rdr = new StreamReader(strFilename, Encoding.GetEncoding(437));
            }
            else
            {
                rdr = new StreamReader(strFilename);
            }

            try
            {
                // Lese Kopf-Zeile
                int intRowCounter = 0;
                // Only rows are cleared; the existing columns are kept and reused.
                dgv.Rows.Clear();

                line = rdr.ReadLine();
                subResult = line.Split(new[] { strTrennzeichen }, StringSplitOptions.None);

                // Bei Kyocera kommt ein " am Anfang. Deshalb entfernen
                if (subResult[0].StartsWith(@""""))
                {
                    subResult[0] = subResult[0].Remove(0, 1);
                }

                // Bei Kyocera kommt ein " am Ende. Deshalb entfernen
                if (subResult[subResult.Count() - 1].EndsWith(@""""))
                {
                    subResult[subResult.Count() - 1] = subResult[subResult.Count() - 1].Remove(
                        subResult[subResult.Count() - 1].Length - 1, 1);
                }

                // hole Kopfzeile (bereits oben geholt)
                // Without bHeader the first line is already the first data line and sets no header text.
                if (line != null && bHeader)
                {
                    // Render Columns
                    for (int i = 0; i < subResult.Count(); i++)
                    {
                        // Overwrites the header texts of existing columns. Columns beyond the field
                        // count keep their old text.
                        dgv.Columns[i].HeaderText = subResult[i];
                    }
                }

                // Hole Datenzeilen
                if (bHeader)
                {
                    line = rdr.ReadLine();
                }
                // A file with only a header line reaches here with line null: it splits as one empty
                // field, and the loop below adds no row.
                subResult = (line ?? string.Empty).Split(new[] { strTrennzeichen }, StringSplitOptions.None);

                // Bei Kyocera kommt ein " am Anfang. Deshalb entfernen
                if (subResult[0].StartsWith(@""""))
                {
                    subResult[0] = subResult[0].Remove(0, 1);
                }

                // Bei Kyocera kommt ein " am Ende. Deshalb entfernen
                if (subResult[subResult.Count() - 1].EndsWith(@""""))
                {
                    subResult[subResult.Count() - 1] = subResult[subResult.Count() - 1].Remove(
                        subResult[subResult.Count() - 1].Length - 1, 1);
                }

                // Solange noch nicht am Ende der Datei
                while (line != null)
                {
                    // Datenzeilen aufbauen
                    dgv.Rows.Add();
                    for (int i = 0; i < subResult.Count(); i++)
                    {
                        // Rows.Add() appends in file order, so intRowCounter is the index of the row
                        // just added. With AllowUserToAddRows set, the empty new row stays after it.
                        dgv.Rows[intRowCounter].Cells[i].Value = subResult[i];
                    }

                    //  Lese nächste Zeile (evtl. ist das dann NULL)
                    line = rdr.ReadLine();

                    if (line != null)
                    {
                        subResult = line.Split(new[] { strTrennzeichen }, StringSplitOptions.None);

                        // Bei Kyocera kommt ein " am Anfang. Deshalb entfernen
                        if (subResult[0].StartsWith(@""""))
                        {
                            subResult[0] = subResult[0].Remove(0, 1);
                        }

                        // Bei Kyocera kommt ein " am Ende. Deshalb entfernen
                        if (subResult[subResult.Count() - 1].EndsWith(@""""))
                        {
                            subResult[subResult.Count() - 1] = subResult[subResult.Count() - 1].Remove(
                                subResult[subResult.Count() - 1].Length - 1, 1);
                        }

                        intRowCounter++;
                    }
                }
            }
            finally
            {
                // Datei schließen
                rdr.Close();
            }

            // CheckBox-Spalte anlegen
            var dgvCkBx = new DataGridViewCheckBoxColumn();
            dgvCkBx.FlatStyle = FlatStyle.Standard;
            dgvCkBx.CellTemplate = new DataGridViewCheckBoxCell();

            dgv.AutoResizeColumns();
        }

        // Listview in CSV-Datei speichern (mit SaveFileDialog & Überschrift)
        public void ListviewInCsvDateiSpeichern(
            ListView lvDaten, string strCSV_Kopf, string strDialog_Kopf, string strCSV_Trennzeichen, bool bTexttrenner, 
            bool bMeldung)
        {
            string strData;

            int intRows = lvDaten.Items.Count;
            // Nothing is written when the ListView has no items. The message only appears when
            // bMeldung is true.
            if (intRows > 0)
            {
                int intCols;
                string strFilename;

                var dlgSave = new SaveFileDialog();

                // Dialog konfigurieren
                dlgSave.Title = strDialog_Kopf;
                dlgSave.DefaultExt = "csv";
                dlgSave.Filter = "csv-Datei|*.csv"; // Erstmal nur eine Datei
                dlgSave.FileName = string.Empty;
                DialogResult result = dlgSave.ShowDialog();

                // Cancelling the dialog writes nothing and shows no message.
                if (result == DialogResult.OK)
                {
                    strFilename = dlgSave.FileName;

                    // StreamWriter(string) replaces an existing file and writes UTF-8 without a
                    // byte order mark, whatever encoding the data was read with.
                    var sw = new StreamWriter(strFilename);

                    try
                    {
                        // Kopfzeile
                        strData = strCSV_Kopf;
                        // File layout: the caption strCSV_Kopf, an empty line, the header row, then
                        // one line per item.
                        sw.WriteLine(strData);

                        // Leerzeile einfügen
                        strData = string.Empty;
                        // strData is empty after this, so the header row starts from nothing.
                        sw.WriteLine(strData);

                        // Spaltenüberschriften setzen (+ Texttrenner " einmalig)
                        for (int column = 0; column < lvDaten.Columns.Count; column++)
                        {
                            // Mit oder ohne Texttrenner?
                            if (bTexttrenner)
                            {
                                // Mit Texttrenner (") 
                                strData += @"""" + lvDaten.Columns[column].Text + '"' + strCSV_Trennzeichen;
                            }
                            else
                            {
                                // Ohne Texttrenner
                                strData += lvDaten.Columns[column].Text + strCSV_Trennzeichen;
                            }
                        }

                        // Here the header row and the data rows below keep their trailing delimiter.
                        sw.WriteLine(strData);

                        intRows = lvDaten.Items.Count;
                        // The column count comes from the first item. Every item needs at least that
                        // many subitems or SubItems[column] throws, and extra subitems are not
                        // written.
                        intCols = lvDaten.Items[0].SubItems.Count;

                        // kopiere Listview-Daten in CSV (+ Texttrenner falls gewünscht)
                        string strTexttrenner = bTexttrenner ? @"""" : string.Empty;
                        for (int row = 0; row < intRows; row++)
                        {
                            // Hauptdaten übernehmen
                            strData = strTexttrenner + lvDaten.Items[row].Text + strTexttrenner + strCSV_Trennzeichen;

                            // Unterdaten übernehmen
                            for (int column = 1; column < intCols; column++)
                            {
                                strData += strTexttrenner + lvDaten.Items[row].SubItems[column].Text + strTexttrenner + strCSV_Trennzeichen;
                            }

                            sw.WriteLine(strData);
                        }
                    }
                    finally
                    {
                        sw.Close();
                    }

                    if (bMeldung)
                    {
                        MessageBox.Show("Datei gespeichert!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            else
            {
                if (bMeldung)
                {
                    MessageBox.Show("Kein Tabelleninhalt!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        // Listview in CSV-Datei speichern (mit Dateiname)
        public void ListviewInCsvDateiSpeichern(
            ListView lvDaten, string strFilename, string strCSV_Trennzeichen, bool bTexttrenner, bool bMeldung)
        {
            string strData;

            int intRows = lvDaten.Items.Count;
            if (intRows > 0)
            {
                int intCols;

                // Replaces strFilename. There is no caption or empty line; the header row comes
                // first.
                var sw = new StreamWriter(strFilename);

                try
                {
                    // Spaltenüberschriften setzen (+ Texttrenner " einmalig)
                    strData = string.Empty;
                    for (int column = 0; column < lvDaten.Columns.Count; column++)
                    {
                        // Mit oder ohne Texttrenner?
                        if (bTexttrenner)
                        {
                            // Mit Texttrenner (") 
                            strData += @"""" + lvDaten.Columns[column].Text + '"' + strCSV_Trennzeichen;
                        }
                        else
                        {
                            // Ohne Texttrenner
                            strData += lvDaten.Columns[column].Text + strCSV_Trennzeichen;
                        }
                    }
                    // Removes exactly one character, which is the whole trailing delimiter only when
                    // it is one character long: "a;b;" becomes "a;b". With no columns strData is empty
                    // and Remove throws.
                    strData = strData.Remove(strData.Length - 1);
                    sw.WriteLine(strData);

                    intRows = lvDaten.Items.Count;
                    // Taken from the first item, so each item needs at least that many subitems.
                    intCols = lvDaten.Items[0].SubItems.Count;

                    // kopiere Listview-Daten in CSV
                    for (int row = 0; row < intRows; row++)
                    {

                        // Hauptdaten übernehmen (+ Texttrenner falls gewünscht)
                        if (bTexttrenner)
                        {
                            // Mit Texttrenner (") 
                            strData = @"""" + lvDaten.Items[row].Text + '"' + strCSV_Trennzeichen;
                        }
                        else
                        {
                            // Ohne Texttrenner
                            strData = lvDaten.Items[row].Text + strCSV_Trennzeichen;
                        }

                        // Unterdaten übernehmen (+ Texttrenner falls gewünscht)
                        for (int column = 1; column < intCols; column++)
                        {
                            // Mit oder ohne Texttrenner?
                            if (bTexttrenner)
                            {
                                // Mit Texttrenner (") 
                                strData += '"' + lvDaten.Items[row].SubItems[column].Text + '"' + strCSV_Trennzeichen;
                            }
                            else
                            {
                                // Ohne Texttrenner
                                strData += lvDaten.Items[row].SubItems[column].Text + strCSV_Trennzeichen;
                            }
                        }

                        // Same one-character trim as for the header row.
                        strData = strData.Remove(strData.Length - 1);
                        sw.WriteLine(strData);
                    }
                }
                finally
                {
                    sw.Close();
                }

                if (bMeldung)
                {
                    MessageBox.Show("Datei gespeichert!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                if (bMeldung)
                {
                    MessageBox.Show("Kein Tabelleninhalt!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        // DataGridView in CSV-Datei speichern (mit Dateiname)
        public void DataGridViewInCsvDateiSpeichern(
            DataGridView dgvDaten, string strFilename, string strCSV_Trennzeichen, bool bTexttrenner, bool bMeldung)
        {
            string strData;

            int intRows = dgvDaten.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow);
            // With AllowUserToAddRows set, RowCount includes the empty new row, which is not counted
            // here: it is not written, and a grid without data rows writes no file.
            if (intRows > 0)
            {
                int intCols;

                var sw = new StreamWriter(strFilename);

                // Spaltenüberschriften setzen (+ Texttrenner " einmalig)
                strData = string.Empty;
                // Every column is written, including hidden ones.
                for (int column = 0; column < dgvDaten.Columns.Count; column++)
                {
                    // Mit oder ohne Texttrenner?
                    if (bTexttrenner)
                    {
                        // Mit Texttrenner (") 
                        strData += '"' + dgvDaten.Columns[column].HeaderText + '"' + strCSV_Trennzeichen;
                    }
                    else
                    {
                        // Ohne Texttrenner
                        strData += dgvDaten.Columns[column].HeaderText + strCSV_Trennzeichen;
                    }
                }
                strData = strData.Remove(strData.Length - 1);
                sw.WriteLine(strData);

                intRows = dgvDaten.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow);
                intCols = dgvDaten.ColumnCount;

                // kopiere DataGridView-Daten in CSV
                for (int row = 0; row < intRows; row++)
                {
                    // Hauptdaten übernehmen (+ Texttrenner falls gewünscht)
                    strData = string.Empty;

                    for (int column = 0; column < intCols; column++)
                    {
                        // Mit oder ohne Texttrenner?
                        if (bTexttrenner)
                        {
                            // Mit Texttrenner (") 
                            try
                            {
                                // A cell whose Value is null throws here, and the catch writes an
                                // empty quoted field "" instead, so the field count stays the
                                // same.
                                strData += '"' + dgvDaten.Rows[row].Cells[column].Value.ToString() + '"' + strCSV_Trennzeichen;
                            }
                            catch
                            {
                                strData += @"""""" + strCSV_Trennzeichen;
                            }
                        }
                        else
                        {
                            // Ohne Texttrenner
                            try
                            {
                                strData += dgvDaten.Rows[row].Cells[column].Value.ToString() + strCSV_Trennzeichen;
                            }
                            catch
                            {
                                // For a null Value only the delimiter is added, which keeps the
                                // column count.
                                strData += strCSV_Trennzeichen;
                            }
                        }
                    }

                    // Trims the last delimiter character, as in the ListView overloads.
                    strData = strData.Remove(strData.Length - 1);
                    sw.WriteLine(strData);
                }

                sw.Close();

                if (bMeldung)
                {
                    MessageBox.Show("Datei gespeichert!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                if (bMeldung)
                {
                    MessageBox.Show("Kein Tabelleninhalt!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
    }
}
