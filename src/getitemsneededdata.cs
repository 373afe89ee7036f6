namespace VaultClientUILib
{
    /// <summary>
    /// Summary description for GetItemsNeededData.
    /// </summary>
    class GetItemsNeededData
    {
        /// <summary>
        /// Start and end of a requested row range, both inclusive.
        /// </summary>
        public int StartIndex;
        public int EndIndex;
        /// <summary>
        /// The manager's count of row resets when the range was asked for.
        /// </summary>
        public int Generation;

        public GetItemsNeededData(int startIndex, int endIndex, int generation)
        {
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
            this.Generation = generation;
        }
    }
}
