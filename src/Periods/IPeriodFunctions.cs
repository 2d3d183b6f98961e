using DataAccess.Periods.Model;

namespace DataAccess.Periods;

/// <summary>
/// Reads the periods shown for a report.
/// </summary>
public interface IPeriodFunctions
{
    /// <summary>
    /// gets periods by given date and report
    /// </summary>
    /// <param name="reportId">Id of the report to get its scale type</param>
    /// <param name="from">begin of date range</param>
    /// <param name="to">end of date range</param>
    Task<List<PeriodModel>> GetPeriods(int reportId, DateOnly from, DateOnly to);
}
