/*
 * Exposes a fixed service version number together with the file version read, on every property
 * access, from the assembly that contains this code.
 */
using System.Diagnostics;
using System.Reflection;

namespace PayrollServices.Services.Implementation
{
    public class VersioningService : IVersioningService
    {
        public int ServiceVersionNumber => 5;

        public string AssemblyVersion
        {
            get
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                FileVersionInfo executingAssemblyFileVersionInfo = FileVersionInfo.GetVersionInfo(executingAssembly.Location);
                return executingAssemblyFileVersionInfo.FileVersion;
            }
        }
    }
}
