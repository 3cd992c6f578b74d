/*
 * These tests check how ReadoutProcessor finds data sets, posting files and the trial-balance name
 * file in a temporary folder tree, and how it builds the progress message. SubfoldersOf points the
 * process working directory at the temp root, because GetSubfolderPaths takes no folder and is
 * expected to find Allg_Input_Temp below that directory. The first test sorts files by extension
 * and first line. The second checks the German errors for an empty data-set folder, a missing name
 * file and two name files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CostCenterReadout.Tests
{
    public class FindingTests : TempFolderTest
    {
        private List<string> SubfoldersOf(string workingFolder)
        {
            // The working directory is shared by the whole process, so the finally block puts it
            // back even when GetSubfolderPaths throws; otherwise later tests would run in the
            // wrong folder.
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = workingFolder;
            try
            {
                return ReadoutProcessor.GetSubfolderPaths();
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }

        [Fact]
        public void FindsDataSetsAndTheirFilesByFirstLine()
        {
            string folder = Path.Combine(Root, "Allg_Input_Temp", "A");
            // B stays empty but still counts as a data set, so two data sets are expected.
            Directory.CreateDirectory(Path.Combine(Root, "Allg_Input_Temp", "B"));
            string names = WriteFile(folder, "namen.txt", "EA;Kontobezeichnung");
            string postings = WriteFile(folder, "buchungen.csv", "Kontonummer");
            // A first line of "Konto-Nr." also marks a posting file, and .txt is accepted as well
            // as .csv.
            string shortPostings = WriteFile(folder, "kurz.txt", "Konto-Nr.");
            // A .csv file with another first line is left out.
            WriteFile(folder, "anderes.csv", "Datum;Betrag");
            // The right first line is not enough: the .xml extension excludes this file.
            WriteFile(folder, "buchungen.xml", "Kontonummer");

            List<string> dataSets = SubfoldersOf(Root);

            Assert.Equal(new[] { "A", "B" }, dataSets.Select(Path.GetFileName).OrderBy(n => n));
            // Both sides are sorted, so the order in which files are listed on disk does not
            // matter.
            Assert.Equal(new[] { postings, shortPostings }.OrderBy(p => p), ReadoutProcessor.FindAccountFiles(folder).OrderBy(p => p));
            Assert.Equal(names, ReadoutProcessor.FindTrialBalanceFile(folder));
            // Data set 1 of 2 and file 2 of the three-entry list show up as "1 von 2" and "2 von
            // 3", so the positions appear exactly as passed.
            Assert.Equal("Datensatz A (1 von 2)\nDatei 2 von 3",
                ReadoutProcessor.BuildProgressMessage(folder, 1, dataSets, 2, new List<string> { "x", "y", "z" }));
        }

        [Fact]
        public void MissingDataSetsAndNameFilesAreReported()
        {
            Directory.CreateDirectory(Path.Combine(Root, "Allg_Input_Temp"));
            // Allg_Input_Temp exists but has no subfolder; only the start of the message is
            // checked.
            Exception noDataSet = Assert.Throws<Exception>(() => SubfoldersOf(Root));
            Assert.StartsWith("Keine Datensätze vorhanden.", noDataSet.Message);

            string folder = Path.Combine(Root, "Allg_Input_Temp", "A");
            WriteFile(folder, "buchungen.csv", "Kontonummer");
            Assert.Equal("Im Ordner muss eine .txt oder .csv Datei, die mit 'EA' beginnt, vorhanden sein.",
                Assert.Throws<Exception>(() => ReadoutProcessor.FindTrialBalanceFile(folder)).Message);

            WriteFile(folder, "namen1.csv", "EA;Kontobezeichnung");
            WriteFile(folder, "namen2.txt", "EA;Kontobezeichnung");
            // One .csv and one .txt that both start with EA still count as two name files.
            Assert.Equal("Es darf nur eine SuSa-Datei vorhanden sein.",
                Assert.Throws<Exception>(() => ReadoutProcessor.FindTrialBalanceFile(folder)).Message);
        }
    }
}
