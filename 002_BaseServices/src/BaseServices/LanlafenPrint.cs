using System;

namespace BaseServices
{
    public class LanlafenPrint : ILanlafenPrint
    {
        public string GetDefaultReportVariantForGroup(int variantGroupId, bool payroll, out string exceptionStr) => throw new NotImplementedException();

        public string PrintReport(int userId, int workspaceId, int fpId, int sysId, string reportName, string[] paramTypes, string[] paramValues,
            string[] paramTexts, string[] filterExpressions, string outputPath, bool payroll, int variantGroupId, out string exceptionStr) => throw new NotImplementedException();
    }
}
