/*
 * Identifies a key-value store by id and title.
 */
namespace MinoTo
{
    public class WFKeyValueStore
    {
        #region Properties
        public int Id { get; set; }
        public string Title { get; set; }
        #endregion
    }
}
