using System.ComponentModel.DataAnnotations;
using DataAccess.Periods;
using DataAccess.Reports.Model;

namespace DataAccess.Reports;

/// <summary>
/// Report specific functions. Use ReportTimespanFunctions to manage timespan related data
/// </summary>
public interface IReportFunctions
{
    #region create functions

    /// <summary>
    /// Returns the id of the new report.
    /// </summary>
    Task<int> CreateReportAsync(ReportModel report);


    /// <summary>
    /// Creates a new report field connection
    /// </summary>
    Task<int> CreateReportFieldConfig(int index, int reportId, int fieldId, string color, bool bold, bool cursive,
        bool underlined, string bgColor);

    #endregion

    #region update functions

    /// <summary>
    /// updates the reports type default setting
    /// </summary>
    /// <param name="reportId">where to update</param>
    /// <param name="timespanId">what to set</param>
    Task<int> UpdateReportsDefaultTimespanAsync(int reportId, int timespanId);

    Task<int> UpdateReportAsync(ReportModel report);
    Task<int> UpdateReportAsync(int id, string name,
        int? idBetriebszweige, bool daily, bool weekly, bool monthly, bool quarterly, bool yearly, bool allowsCustomTimespans,
        int defaultTimespan, DateTime? fixedStartdate, DateTime? fixedEnddate, TimespanTypes timespanType);

    #endregion

    #region read functions

    /// <summary>
    /// Reads all reports.
    /// </summary>
    Task<List<ReportModel>> GetReports();
    
    Task<ReportModel> GetReportById(int reportId);

    /// <summary>
    /// Gets all timespans that are currently associated with a report.
    /// Read only from tbl_reports_timespans
    /// </summary>
    Task<List<ReportTimespan>> GetTimespansByReportIdWithGlobals(int reportId);

    /// <summary>
    /// Gets timespans that are acquire to report (with reportId), but not read from tbl_reports_timespans (are global types)
    /// </summary>
    Task<List<ReportTimespan>> GetTimespansByReportId(int reportId);

    /// <summary>
    /// Gets only the in dashboard displayed timespans by reportId
    /// </summary>
    Task<List<ReportTimespan>> GetDashboardTimespansByReportId(int reportId);

    #endregion

    /// <summary>
    /// Writes one row of the report's timespan order.
    /// </summary>
    Task<int> SaveNewTimespanOrderRow(int reportId, int timespanId, int sortIndex);
    /// <summary>
    /// Deletes the report's timespan order, so it must be called before SaveNewTimespanOrderRow
    /// writes the new order.
    /// </summary>
    Task<int> ClearCurrentTimespanOrderOfReport(int reportId);
    Task<bool> CheckIfReportNameExists(string reportName);
    Task DeleteReport(int id);
    /// <summary>
    /// Looks up reports whose names match the given regex.
    /// </summary>
    Task<List<ReportModel>> GetByNameRegex(string searchValue);
    /// <summary>
    /// Removes every report.
    /// </summary>
    Task DeleteAllReports();
}
