/*
 * These tests run the whole readout on the example data set and check the semicolon CSV reports
 * that it writes into a folder named after the year: one per cost center, one per branch and a
 * grand total. Row checks the fixed header of a report and returns the fields of one account's
 * line. The second test checks that a SumInDebitCreditInput of 0 gives ReadoutMode.None and leaves
 * account names without their number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ReadoutCostCenterData;
using Xunit;

namespace CostCenterReadout.Tests
{
    public class ReadoutTests : TempFolderTest
    {
        private static string[] Row(string file, string account)
        {
            string[] lines = File.ReadAllLines(file);
            Assert.Equal("ID_0501_KontengruppeJahr_PK;NAME;ID_VK;ID_0500_Kontengruppe_FK;JAHR;DATUM;GESAMTSALDO;SALDO_EHEMALIGE_KONTEN;HmSaldo_01;HmSaldo_02;HmSaldo_03;HmSaldo_04;HmSaldo_05;HmSaldo_06;HmSaldo_07;HmSaldo_08;HmSaldo_09;HmSaldo_10;HmSaldo_11;HmSaldo_12", lines[0]);
            // Single fails when the account has no line or more than one line, so each report must
            // hold exactly one row per account.
            return lines.Single(line => line.StartsWith(account + ";")).Split(';');
        }

        [Fact]
        public void ReadsOutTheExampleIntoCostCenterBranchAndTotalFiles()
        {
            string folder = Path.Combine(Root, "Beispiel");
            Directory.CreateDirectory(folder);
            // The example files are copied from the test output folder, so the readout writes its
            // reports only into the temp folder.
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Beispiel")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }

            // Another program holding the posting file open for reading does not stop the readout.
            using (File.OpenRead(Path.Combine(folder, "Buchungen.csv")))
            {
                // The example folder must hold exactly one posting file, or Single throws.
                ReadoutProcessor.ProcessFolder(folder, ReadoutProcessor.FindAccountFiles(folder).Single());
            }

            string output = Path.Combine(folder, "2024");
            string[] administration = Row(Path.Combine(output, "Kostenstelle_Verwaltung_100__Sammelkonten_20xx.csv"), "4400");
            // The fields are account 4400 and its name with the number appended. They continue
            // with an empty ID_VK, then 100, year 2024 and the date 2024-02-29. The total is
            // -3000, made of -2000 in SALDO_EHEMALIGE_KONTEN, -1000 in January and 0 in February.
            // Amounts use a comma and three decimals.
            Assert.Equal(new[] { "4400", "Erlöse__4400__", "", "100", "2024", "2024-02-29", "-3000,000", "-2000,000", "-1000,000", "0,000" }, administration.Take(10));
            // Index 9 is HmSaldo_02, so the Vertrieb cost center adds -500 in February.
            Assert.Equal("-500,000", Row(Path.Combine(output, "Kostenstelle_Vertrieb_200__Sammelkonten_20xx.csv"), "4400")[9]);
            foreach (string total in new[] { "Niederlassung_Nord", "GESAMT_Beispiel" })
            {
                string[] row = Row(Path.Combine(output, total + "_Sammelkonten_20xx.csv"), "4400");
                // The branch and the grand total both add up the two cost centers: -3000 + -500 =
                // -3500 in total and -500 in February, while the other columns come from
                // Verwaltung.
                Assert.Equal(new[] { "-3500,000", "-2000,000", "-1000,000", "-500,000" }, row.Skip(6).Take(4));
            }

            // A second account file of the same year keeps the reports of the first.
            ReadoutProcessor.ProcessFolder(folder, WriteFile(folder, "Buchungen2.csv", "Kontonummer", "6300;20.03.2024;7;Miete;100,00;0,00;200;"));
            Assert.True(File.Exists(Path.Combine(output, "Kostenstelle_Verwaltung_100__Sammelkonten_20xx.csv")));
        }

        [Fact]
        public void NamesStayWithoutNumberWhenSumInDebitCreditInputIsZero()
        {
            string folder = Path.Combine(Root, "A");
            // MaxKontonummerstellen is present because ReadCompanySettings requires it.
            WriteFile(folder, "Hierarchie.hif", Hif("<MaxKontonummerstellen>4</MaxKontonummerstellen><SumInDebitCreditInput>0</SumInDebitCreditInput>"));
            string names = WriteFile(folder, "namen.csv", "EA;Kontobezeichnung", "4400;Erlöse");
            string postings = WriteFile(folder, "buchungen.csv", "Kontonummer", "4400;15.01.2024;1;Erlöse;0,00;10,00;100;");
            List<TrialBallanceAccount> accounts = ReadoutProcessor.ReadTrialBalance(ReadoutProcessor.ReadCompanySettings(folder), postings);

            ReadoutMode mode = ReadoutProcessor.ReadReportMode(folder);
            // The empty cost center list is enough here, because only the names are checked.
            List<AccountRow> rows = ReadoutProcessor.BuildAccountRows(accounts, new List<CostCenter>(), folder, names, mode);

            Assert.Equal(ReadoutMode.None, mode);
            // In the example run, the name of the same account carries "__4400__"; here it stays
            // bare.
            Assert.Equal("Erlöse", rows.Single().Name);
        }
    }
}
