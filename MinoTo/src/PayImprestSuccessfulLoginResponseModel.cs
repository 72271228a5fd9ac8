/*
 * Extends SuccessfulLoginResponseModel with the ModifyImprest flag, a BinMaxFileSize value and a
 * ValidExtensions array.
 */
namespace MinoTo
{
    public class PayImprestSuccessfulLoginResponseModel : SuccessfulLoginResponseModel
    {
        public bool ModifyImprest { get; set; }
        public int BinMaxFileSize { get; set; }
        public string[] ValidExtensions { get; set; }
    }
}
