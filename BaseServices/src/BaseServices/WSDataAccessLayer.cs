/*
 * Serves workspace-level data from the database of each workspace: fiscal periods, menus and menu
 * items, user options, the database version and the web XML time stamp. Each method opens its own
 * connection through WorkspaceConnection, which looks the workspace up with the base class's
 * GetWorkspace and throws ArgumentException when it is unknown. GetOption, GetDatabaseVersion and
 * PushWebXmlDateTimeForward catch that exception and return null or false; the fiscal period and
 * menu methods let it propagate. Rights go through the base class's IsWorkspaceAccessibleForUser
 * and SEC_GetRight, and text read from the database passes through fromTadbir before it is
 * returned. The three fiscal period helpers build on GetUserAccessibleFiscalPeriods, so they share
 * its rights checks and its oldest-first order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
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

        /// <summary>
        /// The configuration, converter, image store and mail sender go to SysDataAccessLayer. It
        /// supplies the _configService and _codepageService used below.
        /// </summary>
        public WSDataAccessLayer(IConfiguration configuration, ICodepageConvertor codepageConvertor, IImgDataAccessLayer imgDataAccessLayer, ILanlafenPrint lanlafenPrint, IEmailSender emailSender)
            : base(configuration, codepageConvertor, imgDataAccessLayer, emailSender)
        {
            _printService = lanlafenPrint;
        }

        /// <summary>
        /// Opens the database of the workspace: the file name of its MdbPath1 without the extension,
        /// on the SysConnection server.
        /// </summary>
        private SqlConnection WorkspaceConnection(int workspaceId)
        {
            // A null result from GetWorkspace becomes an ArgumentException whose message names the
            // workspace id, before any connection is built.
            var workspace = GetWorkspace(workspaceId, true) ?? throw new ArgumentException($"اطلاعاتی برای شرکت با شناسه {workspaceId} وجود ندارد.");
            // Only the catalog changes: server and credentials come from SysConnection, and the
            // catalog is the workspace's MdbPath.
            var builder = new SqlConnectionStringBuilder(_configService.GetConnectionString("SysConnection")) { InitialCatalog = workspace.MdbPath };
            var connection = new SqlConnection(builder.ToString());
            // Returned already open. Each caller owns the connection and disposes it through a
            // using declaration.
            connection.Open();
            return connection;
        }

        /// <summary>
        /// True only when fpId is among the accessible periods. A user without workspace access or
        /// the fiscal period form right therefore gets false for every id.
        /// </summary>
        public bool IsFiscalPeriodAccessibleForUser(int workspaceId, int fpId, int userId) => GetUserAccessibleFiscalPeriods(workspaceId, userId).Any(fp => fp.Id == fpId);

        /// <summary>
        /// The periods are ordered by StartDate, so the last is the one that starts latest. Returns
        /// 0 when the list is empty.
        /// </summary>
        public int GetLastAccessibleFPIdForUser(int workspaceId, int userId) => GetUserAccessibleFiscalPeriods(workspaceId, userId).LastOrDefault()?.Id ?? 0;

        /// <summary>
        /// The accessible fiscal period that holds today, else the last one; 0 when there is none.
        /// </summary>
        public int GetCurrentAccessibleFPIdForUser(int workspaceId, int userId)
        {
            // Read once, so the search and the fallback see the same list and the rights are
            // checked only once.
            var fiscalPeriods = GetUserAccessibleFiscalPeriods(workspaceId, userId);
            // Both bounds are inclusive and compared with DateTime.Today, which is midnight. A
            // period whose EndDate is today at 00:00 still matches, but one whose StartDate is
            // later today does not match yet. With no match, the latest-starting period is used.
            return (fiscalPeriods.FirstOrDefault(fp => fp.StartDate <= DateTime.Today && DateTime.Today <= fp.EndDate) ?? fiscalPeriods.LastOrDefault())?.Id ?? 0;
        }

        /// <summary>
        /// The fiscal periods of the workspace, oldest first, when the user may open the workspace and view the fiscal
        /// period form; none otherwise.
        /// </summary>
        public FiscalPeriod[] GetUserAccessibleFiscalPeriods(int workspaceId, int userId)
        {
            using SqlConnection connection = WorkspaceConnection(workspaceId);
            // The connection opens first, so an unknown workspace throws before any rights check.
            // The user then needs both workspace access and the VIEW right on the fiscal period
            // form of the fiscal subsystem.
            if (!IsWorkspaceAccessibleForUser(workspaceId, userId) || !SEC_GetRight(SubSystems.FISCAL_SYS, ACC_FORM.AF_FISCALPERIOD, AccessRightPos.VIEW_POS, userId))
                return new FiscalPeriod[0];
            // ORDER BY StartDate gives the oldest-first order that the last-period and fallback
            // lookups above rely on.
            var fiscalPeriods = connection.Query<FiscalPeriod>("SELECT Id, Name, StartDate, EndDate FROM __FiscalPeriod__ ORDER BY StartDate").ToArray();
            // Names are stored in the database form and converted to Unicode in place before they
            // are returned.
            foreach (var fp in fiscalPeriods)
                fp.Name = _codepageService.fromTadbir(fp.Name);
            return fiscalPeriods;
        }

        /// <summary>
        /// The menus that hold at least one normal item the user may open.
        /// </summary>
        public URMenu[] GetAvailableMenus(int workspaceId, int userId)
        {
            using SqlConnection connection = WorkspaceConnection(workspaceId);
            // Every menu is read before any rights check; the filtering is done per menu by
            // LoadMenu.
            var menus = connection.Query<URMenu>("SELECT Id, Title FROM __URMenu__ ORDER BY Id").ToArray();
            foreach (var menu in menus)
                menu.Title = _codepageService.fromTadbir(menu.Title);
            // LoadMenu opens its own connection and reads the items again for each menu, so this
            // takes one extra query per menu plus the rights checks. A menu with no normal item
            // the user may open is dropped. When the user lacks workspace access, every menu is
            // dropped, because LoadMenu then returns no items.
            return menus.Where(menu => LoadMenu(workspaceId, menu.Id, userId).Any(item => item.ItemType == MenuItemType.URMIT_NORMAL)).ToArray();
        }

        /// <summary>
        /// The items of a menu: popups and separators, and the normal items whose right the user holds; none when the
        /// user may not open the workspace.
        /// </summary>
        public URMenuItem[] LoadMenu(int workspaceId, int menuId, int userId)
        {
            using SqlConnection connection = WorkspaceConnection(workspaceId);
            // Checked after the connection opens, so an unknown workspace throws instead of
            // returning an empty array.
            if (!IsWorkspaceAccessibleForUser(workspaceId, userId))
                return new URMenuItem[0];
            // Items come back in Id order, and titles are converted in place.
            var items = connection.Query<URMenuItem>("SELECT Id, ParentId, Title, ItemType, ReportId, SysId, FormId, AccessType FROM __URMenuItem__ WHERE MenuId = @menuId ORDER BY Id", new { menuId }).ToArray();
            foreach (var item in items)
                item.Title = _codepageService.fromTadbir(item.Title);
            // Any item whose type is not URMIT_NORMAL passes unchecked. A normal item stays only
            // if SEC_GetRight grants the user that item's own subsystem, form and access type.
            return items.Where(item => item.ItemType != MenuItemType.URMIT_NORMAL || SEC_GetRight(item.SysId, item.FormId, (int)item.AccessType, userId)).ToArray();
        }

        /// <summary>
        /// These members throw before any out parameter is assigned, so callers get
        /// NotSupportedException rather than a null with exceptionStr set.
        /// </summary>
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

        public string[] ExamineParamValidators(int workspaceId, int reportId, ParamValidatorCallPoint callPoint, string[] paramValues, out string exceptionStr) => throw new NotSupportedException();

        /// <summary>
        /// The user's value of the option in the workspace, defValue when the user has none; null on error.
        /// </summary>
        public string GetOption(int workspaceId, int userId, LanlafenOption option, string defValue, out string exceptionStr)
        {
            // Set first, so it is empty on every path that succeeds.
            exceptionStr = "";
            try
            {
                using SqlConnection connection = WorkspaceConnection(workspaceId);
                // The enum value of the option is its row Id, and rows are kept per user, so one
                // user's value never answers for another.
                var value = connection.QueryFirstOrDefault<string>("SELECT OptionValue FROM __Option__ WHERE Id = @id AND UserId = @userId", new { id = (int)option, userId });
                // No row, or a row whose OptionValue is NULL, gives defValue, or an empty string
                // when defValue is null too. E.g. with no row and defValue "1" the result is "1".
                // A stored value is converted from the database form.
                return value == null ? defValue ?? "" : _codepageService.fromTadbir(value);
            }
            catch (Exception ex)
            {
                // This also catches the ArgumentException WorkspaceConnection throws for an
                // unknown workspace. Null, not defValue, marks the error.
                exceptionStr = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Throws like the members above, so options can be read here but not written.
        /// </summary>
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

        public string GetDatabaseVersion(int workspaceId, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using SqlConnection connection = WorkspaceConnection(workspaceId);
                // Takes DBVersion from the first row the server returns, with no ORDER BY. An
                // empty table also gives null, but with exceptionStr still empty, which tells it
                // apart from a failure.
                return connection.QueryFirstOrDefault<string>("SELECT DBVersion FROM __DBInfo__");
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Reading the stamp back is not supported here, only moving it forward.
        /// </summary>
        public string GetWebXmlVersion(int workspaceId, out string exceptionStr) => throw new NotSupportedException();

        public DateTime GetWebXmlDateTime(int workspaceId, out string exceptionStr) => throw new NotSupportedException();

        /// <summary>
        /// Moves the workspace's web XML time stamp to now, so that clients reload what they cached before it.
        /// </summary>
        public bool PushWebXmlDateTimeForward(int workspaceId, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using SqlConnection connection = WorkspaceConnection(workspaceId);
                // Updates every row of __DBInfo__ with the database server's clock. Zero affected
                // rows means the table is empty, and that is reported as a failure with a message
                // rather than an exception.
                if (connection.Execute("UPDATE __DBInfo__ SET WebXmlDateTime = GETDATE()") > 0)
                    return true;
                exceptionStr = "اطلاعات پایگاه داده\u200Cهای شرکت یافت نشد.";
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
            }
            // Reached both when no row was updated and after an exception; in either case
            // exceptionStr holds the reason.
            return false;
        }

        public URWebChangeLog[] GetReportsWebChangeLog(int workspaceId, out string exceptionStr) => throw new NotSupportedException();

        public string LookupTextInSearchType(int workspaceId, int searchTypeId, string value, int fpId, out string exceptionStr) => throw new NotSupportedException();

        public CalendarEventFunctionOutput[] GetTodayAlerts(int workspaceId, int userId, int fpId, out string exceptionStr) => throw new NotSupportedException();

        public bool IsAlertSent(int workspaceId, string eventText, DateTime eDate, DateTime eTime, string email, string mobile) => throw new NotSupportedException();

        public void LogSentAlert(int workspaceId, string eventText, DateTime eDate, DateTime eTime, string email, string mobile) => throw new NotSupportedException();
    }
}
