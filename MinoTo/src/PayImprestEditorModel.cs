/*
 * Carries just an Amount and a Comments text, with no id and no checks.
 */
namespace MinoTo
{
    public class PayImprestEditorModel
    {
        public double Amount { get; set; }
        public string Comments { get; set; }
    }
}
