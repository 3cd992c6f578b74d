/*
 * Reads accounting data sets, each a subfolder of the input folder, and writes semicolon-separated
 * monthly reports per cost center, per branch and for the whole data set. Main calls ProcessFolder
 * once for each account file of each data set. ProcessFolder finds the single trial balance (SuSa)
 * file and reads cost centers, branches, company settings and the report mode from Hierarchie.hif.
 * It then parses the account file into postings keyed by fiscal month, and BuildAccountRows folds
 * them into one AccountRow per account and cost unit. The branch and whole-set reports sum those
 * rows by account number, and every report lands in a year subfolder that PrepareOutputFolder
 * empties only once per run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using ReadoutCostCenterData;
using CsvImport;
using KBCsv;

namespace CostCenterReadout
{
    partial class ReadoutProcessor
    {
        /// <summary>
        /// Culture that ApplyCulture installs, so string formatting and culture-sensitive
        /// comparisons such as StartsWith follow German rules.
        /// </summary>
        private static readonly CultureInfo GermanCulture = new CultureInfo("de-DE");

        /// <summary>
        /// A .csv or .txt file whose first line starts with this is taken as the SuSa file.
        /// ApplyAccountNames checks this prefix again before reading names from it.
        /// </summary>
        static readonly string TrialBalancePrefix = "EA";
        /// <summary>
        /// Long header of an account file; ReadTrialBalance requires the whole first row to be
        /// exactly this or the short header.
        /// </summary>
        static readonly string AccountNumberHeader = "Kontonummer";
        /// <summary>
        /// Relative path, resolved against the working directory; each subfolder is one data set.
        /// </summary>
        static readonly string InputFolder = "Allg_Input_Temp";
        /// <summary>
        /// Short header of an account file; it selects the layout with one column shifted and two
        /// extra fields per row.
        /// </summary>
        static readonly string AccountNumberShortHeader = "Konto-Nr.";



        /// <summary>
        /// Progress text set by BuildProgressMessage and printed by BuildAccountRows after each
        /// cost unit.
        /// </summary>
        public static string CurrentStatus { get; set; }

        // The year folders already emptied in this run.
        static readonly HashSet<string> PreparedOutputPaths = new HashSet<string>();

        /// <summary>
        /// Processes every data set folder and, inside it, every account file in turn. Errors of a
        /// single account file are reported by ProcessFolder, which continues with the next file,
        /// while errors thrown here end the whole run.
        /// </summary>
        static void Main(string[] args)
        {
            // Set before any parsing so that the default culture of all later work on this thread
            // is German.
            ApplyCulture();
            try
            {
                // Throws when the input folder has no subfolders; the catch below reports this and
                // ends the run.
                List<string> folders = GetSubfolderPaths();
                int folderIndex = 0;
                foreach (string folder in folders)
                {
                    folderIndex++;
                    // Throws when a data set has no account file. Because this happens outside
                    // ProcessFolder, the outer catch stops all remaining data sets too.
                    List<string> accountFiles = FindAccountFiles(folder);
                    int fileIndex = 0;
                    foreach (string accountFile in accountFiles)
                    {
                        fileIndex++;
                        // Stored so that BuildAccountRows can show which data set and file the
                        // cost unit count belongs to.
                        CurrentStatus = BuildProgressMessage(folder, folderIndex, folders, fileIndex, accountFiles);
                        // ProcessFolder runs once per account file. Files of the same name from
                        // one account file are replaced by those of the next, and the year folder
                        // is cleared only the first time in a run.
                        ProcessFolder(folder, accountFile);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for setup errors and missing account files; the program waits for a key
                // and then exits.
                Console.Clear();
                Console.WriteLine(
                    "Es ist ein Problem aufgetreten, das Programm konnte nicht erfolgreich ausgeführt werden.\n"
                    + "Ursache: ");
                Console.WriteLine(ex.Message);
                Console.WriteLine("\n\nDrücken sie eine Taste um fortzufahren!");
                Console.ReadKey();
            }

        }



        /// <summary>
        /// Runs the full pipeline for one account file. Settings must be read before parsing, and
        /// the year folder must be prepared before BuildAccountRows, because that method already
        /// writes per-cost-center files into it. Any exception skips only this account file.
        /// </summary>
        public static void ProcessFolder(string folder, string accountFile)
        {
            try
            {
                // Throws unless exactly one SuSa file exists in the folder; its path is later used
                // only to look up account names.
                string susaPath = FindTrialBalanceFile(folder); //SuSa Datei
                List<ReadoutCostCenterData.CostCenter> costCenters = ReadCostCenters(folder); //Kostenstellen
                List<ReadoutCostCenterData.Branch> branches = ReadBranches(folder); //Branches
                // MaxAccountLength, the performance-date switch and the fiscal start month from
                // the settings all shape how each row of the account file is parsed.
                List<ReadoutCostCenterData.TrialBallanceAccount> susaAccounts = ReadTrialBalance(ReadCompanySettings(folder), accountFile); //SuSa Accounts
                // Throws if no row survived parsing, since Min has no value on an empty sequence;
                // the catch below then skips this file.
                int earliestYear = GetEarliestYear(susaAccounts);
                // Every later write uses a year equal to this minimum, so all reports of this
                // account file go to the folder prepared here.
                PrepareOutputFolder(folder, earliestYear);
                ReadoutMode mode = ReadReportMode(folder);
                // Also writes one report per cost unit that appears in the hierarchy, so those
                // files exist before the branch and whole-set reports.
                List<ReadoutCostCenterData.AccountRow> accountRows = BuildAccountRows(susaAccounts, costCenters, folder, susaPath, mode);
                // BuildAccountRows already named its rows, and applying names again gives the same
                // result because names always come fresh from the SuSa file.
                ApplyAccountNames(
                    ref accountRows, // Accounts
                    susaPath,        //SuSa Datei
                    mode             //Soll/Habenregelung
                    );

                // Year becomes the smallest AccountingYear of the rows, which equals the earliest
                // posting year passed to PrepareOutputFolder.
                ReadoutCostCenterData.YearData yearData = BuildYearData(accountRows);
                WriteYearCsv(yearData, "GESAMT_" + GetFolderName(folder), folder, yearData.Year);
                // Each branch report sums the rows of that branch's cost centers by account
                // number.
                WriteBranchReports(branches, accountRows, folder, yearData.Year);
                // Sums the rows of all cost units by account number into the whole-set report.
                WriteAllAccountsReport(accountRows, folder, yearData.Year);
            }
            catch (Exception ex)
            {
                // Only this account file is skipped; Main moves on to the next file or data set
                // after a key press.
                Console.Clear();
                Console.WriteLine("Fehler bei Datensatz " + GetFolderName(folder));
                Console.WriteLine("Dieser wird übersprungen, die anderen Datensätze werden trotzdem verarbeitet.\n\nUrspruch des Fehlers:\n");
                Console.WriteLine(ex.Message);
                Console.WriteLine("\n\nDrücken sie eine Taste um fortzufahren!");
                Console.ReadKey();
            }

        }

        /// <summary>
        /// Builds the progress text for the current data set and file and stores it as the current status.
        /// </summary>
        public static string BuildProgressMessage(string folder, int folderIndex, List<string> folders, int fileIndex, List<string> files)
        {
            // For the second of five data sets named A and its first of three files, this gives
            // "Datensatz A (2 von 5)" and "Datei 1 von 3" on two lines.
            string message = string.Format("Datensatz {0} ({1} von {2})\n", GetFolderName(folder), folderIndex, folders.Count)
                + string.Format("Datei {0} von {1}", fileIndex, files.Count);
            CurrentStatus = message;
            return message;
        }

        /// <summary>
        /// Liefert den Namen des Ordners.
        /// </summary>
        /// <returns></returns>
        static string GetFolderName(string folder)
        {
            // Trimming a trailing separator first makes GetFileName return the last folder name,
            // so "C:\in\A\" yields "A" and not an empty result.
            return Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar));
        }



        /// <summary>
        /// returns list of all directories in the input folder
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSubfolderPaths()
        {
            List<string> paths = new List<string>();
            // Any error from a missing input folder comes from GetDirectories below and is
            // reported by Main.
            DirectoryInfo inputDirectory = new DirectoryInfo(InputFolder);
            DirectoryInfo[] directories = inputDirectory.GetDirectories();
            foreach (DirectoryInfo directory in directories)
            {
                paths.Add(directory.FullName);
            }
            // An empty input folder is treated as a user error with its own message instead of a
            // silent no-op.
            if (paths.Count == 0)
            {
                throw new Exception("Keine Datensätze vorhanden.\nBitte Datensätze entsprechend der Namenskonvention in 'Allg_Input_Temp' einfügen.");
            }
            return paths;
        }

        /// <summary>
        /// returns a list of all .csv and .txt files in the folder whose first line starts with one of the given prefixes
        /// </summary>
        /// <returns></returns>
        public static List<string> FindMatchingFiles(string folder, string firstPrefix, string secondPrefix)
        {
            List<string> matches = new List<string>();
            DirectoryInfo directory = new DirectoryInfo(folder);
            string[] patterns =
            {
                "*.csv",
                "*.txt"
            };
            for (int p = 0; p < patterns.Length; p++)
            {
                foreach (FileInfo file in directory.GetFiles(patterns[p]))
                {
                    string firstLine;
                    // Opens the file by joining folder and name with a backslash, so the path only
                    // resolves with Windows separators.
                    using (StreamReader reader = new StreamReader(folder + "\\" + file.Name))
                    {
                        // ReadLine gives null for an empty file, which is turned into an empty
                        // line so StartsWith can be called.
                        firstLine = reader.ReadLine() ?? "";
                        if (firstLine.StartsWith(firstPrefix))
                        {
                            matches.Add(file.FullName);
                            // Skipping the second test keeps a file from being added twice when
                            // both prefixes match, as when FindTrialBalanceFile passes the same
                            // prefix for both.
                            continue;
                        }
                        if (firstLine.StartsWith(secondPrefix))
                        {
                            matches.Add(file.FullName);
                        }
                    }
                }
            }
            return matches;
        }

        /// <summary>
        /// returns the file starting with "EA"
        /// </summary>
        /// <returns></returns>
        public static string FindTrialBalanceFile(string folder)
        {
            // The same prefix is passed twice, so there is only one test per file.
            List<string> files = FindMatchingFiles(folder, TrialBalancePrefix, TrialBalancePrefix);
            if (files.Count == 0)
            {
                throw new Exception("Im Ordner muss eine .txt oder .csv Datei, die mit 'EA' beginnt, vorhanden sein.");
            }
            // More than one SuSa candidate is rejected rather than picking one, since names would
            // depend on file order.
            if (files.Count > 1)
            {
                throw new Exception("Es darf nur eine SuSa-Datei vorhanden sein.");
            }
            return files[0];
        }


        /// <summary>
        /// returns a list of the names of all text files starting with "Kontonummer" or "Konto-Nr."
        /// </summary>
        /// <returns></returns>
        public static List<string> FindAccountFiles(string folder)
        {
            // Returns every file with either header; Main processes each of them as a separate
            // account file.
            List<string> files = FindMatchingFiles(folder, AccountNumberHeader, AccountNumberShortHeader);
            if (files.Count == 0)
            {
                throw new Exception("Im Ordner muss eine .txt oder .csv Datei, die mit 'Kontonummer' oder'Konto-Nr.' beginnt, vorhanden sein.");
            }
            return files;
        }

        /// <summary>
        /// 
        /// Outputs earliest year from a given list of susaAccounts.
        /// 
        /// </summary>
        /// <param name="susaAccounts"></param>
        /// <returns></returns>
        public static int GetEarliestYear(List<ReadoutCostCenterData.TrialBallanceAccount> susaAccounts)
        {
            // Min throws InvalidOperationException on an empty list, so at least one parsed
            // posting is required.
            return susaAccounts.Min(account => account.Year);
        }

        /// <summary>
        /// 
        /// Builds the year data with earliest accounting year and latest closed month from a given list of accounts.
        /// 
        /// </summary>
        /// <param name="accounts"></param>
        /// <returns></returns>
        public static ReadoutCostCenterData.YearData BuildYearData(List<ReadoutCostCenterData.AccountRow> accounts)
        {
            ReadoutCostCenterData.YearData yearData = new ReadoutCostCenterData.YearData();
            yearData.AccountData = accounts;

            // With no rows, Year and LastClosedMonth keep the YearData defaults, and only the
            // output rows are built.
            if (accounts.Count > 0)
            {
                yearData.Year = accounts.Min(row => row.AccountingYear);
                yearData.LastClosedMonth = accounts.Max(row => row.LastClosedMonth);
            }
            CsvExport.AccountRowExporter exporter = new CsvExport.AccountRowExporter();
            // OutputData holds the string records that WriteYearCsv writes unchanged.
            yearData.OutputData = exporter.BuildOutputRows(yearData);
            return yearData;
        }

        /// <summary>
        /// Builds, per cost unit, one AccountRow for each account with monthly sums, and returns
        /// the rows of all cost units together. The SuSa path and mode are needed only to name the
        /// rows, and susaDirectory is where the per-cost-center reports are written. Cost units are
        /// handled one by one: rows are gathered in costUnitRows, named, copied to the result,
        /// written out and then cleared.
        /// </summary>
        public static List<ReadoutCostCenterData.AccountRow> BuildAccountRows(List<ReadoutCostCenterData.TrialBallanceAccount> susaAccounts, List<ReadoutCostCenterData.CostCenter> costCenters, string susaDirectory, string susaPath, ReadoutMode mode)
        //susaAccounts, costCenters, susaDirectory, susaPath, sumsInDebitCreditInput
        {
            // Holds only the current cost unit's rows; it is cleared at the end of each cost unit.
            List<ReadoutCostCenterData.AccountRow> costUnitRows = new List<ReadoutCostCenterData.AccountRow>();
            List<ReadoutCostCenterData.AccountRow> allRows = new List<ReadoutCostCenterData.AccountRow>(susaAccounts.Count);
            // Only cost units with at least one nonzero posting get rows. Distinct keeps the order
            // of first appearance, which is the order of the reports and of the progress count.
            List<string> costUnits = susaAccounts
                .Where(account => account.Balance != 0.0)
                .Select(account => account.CostUnit)
                .Distinct()
                .ToList();
            int processedCount = 0;
            // The highest fiscal month of any posting, zero balances included, is written as
            // LastClosedMonth of every row.
            int lastClosedMonth = susaAccounts.Max(account => account.Month);
            foreach (string costUnit in costUnits)
            {
                for (int month = 1; month < 13; month++)
                {
                    // The account list comes from the current cost unit's nonzero postings in
                    // this month.
                    IEnumerable<ReadoutCostCenterData.TrialBallanceAccount> monthAccounts = susaAccounts
                        .Where(susaAccount => susaAccount.Month == month && susaAccount.Balance != 0.0 && susaAccount.CostUnit == costUnit);
                    // The earliest calendar year over all postings, not only this cost unit, so
                    // every row of this file gets the same AccountingYear.
                    int accountingYear = susaAccounts.Min(account => account.Year);
                    // The account numbers are materialized into a list, so the filter runs once
                    // per month and cost unit.
                    using (IEnumerator<string> accountNumbers = monthAccounts
                        .Select(account => account.Account)
                        .Distinct().ToList()
                        .GetEnumerator())
                    {
                        while (accountNumbers.MoveNext())
                        {
                            string accountNumber = accountNumbers.Current;
                            List<ReadoutCostCenterData.TrialBallanceAccount> postings = new List<ReadoutCostCenterData.TrialBallanceAccount>();
                            List<ReadoutCostCenterData.TrialBallanceAccount> openingPostings = new List<ReadoutCostCenterData.TrialBallanceAccount>();

                            // Zero-balance postings that match are collected too; they add nothing
                            // to the sums.
                            for (int i = 0; i < susaAccounts.Count; i++)
                            {
                                if ((susaAccounts[i].Account == accountNumber) && (susaAccounts[i].Month == month) && (susaAccounts[i].CostUnit == costUnit))
                                {
                                    // Postings whose text starts with "Saldenvortrag" go into the
                                    // opening balance, all others into the month value.
                                    if (susaAccounts[i].PostingText.StartsWith("Saldenvortrag"))
                                    {
                                        openingPostings.Add(susaAccounts[i]);
                                    }
                                    else
                                    {
                                        postings.Add(susaAccounts[i]);
                                    }
                                }
                            }
                            double monthValue = postings.Sum(account => account.Balance);
                            double openingBalance = openingPostings.Sum(account => account.Balance);



                            // An account already seen in an earlier month of this cost unit gets
                            // only this month's value added in its slot. Opening postings of later
                            // months are not used for an existing row.
                            foreach (ReadoutCostCenterData.AccountRow row in costUnitRows)
                            {
                                if ((row.Id == accountNumber) && (row.ClientNumber == costUnit))
                                {
                                    row.MonthlyValues[month - 1] = monthValue;
                                    // Raises LastClosedMonth to the overall maximum if it is
                                    // lower; with every row created at that maximum, this normally
                                    // leaves the value unchanged.
                                    if (row.LastClosedMonth >= lastClosedMonth)
                                    {
                                        break;
                                    }
                                    row.LastClosedMonth = lastClosedMonth;
                                    break;
                                }
                            }
                            // Matching by Id alone is enough here, because costUnitRows only ever
                            // holds rows of the current cost unit.
                            bool exists = costUnitRows.Any(row => row.Id == accountNumber);
                            if (!exists)
                            {
                                // The account number is passed for both constructor arguments, so
                                // the row shows the number until ApplyAccountNames finds a name
                                // for it.
                                ReadoutCostCenterData.AccountRow newRow = new ReadoutCostCenterData.AccountRow(accountNumber, accountNumber);
                                newRow.LastClosedMonth = lastClosedMonth;
                                // OpeningBalance comes only from the month in which the account
                                // first has a nonzero posting for this cost unit.
                                newRow.OpeningBalance = openingBalance;
                                newRow.ClientNumber = costUnit;
                                newRow.AccountingYear = accountingYear;
                                // Fiscal month 3 goes to MonthlyValues[2]; with postings of 100
                                // and -40 in that month, the slot holds 60.
                                newRow.MonthlyValues[month - 1] = monthValue;
                                costUnitRows.Add(newRow);
                            }
                        }
                    }
                }
                // Names the rows of this cost unit before the report is built; the SuSa file is
                // read again for each cost unit.
                ApplyAccountNames(ref costUnitRows, susaPath, mode);
                // AddRange copies the row references, so the Clear at the end of the loop empties
                // costUnitRows without touching allRows.
                allRows.AddRange(costUnitRows);
                ReadoutCostCenterData.YearData yearData = BuildYearData(costUnitRows);
                processedCount++;
                Console.Clear();
                Console.WriteLine(CurrentStatus);
                // Overwrites the console with the current data set status and a count such as "3
                // von 12 Kostenstellen abgearbeitet.".
                Console.WriteLine(string.Concat(processedCount, " von ", costUnits.Count, " Kostenstellen abgearbeitet."));


                // A report is written only when the cost unit equals the Number of a hierarchy
                // cost center; otherwise its rows still go into the branch and whole-set totals,
                // and only the first matching cost center is used.
                foreach (var costCenter in costCenters)
                {
                    if (costUnit == costCenter.Number)
                    {
                        // Ends up as
                        // folder/year/Kostenstelle_<name>_<unit>__Sammelkonten_20xx.csv, because
                        // WriteYearCsv appends its own underscore.
                        WriteYearCsv(yearData, "Kostenstelle_" + costCenter.Name + "_" + costUnit + "_", susaDirectory, yearData.Year);
                        break;
                    }
                }
                // Empties the list for the next cost unit so that the Id-only lookup above cannot
                // match rows of another unit.
                costUnitRows.Clear();

            }
            return allRows;
        }
        /// <summary>
        /// Sets the default culture for new threads and both cultures of the current thread, which
        /// keeps the settings consistent when called again from the readers.
        /// </summary>
        public static void ApplyCulture()
        {
            CultureInfo.DefaultThreadCurrentCulture = GermanCulture;
            Thread.CurrentThread.CurrentCulture = GermanCulture;
            Thread.CurrentThread.CurrentUICulture = GermanCulture;
        }

        /// <summary>
        /// Parses an account file into postings, one per data row, with a fiscal month, calendar
        /// year and debit-minus-credit balance. The header decides the layout: with the long header
        /// a row has 8 fields, and with the short one it has 10, and columns 3 to 7 move one to the
        /// right.
        /// </summary>
        public static List<ReadoutCostCenterData.TrialBallanceAccount> ReadTrialBalance(ReadoutCostCenterData.CompanySettings settings, string filePath)
        {
            ApplyCulture();
            int columnOffset = 0;
            int extraColumns = 0;
            bool isShortHeader = false;
            List<string[]> rows;
            CsvImport.CsvFileReader reader = new CsvImport.CsvFileReader();
            reader.ReadFile(filePath, out rows);
            List < ReadoutCostCenterData.TrialBallanceAccount> accounts = new List<ReadoutCostCenterData.TrialBallanceAccount>();
            // The first row, joined with semicolons, must equal a header exactly, so the header
            // line must hold only that text.
            if ((string.Join(";", rows[0]) != AccountNumberHeader) && (string.Join(";", rows[0]) != AccountNumberShortHeader))
            {
                throw new Exception("Datei zur Kostenstellenauswertung muss mit 'Kontonummer' bzw. 'Konto-Nr' beginnen!");
            }
            if (string.Join(";", rows[0]) == AccountNumberShortHeader)
            {
                // In the short layout, column 1 still holds the default date while column 2 can
                // hold the performance date, and the other fields start one column later.
                columnOffset = 1;
                extraColumns = 2;
                isShortHeader = true;
            }
            for (int line = 1; line < rows.Count; line++)
            {
                string accountNumber = "na";
                if (rows[line].Length != 8 + extraColumns)
                {
                    throw new Exception(string.Concat("Ungültige Anzahl an Feldern in Zeile ", line + 1, " in der SuSa-Datei!"));
                }
                // Rows whose account number is longer than MaxAccountLength are skipped without an
                // error.
                if (rows[line][0].Length <= settings.MaxAccountLength)
                {
                    if (string.IsNullOrWhiteSpace(rows[line][0]))
                    {
                        throw new Exception(string.Concat("Keine gültige Kontonummer in Zeile ", line + 1, "!"));
                    }
                    if (!string.IsNullOrEmpty(rows[line][0]))
                    {
                        accountNumber = rows[line][0];
                    }
                    // The cost unit comes from its own column and falls back to the next column
                    // when that one is empty.
                    string costUnit = rows[line][6 + columnOffset];
                    if (string.IsNullOrEmpty(costUnit))
                    {
                        costUnit = rows[line][7 + columnOffset];
                    }
                    int postingMonth = 0;
                    int year = 0;
                    // The performance date is used only when the setting is on, the file has the
                    // short header and that column is not blank; otherwise column 1 holds the
                    // date.
                    if ((settings.UserPerformanceDate && isShortHeader && !string.IsNullOrWhiteSpace(rows[line][1 + columnOffset])))
                    {
                        // Dates are read by position, as in a dd.MM.yyyy value: characters 3 to 4
                        // give the month and 6 to 9 the year. A shorter text throws from Substring
                        // instead of giving the date message.
                        if (!(int.TryParse(rows[line][1 + columnOffset].Substring(3, 2), out postingMonth)))
                        {
                            throw new Exception(string.Concat("Ungültiges Datum in Zeile ", line + 1, "!"));
                        }
                        if (!(int.TryParse(rows[line][1 + columnOffset].Substring(6, 4), out year)))
                        {
                            throw new Exception(string.Concat("Ungültiges Datum in Zeile ", line + 1, "!"));
                        }
                    }
                    else
                    {
                        if (!(int.TryParse(rows[line][1].Substring(3, 2), out postingMonth)))
                        {
                            throw new Exception(string.Concat("Ungültiges Datum in Zeile ", line + 1, "!"));
                        }
                        if (!(int.TryParse(rows[line][1].Substring(6, 4), out year)))
                        {
                            throw new Exception(string.Concat("Ungültiges Datum in Zeile ", line + 1, "!"));
                        }
                    }
                    // Maps a calendar month to a fiscal month from 1 to 12. With a start month of
                    // 4, April gives (4-4+12)%12+1 = 1, May 2 and March (3-4+12)%12+1 = 12.
                    int fiscalMonth = (postingMonth - settings.FiscalYearStartingMonth + 12) % 12 + 1;
                    // Debit minus credit, so debit "1.234,50" and credit "200,00" give 1034.5; an
                    // unparsable amount counts as 0.
                    double balance = ParseAmount(rows[line][4 + columnOffset]) - ParseAmount(rows[line][5 + columnOffset]);
                    ReadoutCostCenterData.TrialBallanceAccount account = new ReadoutCostCenterData.TrialBallanceAccount()
                    {
                        PostingText = rows[line][3 + columnOffset],
                        Account = accountNumber,
                        CostUnit = costUnit,
                        Month = fiscalMonth,
                        Year = year,
                        Balance = balance
                    };
                    accounts.Add(account);
                }
            }
            return accounts;


        }


        /// <summary>
        /// Sets the Name of each row from the SuSa file, where column 0 is the account number and
        /// column 1 the name. Rows whose number is not listed keep their current name. The list is
        /// changed in place and the same list is returned.
        /// </summary>
        private static List<ReadoutCostCenterData.AccountRow> ApplyAccountNames(ref List<ReadoutCostCenterData.AccountRow> rows, string susaPath, ReadoutMode mode)
        {

            List<ReadoutCostCenterData.AccountRow> namedRows = new List<ReadoutCostCenterData.AccountRow>();

            ApplyCulture();

            List<string[]> lines;
            CsvFileReader reader = new CsvFileReader();
            reader.ReadFile(susaPath, out lines);
            // Only the first row is checked for the prefix; the data rows start at the second
            // line.
            if (!string.Join(";", lines[0]).StartsWith(TrialBalancePrefix))
            {
                throw new Exception("Datei zur Namensermittlung muss mit 'EA' beginnen!");
            }
            for (int line = 1; line < lines.Count; line++)
            {
                if (string.IsNullOrWhiteSpace(lines[line][0]))
                {
                    throw new Exception($"Keine gültige Kontonummer in Zeile {line + 1}!");
                }
                // With sums in the debit/credit input, the name also carries the number, so name
                // "Miete" for account 4210 becomes "Miete__4210__"; otherwise it is just "Miete".
                if (mode == ReadoutMode.SumInDebitCreditInput)
                {
                    AccountRow row = new AccountRow(lines[line][0], $"{lines[line][1]}__{lines[line][0]}__");
                    namedRows.Add(row);
                }
                else
                {
                    AccountRow row = new AccountRow(lines[line][0], lines[line][1]);
                    namedRows.Add(row);
                }
            }
            // If the SuSa file lists a number twice, the first entry wins because the inner loop
            // stops at the first match.
            foreach (AccountRow target in rows)
            {
                foreach (AccountRow source in namedRows)
                {
                    if (target.Id == source.Id)
                    {
                        target.Name = source.Name;
                        break;
                    }
                }
            }

            return rows;



        }



        /// <summary>
        /// Reads the cost centers from the hierarchy file.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static List<ReadoutCostCenterData.CostCenter> ReadCostCenters(string folder)
        {
            List<ReadoutCostCenterData.CostCenter> costCenters = new List<ReadoutCostCenterData.CostCenter>();
            // Takes hier_node elements at any depth below the root; each one must have descri and
            // key_cost children.
            IEnumerable<XElement> nodes = XDocument.Load(folder + "\\Hierarchie.hif").Descendants().Elements("hier_node");
            if (!nodes.Any())
            {
                throw new Exception("Hierarchiedatei muss die Struktur der E3-Hierarchiedateien applizieren!");
            }
            foreach (XElement node in nodes)
            {
                XElement nameElement = node.Element("descri");
                XElement numberElement = node.Element("key_cost");
                ReadoutCostCenterData.CostCenter costCenter = new ReadoutCostCenterData.CostCenter();
                if (nameElement == null)
                {
                    // Any node without a name stops the whole read, so one broken node makes the
                    // data set fail.
                    throw new Exception($"Bei Hierarchie Datensatz {node.LastNode} fehlt der Knotenname");
                }
                if (numberElement == null)
                {
                    throw new Exception($"Bei Hierarchie Datensatz {node.FirstNode} fehlt die Knotennummer");
                }
                costCenter.Name = nameElement.Value;
                // Stored as text and later compared as a string with the cost unit of each
                // posting.
                costCenter.Number = numberElement.Value;
                costCenters.Add(costCenter);
            }
            return costCenters;
        }

        /// <summary>
        /// Reads the branches and their cost centers from the hierarchy file.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static List<ReadoutCostCenterData.Branch> ReadBranches(string folder)
        {
            List<ReadoutCostCenterData.Branch> branches = new List<ReadoutCostCenterData.Branch>();
            // Unlike cost centers, a file without group elements is accepted and gives no
            // branches.
            IEnumerable<XElement> groups = XDocument.Load(folder + "\\Hierarchie.hif").Descendants().Elements("group");
            foreach (XElement group in groups)
            {
                ReadoutCostCenterData.Branch branch = new ReadoutCostCenterData.Branch();
                using (IEnumerator<XElement> children = group.Elements().GetEnumerator())
                {
                    while (children.MoveNext())
                    {
                        XElement child = children.Current;
                        // Only descript and cost children are allowed in a group; any other
                        // element name rejects the file.
                        if ((child.Name != "descript") && (child.Name != "cost"))
                        {
                            throw new Exception($"Datensätze in Hierarchie nicht korrekt. {child.Name} ist nicht korrekt");
                        }
                        string localName = child.Name.LocalName;
                        if (localName == "descript")
                        {
                            // If a group has several descript elements, the last one becomes the
                            // branch name.
                            branch.Name = child.Value;
                        }
                        else if (localName == "cost")
                        {
                            branch.CostCenters.Add(child.Value);
                        }

                    }
                }
                branches.Add(branch);
            }
            return branches;
        }
        /// <summary>
        /// Reads the company settings from the hierarchy file.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static ReadoutCostCenterData.CompanySettings ReadCompanySettings(string folder)
        {
            ReadoutCostCenterData.CompanySettings settings = new ReadoutCostCenterData.CompanySettings();
            XElement root = XDocument.Load(folder + "\\Hierarchie.hif").Root;
            // Only a direct child of the root counts. A non-numeric value throws from int.Parse
            // without the custom message.
            XElement maxLengthElement = root.Element("MaxKontonummerstellen");
            if (maxLengthElement == null)
            {
                throw new Exception(".hif-Datei muss eindeutigen Knoten 'MaxKontonummerstellen' enthalten!");
            }
            settings.MaxAccountLength = int.Parse(maxLengthElement.Value);
            XElement performanceDateElement = root.Element("User_Performance_Date");
            if (performanceDateElement != null)
            {
                try
                {
                    // The value must be an integer; 0 means off and any other number means on.
                    settings.UserPerformanceDate = Convert.ToBoolean(Convert.ToInt32(performanceDateElement.Value));
                }
                catch
                {
                    throw new Exception(".hif-Datei UserPerformanceDate muss Wahrheitswert enthalten!");
                }
            }
            XElement fiscalStartElement = root.Element("BeginnGeschaeftsjahr");
            if (fiscalStartElement != null)
            {
                try
                {
                    int startMonth = Convert.ToInt32(fiscalStartElement.Value);
                    // An out-of-range month is thrown into the catch below, so it gets the same
                    // message as a non-numeric value; without the element the CompanySettings
                    // default stays.
                    if ((startMonth < 1) || (startMonth > 12))
                    {
                        throw new Exception();
                    }
                    settings.FiscalYearStartingMonth = startMonth;
                }
                catch (Exception)
                {
                    throw new Exception(".hif-Datei enthält einen ungültigen Wert für das Nummernformat des Kontos!");
                }
            }
            return settings;
        }



        /// <summary>
        /// For each branch, gathers the rows of its cost centers and writes
        /// "Niederlassung_&lt;name&gt;". The report is written after each cost center with the rows
        /// gathered so far, and each write replaces the file, so the file left holds all cost
        /// centers of the branch. A branch with no cost centers gets no file.
        /// </summary>
        public static void WriteBranchReports(List<ReadoutCostCenterData.Branch> branches, List<ReadoutCostCenterData.AccountRow> rows, string folder, int year)
        {
            List<ReadoutCostCenterData.AccountRow> branchRows = new List<ReadoutCostCenterData.AccountRow>();
            for (int b = 0; b < branches.Count; b++)
            {
                // Cleared per branch so that rows of one branch are never counted in the next.
                branchRows.Clear();
                foreach (string costCenter in branches[b].CostCenters)
                {
                    foreach (ReadoutCostCenterData.AccountRow row in rows)
                    {
                        if (row.ClientNumber == costCenter)
                        {
                            branchRows.Add(row);
                        }
                    }


                    WriteAggregatedReport(branchRows, "Niederlassung_" + branches[b].Name, folder, year);
                }
            }
        }

        public static void WriteAllAccountsReport(List<ReadoutCostCenterData.AccountRow> rows, string folder, int year)
        {
            // Works on a new list holding the same row objects, so the aggregation cannot change
            // the caller's list.
            List<ReadoutCostCenterData.AccountRow> allRows = new List<ReadoutCostCenterData.AccountRow>();

            foreach (AccountRow row in rows)
            {
                allRows.Add(row);
            }
            WriteAggregatedReport(allRows, "GESAMT_" + GetFolderName(folder), folder, year);
        }

        /// <summary>
        /// Hier wird aus der Liste der AccountRow für eine Niederlassung ein YearData gemacht
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="fileName"></param>
        /// <param name="folder"></param>
        /// <param name="year"></param>
        private static void WriteAggregatedReport(List<ReadoutCostCenterData.AccountRow> rows, string fileName, string folder, int year)
        {
            List<AccountRow> aggregatedRows = new List<AccountRow>();
            // The query is deferred and runs once in the foreach below; it yields one group per
            // account number in order of first appearance.
            var groups = rows
                .GroupBy(account => account.Id)
                .Select(group => new
                {
                    id = group.Key,
                    name = group.Select(row => row.Name),
                    accountYear = group.Select(row => row.AccountingYear),
                    accountLastClosedMonth = group.Select(row => row.LastClosedMonth),
                    month1 = group.Select(row => row.MonthlyValues[0]).Sum(),
                    month2 = group.Select(row => row.MonthlyValues[1]).Sum(),
                    month3 = group.Select(row => row.MonthlyValues[2]).Sum(),
                    month4 = group.Select(row => row.MonthlyValues[3]).Sum(),
                    month5 = group.Select(row => row.MonthlyValues[4]).Sum(),
                    month6 = group.Select(row => row.MonthlyValues[5]).Sum(),
                    month7 = group.Select(row => row.MonthlyValues[6]).Sum(),
                    month8 = group.Select(row => row.MonthlyValues[7]).Sum(),
                    month9 = group.Select(row => row.MonthlyValues[8]).Sum(),
                    month10 = group.Select(row => row.MonthlyValues[9]).Sum(),
                    month11 = group.Select(row => row.MonthlyValues[10]).Sum(),
                    month12 = group.Select(row => row.MonthlyValues[11]).Sum(),
                    openingBalance = group.Select(row => row.OpeningBalance).Sum()
                });

            foreach (var group in groups)
                {
                    // Name and year come from the first row of the group and LastClosedMonth from
                    // the last; all rows of one account file carry the same year and closed month,
                    // so the choice does not change them.
                    AccountRow aggregated = new AccountRow(group.id, group.name.FirstOrDefault());
                    aggregated.AccountingYear = group.accountYear.FirstOrDefault();
                aggregated.LastClosedMonth = group.accountLastClosedMonth.LastOrDefault();
                aggregated.MonthlyValues[0] = group.month1;
                    aggregated.MonthlyValues[1] = group.month2;
                    aggregated.MonthlyValues[2] = group.month3;
                    aggregated.MonthlyValues[3] = group.month4;
                    aggregated.MonthlyValues[4] = group.month5;
                    aggregated.MonthlyValues[5] = group.month6;
                    aggregated.MonthlyValues[6] = group.month7;
                    aggregated.MonthlyValues[7] = group.month8;
                    aggregated.MonthlyValues[8] = group.month9;
                    aggregated.MonthlyValues[9] = group.month10;
                    aggregated.MonthlyValues[10] = group.month11;
                    aggregated.MonthlyValues[11] = group.month12;
                    aggregated.OpeningBalance = group.openingBalance;
                    aggregatedRows.Add(aggregated);
                }
            // The year passed in must be the prepared folder's year, since WriteYearCsv does not
            // create folders.
            WriteYearCsv(BuildYearData(aggregatedRows), fileName, folder, year);
        }

        /// <summary>
        /// Makes sure folder/year exists and is empty the first time it is used in a run. Later
        /// calls for the same path keep the files already written by earlier account files.
        /// </summary>
        public static void PrepareOutputFolder(string folder, int year)
        {
            string outputPath = Path.Combine(folder, year.ToString());
            // Reports of an earlier account file of this run stay.
            if (!PreparedOutputPaths.Add(outputPath))
            {
                return;
            }
            // Only files are deleted; subfolders inside the year folder stay.
            if (Directory.Exists(outputPath))
            {
                DirectoryInfo outputDirectory = new DirectoryInfo(outputPath);
                FileInfo[] files = outputDirectory.GetFiles();
                foreach (FileInfo file in files)
                {
                    file.Delete();
                }
            }
            else
            {
                Directory.CreateDirectory(outputPath);
            }
        }

        public static void WriteYearCsv(ReadoutCostCenterData.YearData yearData, string fileName, string folder, int year)
        {

            // Writes to folder/year/<fileName>_Sammelkonten_20xx.csv. The year folder must already
            // exist, and FileMode.Create replaces any file of that name.
            string filePath = Path.Combine(folder, year.ToString(), $"{fileName}_Sammelkonten_20xx.csv");
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                {
                    // Fields are separated by semicolons and quoted with double quotes;
                    // Encoding.Default gives a code page that depends on the runtime and system.
                    using (CsvWriter writer = new CsvWriter(stream, Encoding.Default))
                    {
                        writer.ValueSeparator = ';';
                        writer.ValueDelimiter = '"';
                        foreach (string[] record in yearData.OutputData)
                        {
                            writer.WriteRecord(record);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Wraps any write error with the file name, so ProcessFolder can show which report
                // failed.
                throw new Exception("Beim Schreiben der Datei " + fileName + "_Sammelkonten_20xx die Fehlermeldung:\n" + ex.Message);
            }


        }
        /// <summary>
        /// used for parsing amounts in German number format
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static double ParseAmount(string text)
        {
            double amount = 0.0;
            double.TryParse(text.Replace(".", "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out amount);
            return amount;
        }



        /// <summary>
        /// Reads from the hierarchy file whether sums are contained in the debit/credit input.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static ReadoutMode ReadReportMode(string folder)
        {
            // The element is required, and a non-integer value throws FormatException from
            // int.Parse. A value of 0 selects None, and any other integer keeps
            // SumInDebitCreditInput.
            ReadoutMode mode = ReadoutMode.SumInDebitCreditInput;
            XElement element = XDocument.Load(folder + "\\Hierarchie.hif").Root.Element("SumInDebitCreditInput");
            if (element == null)
            {
                throw new Exception(".hif-Datei 'SumInDebitCreditInput' hier erhalten bleiben!");
            }
            if (int.Parse(element.Value) == 0)
            {
                mode = ReadoutMode.None;
            }
            return mode;
        }
    }
}
