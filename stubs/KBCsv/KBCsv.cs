// Stand-in for the KBCsv package, which no registry here serves: only the members that
// CostCenterReadout calls, handing the CSV work on to CsvHelper.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;

namespace KBCsv
{
    public class CsvReader : IDisposable
    {
        private readonly StreamReader reader;
        private CsvParser parser;
        private string[] next;

        public CsvReader(Stream stream, Encoding encoding)
        {
            reader = new StreamReader(stream, encoding);
            ValueSeparator = ',';
            ValueDelimiter = '"';
        }

        public char ValueSeparator { get; set; }

        public char ValueDelimiter { get; set; }

        public bool HasMoreRecords
        {
            get
            {
                if (next == null && Parser.Read())
                {
                    next = Parser.Record;
                }
                return next != null;
            }
        }

        /// <summary>
        /// The next record's values, or null when none is left.
        /// </summary>
        public string[] ReadDataRecord()
        {
            string[] record = HasMoreRecords ? next : null;
            next = null;
            return record;
        }

        // Made on first use, as the separator and delimiter are set after construction.
        private CsvParser Parser
        {
            get
            {
                if (parser == null)
                {
                    parser = new CsvParser(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        Delimiter = ValueSeparator.ToString(),
                        Quote = ValueDelimiter
                    });
                }
                return parser;
            }
        }

        public void Dispose()
        {
            if (parser != null)
            {
                parser.Dispose();
            }
            reader.Dispose();
        }
    }

    public class CsvWriter : IDisposable
    {
        private readonly StreamWriter writer;
        private CsvHelper.CsvWriter csv;

        public CsvWriter(Stream stream, Encoding encoding)
        {
            writer = new StreamWriter(stream, encoding);
            ValueSeparator = ',';
            ValueDelimiter = '"';
        }

        public char ValueSeparator { get; set; }

        public char? ValueDelimiter { get; set; }

        public void WriteRecord(string[] values)
        {
            if (csv == null)
            {
                csv = new CsvHelper.CsvWriter(writer, new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = ValueSeparator.ToString(),
                    Quote = ValueDelimiter.GetValueOrDefault('"')
                });
            }
            foreach (string value in values)
            {
                csv.WriteField(value ?? "");
            }
            csv.NextRecord();
        }

        public void Dispose()
        {
            if (csv != null)
            {
                csv.Dispose();
            }
            writer.Dispose();
        }
    }
}
