namespace PayrollServices.Services
{
    /// <summary>
    /// The service contract number and the assembly's file version.
    /// </summary>
    public interface IVersioningService
    {
        int ServiceVersionNumber { get; }
        string AssemblyVersion { get; }
    }
}
