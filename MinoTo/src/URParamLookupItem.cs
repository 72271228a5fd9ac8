/*
 * Holds one entry of a lookup list, pairing the text shown with the value stored, tied to its list
 * by LookupId.
 */
namespace MinoTo
{
    public class URParamLookupItem
    {
        public int LookupId { get; set; }
        public int Id { get; set; }
        public string ItemText { get; set; }
        public string ItemValue { get; set; }

    }
}
