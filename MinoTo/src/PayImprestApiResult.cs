
namespace MinoTo
{
    public class PayImprestApiResult
    {
        /// <summary>
        /// Repeats fields that each entry in PayImprests also carries, and nothing keeps the two
        /// copies in step.
        /// </summary>
        public bool UseRemAmount { get; set; }
        public double PreRemaining { get; set; }
        public double LastPayImprestAmount { get; set; }
        public PayImprestsQueryResponseModel[] PayImprests { get; set; }
        public PayImprestArticleModel PayImprestArticle { get; set; }
    }
}
