/*
 * Builds a read-only tax-code record from the fields of one SAP record. It pairs the SAP code,
 * account, effective date and SachverhaltLL text with an optional DATEV code and rate; the private
 * setters mean only the constructor assigns them.
 */
using System;
using System.Windows.Forms;

namespace SAP_Datev_AdddOn
{
    public class TaxCode
    {

        public string TaxSignSAP { get; private set; }
        public Nullable<int> TaxSignDatev { get; private set; }
        public string AccountSAP { get; private set; }
        public DateTime EffecDate { get; private set; }
        public Nullable<decimal> TaxRate { get; private set; }
        public string SachverhaltLL { get; private set; }

        public TaxCode(SAPbobsCOM.Fields Data)
        {
            TaxSignSAP = Convert.ToString(Data.Item("Code").Value);
            AccountSAP = Convert.ToString(Data.Item("Account").Value);
            EffecDate = Convert.ToDateTime(Data.Item("EffecDate").Value);
            SachverhaltLL = Convert.ToString(Data.Item("SachverhaltLL").Value);
            // A database null or the text "-9999" both leave TaxSignDatev null. Any other value
            // must convert to an int, or Convert.ToInt32 throws.
            if (Data.Item("DatevCode").IsNull() == SAPbobsCOM.BoYesNoEnum.tNO && Convert.ToString(Data.Item("DatevCode").Value) != "-9999")
            {
                TaxSignDatev = Convert.ToInt32(Data.Item("DatevCode").Value);
            }
            else
            {
                TaxSignDatev = null;
            }

            // Same rule for Rate: for example, 19 becomes 19m, while "-9999" becomes null.
            if (Data.Item("Rate").IsNull() == SAPbobsCOM.BoYesNoEnum.tNO && Convert.ToString(Data.Item("Rate").Value) != "-9999")
            {
                TaxRate = Convert.ToDecimal(Data.Item("Rate").Value);
            }
            else
            {
                TaxRate = null;
            }
        }
    }
}
