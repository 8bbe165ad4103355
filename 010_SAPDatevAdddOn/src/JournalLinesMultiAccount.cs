/*
 * Extends the journal line base with a decimal gross sum and a flag, both plain read-write
 * properties.
 */
namespace SAP_Datev_AdddOn
{
    public class JournalLinesMultiAccount : JLineBase
    {
        private decimal _GrossSum;
        public decimal GrossSum { get => _GrossSum; set => _GrossSum = value; }

        private bool _VatCredDebEquals;
        public bool VatCredDebEquals { get => _VatCredDebEquals; set => _VatCredDebEquals = value; }
    }
}
