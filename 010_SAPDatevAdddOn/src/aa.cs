namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// A key with its count, as a grouping yields it (for example a VAT group and its number of VAT lines).
    /// </summary>
    internal class aa<TKey, TCount>
    {
        internal TKey Key { get; private set; }
        internal TCount Count { get; private set; }

        internal aa(TKey Key, TCount Count)
        {
            this.Key = Key;
            this.Count = Count;
        }
    }
}
