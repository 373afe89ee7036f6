namespace VaultClientUILib
{
    /// <summary>
    /// Summary description for GetItemsNeededData.
    /// </summary>
    class GetItemsNeededData
    {
        /// <summary>
        /// Start and end of a requested row range; the code does not say whether the end is
        /// inclusive.
        /// </summary>
        public int StartIndex;
        public int EndIndex;

        public GetItemsNeededData(int startIndex, int endIndex)
        {
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
        }
    }
}
