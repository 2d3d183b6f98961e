/*
 * Declares creating a report timespan, either fixed by start and end dates or variable, and
 * checking whether a given name already exists.
 */
using System.ComponentModel.DataAnnotations;
using DataAccess.Periods;
using DataAccess.Reports.Model;

namespace DataAccess.Reports;

public interface IReportTimespanFunctions
{
    Task<int> CreateReportTimespan(string name, int reportId, bool fixedTimespan, int variabletimespan,
        DateTime? fixedStartdate, DateTime? fixedEnddate);

    Task<bool> CheckIfReportTimespanNameExists(string reportName);
}
