/*
 * These tests check how posting files become TrialBallanceAccount records. The header line chooses
 * between the long "Kontonummer" layout and the short "Konto-Nr." layout. Months are counted from
 * the start of the fiscal year, and accounts longer than MaxKontonummerstellen are skipped.
 * Malformed files raise German errors, and amounts are parsed in German format. Read gives each
 * call its own subfolder named by a GUID, so several calls in one test never share a
 * Hierarchie.hif.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CsvImport;
using ReadoutCostCenterData;
using Xunit;

namespace CostCenterReadout.Tests
{
    public class TrialBalanceTests : TempFolderTest
    {
        private List<TrialBallanceAccount> Read(string settings, params string[] lines)
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            WriteFile(folder, "Hierarchie.hif", Hif("<MaxKontonummerstellen>4</MaxKontonummerstellen>" + settings));
            string postings = WriteFile(folder, "buchungen.csv", lines);
            return ReadoutProcessor.ReadTrialBalance(ReadoutProcessor.ReadCompanySettings(folder), postings);
        }

        [Fact]
        public void ShortLayoutTakesThePerformanceDate()
        {
            // With User_Performance_Date set, the second date 03.11.2023 is used, giving month 11
            // of 2023. Debit 0,00 and credit 10,50 give a balance of -10.5. The cost unit 200
            // comes after an empty field.
            TrialBallanceAccount account = Read("<User_Performance_Date>1</User_Performance_Date>",
                "Konto-Nr.", "4400;15.01.2024;03.11.2023;1;Miete;0,00;10,50;;200;").Single();

            Assert.Equal(new object[] { "4400", 11, 2023, -10.5, "Miete", "200" },
                new object[] { account.Account, account.Month, account.Year, account.Balance, account.PostingText, account.CostUnit });
        }

        [Fact]
        public void MonthsFollowTheFiscalYearAndLongAccountsAreSkipped()
        {
            // The fiscal year begins in April: April 2024 gives month 1, May gives 2 and March
            // 2025 gives 12. Account 12345 has five digits, one more than the limit of 4, so only
            // three records remain.
            List<TrialBallanceAccount> shifted = Read("<BeginnGeschaeftsjahr>4</BeginnGeschaeftsjahr>",
                "Kontonummer",
                "4400;15.04.2024;1;April;1,00;0,00;100;",
                "4400;15.05.2024;2;Mai;1,00;0,00;100;",
                "12345;15.05.2024;3;zu lang;1,00;0,00;100;",
                "4400;15.03.2025;4;März;1,00;0,00;100;");
            List<TrialBallanceAccount> calendar = Read("",
                "Kontonummer",
                "4400;15.01.2024;1;Januar;1,00;0,00;100;",
                "4400;15.12.2024;2;Dezember;1,00;0,00;100;");

            Assert.Equal(new[] { 1, 2, 12 }, shifted.Select(a => a.Month));
            Assert.Equal(new[] { 1, 12 }, calendar.Select(a => a.Month));
        }

        [Fact]
        public void BadPostingFilesAreReported()
        {
            // The header line must be the bare word; "Kontonummer;Datum" is rejected.
            Assert.Equal("Datei zur Kostenstellenauswertung muss mit 'Kontonummer' bzw. 'Konto-Nr' beginnen!",
                Assert.Throws<Exception>(() => Read("", "Kontonummer;Datum", "4400;15.01.2024;1;x;1,00;0,00;100;")).Message);
            Assert.Equal("Ungültige Anzahl an Feldern in Zeile 2 in der SuSa-Datei!",
                Assert.Throws<Exception>(() => Read("", "Kontonummer", "4400;15.01.2024;1;x;1,00;0,00;100")).Message);
            // A month written as "Jan" does not match the dd.MM.yyyy date.
            Assert.Equal("Ungültiges Datum in Zeile 2!",
                Assert.Throws<Exception>(() => Read("", "Kontonummer", "4400;15.Jan.2024;1;x;1,00;0,00;100;")).Message);

            string missing = Path.Combine(Root, "fehlt.csv");
            List<string[]> rows;
            // A missing file makes CsvFileReader throw an Exception whose message contains the
            // path.
            Assert.Contains(missing, Assert.Throws<Exception>(() => new CsvFileReader().ReadFile(missing, out rows)).Message);
        }

        [Fact]
        public void AmountsAreParsedInGermanFormat()
        {
            // The dot separates thousands and the comma marks decimals, so "1.234,56" becomes
            // 1234.56.
            Assert.Equal(1234.56, ReadoutProcessor.ParseAmount("1.234,56"));
            // Text that cannot be parsed gives 0.0 instead of throwing.
            Assert.Equal(0.0, ReadoutProcessor.ParseAmount("keine Zahl"));
        }
    }
}
