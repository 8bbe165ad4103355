/*
 * Provides a rounding flag and a helper that counts the digits after the decimal point of a value
 * once it has been divided by a fixed decimal constant.
 */
using System;
using System.Globalization;

namespace SAP_Datev_AdddOn
{
    public class BaseFunctions
    {
        private bool rounded;

        public bool Rounded
        {
            get { return rounded; }
            set { rounded = value; }
        }

        public int GetDecimalPlaces(decimal n)
        {
            int decimalPlaces = 3;
            try
            {
                decimal tmpn = new decimal(268435456, 1042612833, 542101086, false, 28);
                System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                // Formatting with en-US makes the separator '.', so Split('.') finds the fraction.
                // A result without a point gives 2, and an exception leaves the default 3.
                var strTmpVat = Convert.ToString(n / tmpn,culture);

                string[] tmpArr = strTmpVat.Split('.');
                if (tmpArr.Length > 1)
                {
                    decimalPlaces = tmpArr[1].Length;
                }
                else
                {
                    decimalPlaces = 2;
                }

            }
            catch { }

            return decimalPlaces;

        }
    }
}
