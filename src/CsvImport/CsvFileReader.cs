using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using KBCsv;
using ReadoutCostCenterData;

namespace CsvImport
{
    /// <summary>
    /// Reads a semicolon-separated file into raw string rows, the first row being the header.
    /// </summary>
    class CsvFileReader
    {
        public bool ReadFile(string path, out List<string[]> rows)
        {
            rows = new List<string[]>();
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            try
            {
                // FileMode.Open throws if the file is missing; that is rewrapped with the path
                // below. Read access is enough, so read-only files and files open elsewhere work.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (CsvReader cr = new CsvReader(fs, Encoding.Default))
                {
                    cr.ValueSeparator = ';';
                    cr.ValueDelimiter = '"';
                    // The first record is taken before checking HasMoreRecords, so the header row
                    // always lands at index zero. An empty file has none.
                    string[] record = cr.ReadDataRecord()?.ToArray();
                    if (record != null)
                    {
                        rows.Add(record);
                    }
                    while (cr.HasMoreRecords)
                    {
                        record = cr.ReadDataRecord().ToArray();
                        rows.Add(record);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Die Datei " + path + "konnte nicht gelesen werde : " + ex.Message);
            }

            // Returns false only when not a single record was read; a lone header row counts as
            // success.
            return rows.Count > 0;
        }
    }
}
