/*
 * Turns one year's account data into string rows for a semicolon-separated export. The first row
 * is always a fixed 20-column header, followed by one row per AccountRow. The date and all amounts
 * are formatted with the German culture, so amounts come out with a comma as the decimal separator
 * and three decimals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using KBCsv;
using ReadoutCostCenterData;

namespace CsvExport
{
    class AccountRowExporter
    {
        public List<string[]> BuildOutputRows(YearData yearData)
        {
            List<string[]> rows = new List<string[]>();
            string[] header = "ID_0501_KontengruppeJahr_PK;NAME;ID_VK;ID_0500_Kontengruppe_FK;JAHR;DATUM;GESAMTSALDO;SALDO_EHEMALIGE_KONTEN;HmSaldo_01;HmSaldo_02;HmSaldo_03;HmSaldo_04;HmSaldo_05;HmSaldo_06;HmSaldo_07;HmSaldo_08;HmSaldo_09;HmSaldo_10;HmSaldo_11;HmSaldo_12"
                .Split(new char[] { ';' });
            rows.Add(header);

            // With no accounts, the result holds only the header row and the end-of-month date is
            // never built.
            if (yearData.AccountData.Count == 0)
            {
                return rows;
            }

            CultureInfo ci = CultureInfo.CreateSpecificCulture("de-DE");
            string year = yearData.Year.ToString();
            // This is the last day of the last closed month: for example, Year 2024 with
            // LastClosedMonth 2 gives 2024-02-29. A month outside 1 to 12 makes the DateTime
            // constructor throw.
            DateTime date = new DateTime(yearData.Year, yearData.LastClosedMonth, DateTime.DaysInMonth(yearData.Year, yearData.LastClosedMonth));
            string end_of_month = date.ToString("yyyy-MM-dd", ci);
            foreach (AccountRow ar in yearData.AccountData)
            {
                string[] line = new string[header.Length];
                line[0] = ar.Id;
                line[1] = ar.Name;
                line[2] = "";
                // A null or empty ClientNumber leaves column 3 null rather than an empty string.
                if (!string.IsNullOrEmpty(ar.ClientNumber))
                {
                    line[3] = ar.ClientNumber;
                }

                line[4] = year;
                line[5] = end_of_month;
                line[6] = ar.YearSum.ToString("0.000", ci);
                line[7] = ar.OpeningBalance.ToString("0.000", ci);
                // Twelve monthly values fill columns 8 to 19, under the HmSaldo_01 to HmSaldo_12
                // headers.
                for (int j = 0; j < ar.MonthlyValues.Length; j++)
                {
                    line[8 + j] = ar.MonthlyValues[j].ToString("0.000", ci);
                }
                rows.Add(line);
            }

            return rows;
        }
    }
}
