/*
 * Ignore is 0 and so the default value; Fallback is 1.
 */
namespace TELRANIX.CPConverter.Internal
{
    public enum CharMappingPolicy
    {
        Ignore,
        Fallback
    }
}
