/*
 * Carries just an Amount and a Description text, with no id and no checks.
 */
namespace MinoTo
{
    public class PayImprestArticleEditorModel
    {
        public double Amount { get; set; }
        public string Description { get; set; }
    }
}
