/*
 * Declares conversions of whole text and of digits to and from Tadbir, plus switching digits
 * between Latin and Persian forms.
 */
namespace BaseServices
{
    public interface ICodepageConvertor
    {
        string toTadbir(string input);
        string fromTadbir(string input);
        string numsToTadbir(string input);
        string numsFromTadbir(string input);
        string latinizeNumbers(string input);
        string persianizeNumbers(string input);
    }
}
