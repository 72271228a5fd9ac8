/*
 * Holds one validator attached to an editor: the function to run, its execution order and a
 * breaker flag.
 */
namespace MinoTo
{
    public class URObjEditorValidator
    {
        public int EditorId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string FuncName { get; set; }
        public int ExOrder { get; set; }
        public bool VBreaker { get; set; }
        public string PDesc { get; set; }

    }
}
