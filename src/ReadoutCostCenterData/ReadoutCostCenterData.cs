/*
 * Holds the data for a cost-center readout. AccountRow keeps one account's id, name, client
 * number, opening balance and monthly values, and starts with twelve zeroed months. YearData
 * groups the accounts of one year with the last closed month and a list of output rows. The
 * exporter reads Year, LastClosedMonth and AccountData from YearData, and YearSum, OpeningBalance
 * and MonthlyValues from each row.
 */
using System.Collections.Generic;
using System.Linq;

namespace ReadoutCostCenterData
{
    public class AccountRow
    {
        string id;
        int lastClosedMonth;
        string name;
        double openingBalance;
        double[] monthlyValues;
        string clientNumber;
        int accountingYear;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public int LastClosedMonth
        {
            get { return lastClosedMonth; }
            set { lastClosedMonth = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public double OpeningBalance
        {
            get { return openingBalance; }
            set { openingBalance = value; }
        }

        public double[] MonthlyValues
        {
            get { return monthlyValues; }
            set { monthlyValues = value; }
        }

        public string ClientNumber
        {
            get { return clientNumber; }
            set { clientNumber = value; }
        }

        /// <summary>
        /// YearSum is computed on every read and never stored. For example, an opening balance of
        /// 100 with monthly values 10 and 5 and the rest zero gives 115. LINQ's Sum throws if
        /// MonthlyValues has been set to null.
        /// </summary>
        public double YearSum
        {
            get
            {
                return OpeningBalance + MonthlyValues.Sum();
            }
        }

        public int AccountingYear
        {
            get { return accountingYear; }
            set { accountingYear = value; }
        }

        public AccountRow(string id, string name)
        {
            Id = id;
            Name = name;
            // Twelve zeroed slots, one per month, let YearSum and the exporter's column loop work
            // before any value is assigned.
            MonthlyValues = new double[12];
        }
    }

    public class YearData
    {
        int year;
        int lastClosedMonth;
        List<AccountRow> accountData;
        List<string[]> outputData;

        public int Year
        {
            get { return year; }
            set { year = value; }
        }

        public int LastClosedMonth
        {
            get { return lastClosedMonth; }
            set { lastClosedMonth = value; }
        }

        public List<AccountRow> AccountData
        {
            get { return accountData; }
            set { accountData = value; }
        }

        public List<string[]> OutputData
        {
            get { return outputData; }
            set { outputData = value; }
        }

        public YearData()
        {
            // The month defaults to January, so a new YearData still yields a valid month for the
            // exporter's end-of-month date.
            lastClosedMonth = 1;
            accountData = new List<AccountRow>();
            outputData = new List<string[]>();
        }
    }
}
