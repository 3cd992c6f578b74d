/*
 * Plain data record for one balance entry: the account and cost unit as strings, the year and
 * month as separate ints, a double balance and a posting text. It has no constructor logic,
 * validation or behavior, so every field keeps its type default until a caller sets it.
 */
namespace ReadoutCostCenterData
{
    public class TrialBallanceAccount
    {
        #region Fields

        private string account;

        private string costUnit;

        private int year;

        private int month;

        private double balance;

        private string postingText;

        #endregion

        #region properties

        public string Account
        {
            set
            {
                account = value;
            }
            get
            {
                return account;
            }
        }

        public string CostUnit
        {
            set
            {
                costUnit = value;
            }
            get
            {
                return costUnit;
            }
        }

        /// <summary>
        /// Year and Month are stored separately with no range check, so any int is kept as given,
        /// e.g. a Month of 13 or 0; unset, both read 0.
        /// </summary>
        public int Year
        {
            set
            {
                year = value;
            }
            get
            {
                return year;
            }
        }

        public int Month
        {
            set
            {
                month = value;
            }
            get
            {
                return month;
            }
        }

        public double Balance
        {
            set
            {
                balance = value;
            }
            get
            {
                return balance;
            }
        }

        /// <summary>
        /// Stays null until set, as the class declares no constructor.
        /// </summary>
        public string PostingText
        {
            set
            {
                postingText = value;
            }
            get
            {
                return postingText;
            }
        }

        #endregion

        #region methods


        #endregion
    }

}
