/*
 * Holds one period of a bookyear as built by Bookyear.RefreshPeriod: its two-digit number, with 99
 * for the last period, its label, and the six-character MonthDeb value from which Year is derived.
 */
using System;

namespace PriteRix
{
    public class Period
    {
        /*
         * Description des périodes du soclib.par
         */
        #region Private Attributes
        private string _number;
        private string _monthdeb;
        private string _name;
        #endregion

        #region Properties
        public string Name
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_name)) return "";
                return _name.Trim();
            }
            set { _name = value; }
        }
        public string Number
        {
            get { return _number; }
            set { _number = value; }
        }
        public string Year
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_monthdeb))
                {
                    // Year is the last four of MonthDeb's six characters; a non-blank MonthDeb
                    // shorter than six characters throws here.
                    return _monthdeb.Substring(2, 4);
                }
                else
                { 
                    return "";
                }
            }
        }
        public string MonthDeb
        {
            get { return _monthdeb; }
            set { _monthdeb = value; }
        }
        #endregion

    }
}
