namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// eine Klasse die die gültigen Werte bei einer Combobox schon im Vorhinein festgelegt bekommt.
    /// </summary>
    public class ComboBoxValidValues
    {
        /// <summary>
        /// Privateigenschaft zu der Eigenschaft Value
        /// </summary>
        private string m_Value = "";

        /// <summary>
        /// Wert der in der Combobox als relevantem Wert hinterlegt wird
        /// </summary>
        public string Value
        {
            get { return m_Value; }
            // Values are cut to 100 characters, so a 150-character value keeps only its first 100.
            // A null value throws at Length.
            set { m_Value = value.Length > 100 ? value.Substring(0, 100) : value; }
        }

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft Description
        /// </summary>
        private string m_Description = "";

        /// <summary>
        /// Beschreibung des Wertes.
        /// </summary>
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value.Length > 100 ? value.Substring(0, 100) : value; }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public ComboBoxValidValues(string sValue, string sDescription)
        {
            // Both values go through the property setters, so the 100-character limit also applies
            // to constructor arguments.
            Value = sValue;
            Description = sDescription;
        }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public ComboBoxValidValues()
        { }
    }
}
