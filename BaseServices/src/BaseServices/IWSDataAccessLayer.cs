/*
 * Declares per-workspace data access for fiscal periods, menus, report metadata, data and charts,
 * report books, report commands, account and inventory lookups, options, appendices, web XML
 * versioning and calendar alerts. Nearly every member takes a workspace id directly, and many also
 * take the user id. Errors usually come back through an out exceptionStr. The command and
 * print-variant members add a permissionError flag, so a refused right is reported apart from
 * other failures.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using MinoTo;

namespace BaseServices
{
    public interface IWSDataAccessLayer
    {
        bool IsFiscalPeriodAccessibleForUser(int workspaceId, int fpId, int userId);

        /// <summary>
        /// SelectWorkspace calls this when it receives fiscal period 0, then applies
        /// IsFiscalPeriodAccessibleForUser to whichever id results.
        /// </summary>
        int GetLastAccessibleFPIdForUser(int workspaceId, int userId);

        int GetCurrentAccessibleFPIdForUser(int workspaceId, int userId);

        FiscalPeriod[] GetUserAccessibleFiscalPeriods(int workspaceId, int userId);

        URMenu[] GetAvailableMenus(int workspaceId, int userId);

        URMenuItem[] LoadMenu(int workspaceId, int menuId, int userId);

        URReport GetSysReportInfo(int workspaceId, int sysId, int formId, int subFormId, out string exceptionStr);

        URReport GetReportInfo(int workspaceId, int reportId, out string exceptionStr);

        URReportParam[] GetReportParams(int workspaceId, int reportId, int fpId, int userId, out string exceptionStr);

        LanlafenColumnMetaInfo[] GetReportColumns(int workspaceId, int reportId, out string exceptionStr);

        /// <summary>
        /// Validation messages come back in their own out array, separate from exceptionStr.
        /// GetReportChartData and ExportToExcel follow the same pattern.
        /// </summary>
        PaginatedStringArrayData GetReportData(DataRetrievalParams dataRetrievalParams, int userId, out string[] validationErrors, out string exceptionStr);

        PaginatedStringArrayData GetSearchTypeData(SearchTypeDataRetrievalParams dataRetrievalParams, out string exceptionStr);

        UserReport GetAllUserReportInfo(int workspaceId, int reportId, int conditionCode, int fpId, int userId, Dictionary<string, string> paramKeyValues, out string exceptionStr);

        URBook GetSysURBook(int workspaceId, int sysId, int formId, int tagId, out string exceptionStr);

        URBook GetURBook(int workspaceId, int bookId, out string exceptionStr);

        IEnumerable<URBookReport> GetURBookReports(int workspaceId, int bookId, out string exceptionStr);

        /// <summary>
        /// The four command members (if-else, set-param-value, action query and delete) take report
        /// and command ids plus parameter values. Each reports permissionError separately from
        /// exceptionStr.
        /// </summary>
        bool EvaluateIfElseCommand(int workspaceId, int reportId, int commandId, int userId, string[] paramValues, out bool permissionError, out string exceptionStr);

        string EvaluateSetParamValueCommand(int workspaceId, int reportId, int commandId, int userId, string[] paramValues, out bool permissionError, out string exceptionStr);

        /// <summary>
        /// Takes three value arrays: the command's own parameters, the report's parameters and the
        /// current row's values.
        /// </summary>
        string[] ExecuteActionQueryCommand(int workspaceId, int reportId, int commandId, int userId, string[] cmdParamValues, string[] reportParamValues, string[] currentRowValues, out bool permissionError,out string exceptionStr);

        string[][] GetEditorInputData(int workspaceId, int reportId, int commandId, string[] paramValues, int fpId, int userId, out string exceptionStr);

        string[] InsertOrModifyEditorRecord(int workspaceId, int editorId, bool insert, Dictionary<string, string> paramKeyValues, out string exceptionStr);

        /// <summary>
        /// The four dimension lookups share the trailing SP_ACC_ID, spCostAccType and sysGrpAccId
        /// filters. Alongside the search term, each takes the other three dimensions among account,
        /// cost center and project.
        /// </summary>
        PaginatedStringArrayData LookupAccounts(int workspaceId, int fpId, int userId, string searchTerm, int fAccId, int costCenterId, int projectId, bool usableAccs, SP_ACC_ID specialAccountId, int spCostAccType, int sysGrpAccId, out string exceptionStr);

        /// <summary>
        /// Returns several paginated sets for one account fullId, with activePart selecting an
        /// AccVectorPart.
        /// </summary>
        PaginatedStringArrayData[] GetAccountRelatedItems(int workspaceId, int fpId, int userId, string fullId, bool usableAccs, AccVectorPart activePart, out string exceptionStr);

        PaginatedStringArrayData LookupDetailAccounts(int workspaceId, int fpId, int userId, string searchTerm, string accountFullId, int costCenterId, int projectId, bool usableAccs, SP_ACC_ID specialAccountId, int spCostAccType, int sysGrpAccId, out string exceptionStr);

        PaginatedStringArrayData LookupCostCenters(int workspaceId, int fpId, int userId, string searchTerm, string accountFullId, int faccId, int projectId, SP_ACC_ID specialAccountId, int spCostAccType, int sysGrpAccId, out string exceptionStr);

        PaginatedStringArrayData LookupProjects(int workspaceId, int fpId, int userId, string searchTerm, string accountFullId, int faccId, int costcenterId, SP_ACC_ID specialAccountId, int spCostAccType, int sysGrpAccId, out string exceptionStr);
        
        string[] ExecuteDeleteCommand(int workspaceId, int reportId, int commandId, int userId, string[] cmdParamValues, string[] reportParamValues, string[] currentRowValues, bool onlyValidate, out bool permissionError, out string exceptionStr);

        PrintReportVariants[] GetPrintReportVariants(int workspaceId, int userId, int reportId, out bool permissionError ,out string exceptionStr);

        bool VerifySpecialAccessRight(int workspaceId, int reportId, AccessRightPos rightPos, int userId, out string exceptionStr);

        bool VerifyCommandAccessRight(int workspaceId, int reportId, int commandId, int userId, out string exceptionStr);

        string QuickPrint(int workspaceId, int fpId, int userId, int reportId, string[] paramValues, string[] paramTexts, int[] columnWidths, string[] filterExpressions, string[] sortExpressions, out string exceptionStr);

        string[] ExamineParamValidators(int workspaceId, int reportId, ParamValidatorCallPoint callPoint, string[] paramValues, out string exceptionStr);

        string GetOption(int workspaceId, int userId, LanlafenOption option, string defValue, out string exceptionStr);

        bool SetOption(int workspaceId, int userId, LanlafenOption option, string value, out string exceptionStr);

        /// <summary>
        /// Takes rows already split into a string grid. ImportFromExcel takes the same workspace,
        /// user, report, command and rebuildTempTable values, plus a file name, column names, rows
        /// to skip and a row limit.
        /// </summary>
        bool ImportData(int workspaceId, int userId, int reportId, int commandId, string[][] data, bool rebuildTempTable, out string exceptionStr);

        /// <summary>
        /// Appendices are addressed by system, form, sub-form, entity and entity fiscal period.
        /// NewBinAppendices receives the uploads as an ASP.NET Core IFormFileCollection.
        /// </summary>
        string[][] GetBinAppendices(int workspaceId, int sysId, int formId, int subFormId, int entityId, int entityFPId, int userId, out string exceptionStr);

        bool NewBinAppendices(int workspaceId, int sysId, int formId, int subFormId, int entityId, int entityFPId, int userId, Microsoft.AspNetCore.Http.IFormFileCollection files, out string exceptionStr);

        bool UpdateAppendix(int workspaceId, int sysId, int formId, int entityId, int entityFPId, int id, string newTitle, string newDescription, out string exceptionStr);
        bool DeleteAppendix(int workspaceId, int sysId, int formId, int entityId, int entityFPId, int id, out string exceptionStr);
        
        int GetSpecialAccessRightPosition(int workspaceId, int reportId, int userId, AccessRightPos rightPos, out string exceptionStr);
        
        /// <summary>
        /// Inputs are one or two horizontal column field numbers, a date grouping method and
        /// vertical columns given as strings. Validation messages come back apart from
        /// exceptionStr.
        /// </summary>
        TadbirChartData GetReportChartData(int workspaceId, int fpId, int userId, int reportId, string[] paramValues, string[] filterExpressions,
            string[] sortExpressions, int horizColumnFieldNo, int horizColumnFieldNo2, ChartDateGroupingMethod dateGroupingMethod,
            string[] verticalColumnFieldNos, out string[] validationErrors, out string exceptionStr);

        URReport[] GetUserReports(int workspaceId, int userId, out string exceptionStr);
        
        PaginatedStringArrayData LookupCustomers(int workspaceId, string searchTerm, int notType, int fpId, int active, int userId, out string exceptionStr);

        Cabinet[] LookupCabinets(int workspaceId, int stockroomId, string searchTerm, int fpId, out string exceptionStr);

        StockRoom[] LookupStockRooms(int workspaceId, string searchTerm, int fpId, int userId, out string exceptionStr);

        Merchandise[] LookupMerchs(int workspaceId, string searchTerm, int fpId, int userId, bool normalMerch, bool merchGroup, bool merchKit, out string exceptionStr);

        /// <summary>
        /// Returns the version as text. The workspace controller treats a non-blank exceptionStr as
        /// failure, parses the text as a float and refuses versions below its minimum.
        /// </summary>
        string GetDatabaseVersion(int workspaceId, out string exceptionStr);

        string GetWebXmlVersion(int workspaceId, out string exceptionStr);

        DateTime GetWebXmlDateTime(int workspaceId, out string exceptionStr);

        /// <summary>
        /// The cacherefresh endpoint passes a false result with an empty message back as a plain
        /// false.
        /// </summary>
        bool PushWebXmlDateTimeForward(int workspaceId, out string exceptionStr);

        URWebChangeLog[] GetReportsWebChangeLog(int workspaceId, out string exceptionStr);

        string LookupTextInSearchType(int workspaceId, int searchTypeId, string value, int fpId, out string exceptionStr);

        CalendarEventFunctionOutput[] GetTodayAlerts(int workspaceId, int userId, int fpId, out string exceptionStr);

        /// <summary>
        /// IsAlertSent and LogSentAlert take the same key values: event text, event date and time,
        /// email and mobile.
        /// </summary>
        bool IsAlertSent(int workspaceId, string eventText, DateTime eDate, DateTime eTime, string email, string mobile);

        void LogSentAlert(int workspaceId, string eventText, DateTime eDate, DateTime eTime, string email, string mobile);
    }
}
