namespace BaseServices
{
    /// <summary>
    /// Prints a report of a workspace to a file.
    /// </summary>
    public interface ILanlafenPrint
    {
        string GetDefaultReportVariantForGroup(int variantGroupId, bool payroll, out string exceptionStr);

        string PrintReport(int userId, int workspaceId, int fpId, int sysId, string reportName, string[] paramTypes, string[] paramValues,
            string[] paramTexts, string[] filterExpressions, string outputPath, bool payroll, int variantGroupId, out string exceptionStr);
    }
}
