/*
 * Plain data holder pairing a number and a name, both kept as strings with no validation or
 * defaults.
 */
namespace ReadoutCostCenterData
{
    public class CostCenter
    {
        #region Fields

        private string number;

        private string name;

        #endregion

        #region properties

        public string Number
        {
            set
            {
                number = value;
            }
            get
            {
                return number;
            }
        }

        public string Name
        {
            set
            {
                name = value;
            }
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Sets nothing, so both Number and Name read null until assigned.
        /// </summary>
        public CostCenter() {}

        #endregion

        #region methods


        #endregion
    }
}
