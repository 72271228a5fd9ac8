/*
 * Declares the reads and writes of an employee's payroll data: printed pay stubs and decrees,
 * pay-stub and decree lists, leave, loans, missions, and timesheet entries, confirmations and
 * reports. Every call except IsPersonnelActive also returns a string through an out parameter, so
 * callers must read it beside the result. Lists come in two shapes, either a page window
 * (startFrom and pageSize, or rowOffset and pageSize) or a from–to date range. Several timesheet
 * calls take the workspace id explicitly as wsId, while the others carry their settings in a
 * parameter object.
 */
using System;
using MinoTo;

namespace PayrollServices.Services
{
    /// <summary>
    /// Pay-stub, decree, leave, loan, mission and timesheet data of the payroll workspace.
    /// </summary>
    public interface IPayrollDbAccessLayer
    {
        string PrintPayStub(int personnelId, int code, bool backPay, out string exceptionStr);
        string PrintPayHokm(int personnelId, int hokmCode, out string exceptionStr);
        PersonnelInfo GetPersonnelInfo(int PersonnelId, out string exception);
        bool IsPersonnelActive(int PersonnelId);
        /// <summary>
        /// Paged overload, which selects a window of stubs by startFrom and pageSize; the overload
        /// below selects by a from–to date range instead.
        /// </summary>
        PayStub[] GetPayStubList(int PersonnelId, PayStubType type, int startFrom, int pageSize, out string exception);
        PayStub[] GetPayStubList(int PersonnelId, PayStubType type, DateTime from, DateTime to, out string exception);
        /// <summary>
        /// samplePayStubId names one stub, and the detailed back-pay stubs returned for it are
        /// paged the same way as GetPayStubList.
        /// </summary>
        PayStub[] GetDetailedBackPayStubs(int PersonnelId, int samplePayStubId, int startFrom, int pageSize, out string exception);
        PayUnseenData GetPayUnSeenDataList(int PersonnelId, out string exception);
        PayHokm[] GetPersonnelPayHokmList(int PersonnelId, int startFrom, int pageSize, out string exception);
        PayHokm[] GetPersonnelPayHokmList(int PersonnelId, DateTime from, DateTime to, out string exception);
        PayVacation[] GetMorCardex(int PersonnelId, DateTime from, DateTime to, out string exception);
        VacationResult GetVacationReport(int PersonnelId, DateTime from, DateTime to, out string exception);
        PayEmpLoan[] GetLoansList(int PersonnelId, bool onlyActive, out string exception);
        PayMission[] GetPersonnelPayMissionList(int PersonnelId, DateTime from, DateTime to, out string exception);
        PersonnelInfo GetTSPersonnelInfo(int PersonnelId, int wsId, out string exception);
        PayTSPersonnelAccessRights GetTSPersonnelRights(int prsId, int wsId, out string exception);
        PayTSTimeSheetQuery[] GetPayTimeSheet(int PersonnelId, PayTSTimeSheetParams timeSheetParams, out string exception);
        /// <summary>
        /// The write calls (delete, update, insert, confirm) report their outcome as a bool, with
        /// the out string beside it.
        /// </summary>
        bool DeleteTimesheet(int personnelId, int selectedTimesheet, int wsId, out string exception);
        bool UpdateTimesheet(int personnelId, PayTSTimeSheet tsApply, out string exception);
        TSUnusedHour[] GetUnusedHours(int personnelId, DateTime from, DateTime to, int wsId, out string exception);
        TSApplyFormData GetTSApplyFormData(int personnelId, int wsId, out string exception);
        bool InsertTSApply(int personnelId, PayTSTimeSheet tsApply, out string exception);
        TSIO[] GetTSIO(int personnelId, DateTime from, DateTime to, int wsId, out string exception);
        /// <summary>
        /// reportStatus and roleType are passed through as plain integers, and the result is paged
        /// by rowOffset and pageSize within workspace wsId.
        /// </summary>
        TSDetails[] GetTSConfirm(int personnelId, DateTime from, DateTime to, int reportStatus, int roleType, int rowOffset, int pageSize, int wsId, out string exception);
        bool TSConfirm(TSConfirmParams tsConfirmParams, int personnelId, out string exception);
        TSDetails[] GetTSDetails(int personnelId, PayTSDetailsParams tsDetailsparams, out string exception);
        PayTSGroupReportPrjPrs[] GetTSGroupReportPrjPrs(int personnelId, TSGroupReportPrjPrsParams tsGroupReportPrjPrsParams, out string exception);
        TSIOReport[] GetTSIOReport(int personnelId, DateTime from, DateTime to, int userId, int roleType, int ioType, int rowOffset, int pageSize, int wsId, out string exception);
    }
}
