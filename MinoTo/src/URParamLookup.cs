/*
 * Names a lookup list and carries its entries in Items, an array that stays null, not empty, until
 * assigned.
 */
namespace MinoTo
{
    public class URParamLookup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int IsDictionary { get; set; }
        public string PDesc { get; set; }

        #region ReadOnlyProps
        public URParamLookupItem[] Items { get; set; }
        #endregion

    }
}
