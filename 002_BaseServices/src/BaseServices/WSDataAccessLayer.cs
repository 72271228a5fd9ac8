using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.Extensions.Configuration;
using MinoTo;

namespace BaseServices
{
    /// <summary>
    /// Workspace data (fiscal periods, menus, options, versions) on top of the system database.
    /// PayrollDbAccessLayer and AuthDbAccessLayer build on it. The report, lookup, chart and
    /// appendix members belong to controllers that are not in this code base: no job reaches them,
    /// so they throw NotSupportedException.
    /// </summary>
    public class WSDataAccessLayer : SysDataAccessLayer, IWSDataAccessLayer
    {
        protected ILanlafenPrint _printService { get; }

        public WSDataAccessLayer(IConfiguration configuration, ICodepageConvertor codepageConvertor, IImgDataAccessLayer imgDataAccessLayer, ILanlafenPrint lanlafenPrint, IEmailSender emailSender)
            : base(configuration, codepageConvertor, imgDataAccessLayer, emailSender)
        {
            _printService = lanlafenPrint;
        }

        public bool IsFiscalPeriodAccessibleForUser(int workspaceId, int fpId, int userId) => throw new NotImplementedException();

        public int GetLastAccessibleFPIdForUser(int workspaceId, int userId) => throw new NotImplementedException();

        public int GetCurrentAccessibleFPIdForUser(int workspaceId, int userId) => throw new NotImplementedException();

        public FiscalPeriod[] GetUserAccessibleFiscalPeriods(int workspaceId, int userId) => throw new NotImplementedException();

        public URMenu[] GetAvailableMenus(int workspaceId, int userId) => throw new NotImplementedException();

        public URMenuItem[] LoadMenu(int workspaceId, int menuId, int userId) => throw new NotImplementedException();

        public URReport GetSysReportInfo(int workspaceId, int sysId, int formId, int subFormId, out string exceptionStr) => throw new NotSupportedException();

        public URReport GetReportInfo(int workspaceId, int reportId, out string exceptionStr) => throw new NotSupportedException();

        public URReportParam[] GetReportParams(int workspaceId, int reportId, int fpId, int userId, out string exceptionStr) => throw new NotSupportedException();

        public LanlafenColumnMetaInfo[] GetReportColumns(int workspaceId, int reportId, out string exceptionStr) => throw new NotSupportedException();

        public PaginatedStringArrayData GetReportData(DataRetrievalParams dataRetrievalParams, int userId, out string[] validationErrors, out string exceptionStr) => throw new NotSupportedException();

        public PaginatedStringArrayData GetSearchTypeData(SearchTypeDataRetrievalParams dataRetrievalParams, out string exceptionStr) => throw new NotSupportedException();

        public UserReport GetAllUserReportInfo(int workspaceId, int reportId, int conditionCode, int fpId, int userId, Dictionary<string, string> paramKeyValues, out string exceptionStr) => throw new NotSupportedException();

        public URBook GetSysURBook(int workspaceId, int sysId, int formId, int tagId, out string exceptionStr) => throw new NotSupportedException();

        public URBook GetURBook(int workspaceId, int bookId, out string exceptionStr) => throw new NotSupportedException();

        public IEnumerable<URBookReport> GetURBookReports(int workspaceId, int bookId, out string exceptionStr) => throw new NotSupportedException();

        public bool EvaluateIfElseCommand(int workspaceId, int reportId, int commandId, int userId, string[] paramValues, out bool permissionError, out string exceptionStr) => throw new NotSupportedException();

        public string EvaluateSetParamValueCommand(int workspaceId, int reportId, int commandId, int userId, string[] paramValues, out bool permissionError, out string exceptionStr) => throw new NotSupportedException();

        public string[] ExecuteActionQueryCommand(int workspaceId, int reportId, int commandId, int userId, string[] cmdParamValues, string[] reportParamValues, string[] currentRowValues, out bool permissionError,out string exceptionStr) => throw new NotSupportedException();

        public string[][] GetEditorInputData(int workspaceId, int reportId, int commandId, string[] paramValues, int fpId, int userId, out string exceptionStr) => throw new NotSupportedException();

        public string[] InsertOrModifyEditorRecord(int workspaceId, int editorId, bool insert, Dictionary<string, string> paramKeyValues, out string exceptionStr) => throw new NotSupportedException();

        public PaginatedStringArrayData LookupAccounts(int workspaceId, int fpId, int userId, string searchTerm, int fAccId, int costCenterId, int projectId, bool usableAccs, SP_ACC_ID specialAccountId, int spCostAccType, int sysGrpAccId, out string exceptionStr) => throw new NotSupportedException();

        public PaginatedStringArrayData[] GetAccountRelatedItems(int workspaceId, int fpId, int userId, string fullId, bool usableAccs, AccVectorPart activePart, out string exceptionStr) => throw new NotSupportedException();

        public PaginatedStringArrayData LookupDetailAccounts(int workspaceId, int fpId, int userId, string searchTerm, string accountFullId, int costCenterId, int projectId, bool usableAccs, SP_ACC_ID specialAccountId, int spCostAccType, int sysGrpAccId, out string exceptionStr) => throw new NotSupportedException();

        public PaginatedStringArrayData LookupCostCenters(int workspaceId, int fpId, int userId, string searchTerm, string accountFullId, int faccId, int projectId, SP_ACC_ID specialAccountId, int spCostAccType, int sysGrpAccId, out string exceptionStr) => throw new NotSupportedException();

        public PaginatedStringArrayData LookupProjects(int workspaceId, int fpId, int userId, string searchTerm, string accountFullId, int faccId, int costcenterId, SP_ACC_ID specialAccountId, int spCostAccType, int sysGrpAccId, out string exceptionStr) => throw new NotSupportedException();

        public string[] ExecuteDeleteCommand(int workspaceId, int reportId, int commandId, int userId, string[] cmdParamValues, string[] reportParamValues, string[] currentRowValues, bool onlyValidate, out bool permissionError, out string exceptionStr) => throw new NotSupportedException();

        public PrintReportVariants[] GetPrintReportVariants(int workspaceId, int userId, int reportId, out bool permissionError ,out string exceptionStr) => throw new NotSupportedException();

        public bool VerifySpecialAccessRight(int workspaceId, int reportId, AccessRightPos rightPos, int userId, out string exceptionStr) => throw new NotSupportedException();

        public bool VerifyCommandAccessRight(int workspaceId, int reportId, int commandId, int userId, out string exceptionStr) => throw new NotSupportedException();

        public string QuickPrint(int workspaceId, int fpId, int userId, int reportId, string[] paramValues, string[] paramTexts, int[] columnWidths, string[] filterExpressions, string[] sortExpressions, out string exceptionStr) => throw new NotSupportedException();

        public string[] ExaminParamValidators(int workspaceId, int reportId, ParamValidatorCallPoint callPoint, string[] paramValues, out string exceptionStr) => throw new NotSupportedException();

        public string GetOption(int workspaceId, int userId, LanlafenOption option, string defValue, out string exceptionStr) => throw new NotImplementedException();

        public bool SetOption(int workspaceId, int userId, LanlafenOption option, string value, out string exceptionStr) => throw new NotSupportedException();

        public bool ImportData(int workspaceId, int userId, int reportId, int commandId, string[][] data, bool rebuildTempTable, out string exceptionStr) => throw new NotSupportedException();

        public string[][] GetBinAppendices(int workspaceId, int sysId, int formId, int subFormId, int entityId, int entityFPId, int userId, out string exceptionStr) => throw new NotSupportedException();

        public bool NewBinAppendices(int workspaceId, int sysId, int formId, int subFormId, int entityId, int entityFPId, int userId, Microsoft.AspNetCore.Http.IFormFileCollection files, out string exceptionStr) => throw new NotSupportedException();

        public bool UpdateAppendix(int workspaceId, int sysId, int formId, int entityId, int entityFPId, int id, string newTitle, string newDescription, out string exceptionStr) => throw new NotSupportedException();

        public bool DeleteAppendix(int workspaceId, int sysId, int formId, int entityId, int entityFPId, int id, out string exceptionStr) => throw new NotSupportedException();

        public int GetSpecialAccessRightPosition(int workspaceId, int reportId, int userId, AccessRightPos rightPos, out string exceptionStr) => throw new NotSupportedException();

        public TadbirChartData GetReportChartData(int workspaceId, int fpId, int userId, int reportId, string[] paramValues, string[] filterExpressions, string[] sortExpressions, int horizColumnFieldNo, int horizColumnFieldNo2, ChartDateGroupingMethod dateGroupingMethod, string[] verticalColumnFieldNos, out string[] validationErrors, out string exceptionStr) => throw new NotSupportedException();

        public URReport[] GetUserReports(int workspaceId, int userId, out string exceptionStr) => throw new NotSupportedException();

        public PaginatedStringArrayData LookupCustomers(int workspaceId, string searchTerm, int notType, int fpId, int active, int userId, out string exceptionStr) => throw new NotSupportedException();

        public Cabinet[] LookupCabinets(int workspaceId, int stockroomId, string searchTerm, int fpId, out string exceptionStr) => throw new NotSupportedException();

        public StockRoom[] LookupStockRooms(int workspaceId, string searchTerm, int fpId, int userId, out string exceptionStr) => throw new NotSupportedException();

        public Merchandise[] LookupMerchs(int workspaceId, string searchTerm, int fpId, int userId, bool normalMerch, bool merchGroup, bool merchKit, out string exceptionStr) => throw new NotSupportedException();

        public string GetDatabaseVersion(int workspaceId, out string exceptionStr) => throw new NotImplementedException();

        public string GetWebXmlVersion(int workspaceId, out string exceptionStr) => throw new NotSupportedException();

        public DateTime GetWebXmlDateTime(int workspaceId, out string exceptionStr) => throw new NotSupportedException();

        public bool PushWebXMLDateTimeForeward(int workspaceId, out string exceptionStr) => throw new NotImplementedException();

        public URWebChangeLog[] GetReportsWebChangeLog(int workspaceId, out string exceptionStr) => throw new NotSupportedException();

        public string LookupTextInSearchType(int workspaceId, int searchTypeId, string value, int fpId, out string exceptionStr) => throw new NotSupportedException();

        public CalendarEventFunctionOutput[] GetTodayAlerts(int workspaceId, int userId, int fpId, out string exceptionStr) => throw new NotSupportedException();

        public bool IsAlertSent(int workspaceId, string eventText, DateTime eDate, DateTime eTime, string email, string mobile) => throw new NotSupportedException();

        public void LogSentAlert(int workspaceId, string eventText, DateTime eDate, DateTime eTime, string email, string mobile) => throw new NotSupportedException();
    }
}
