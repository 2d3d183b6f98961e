/*
 * Carries one report as read by the report queries; Dapper fills each property from the column or
 * alias of the same name.
 */
using DataAccess.Category.Model;

namespace DataAccess.Reports.Model
{
    public class ReportModel
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public int? Id_betriebszweige { get; set; }
        public bool Daily { get; set; }
        public bool Weekly { get; set; }
        public bool Monthly { get; set; }
        public bool Quarterly { get; set; }
        public bool Yearly { get; set; }
        /// <summary>
        /// Filled from the joined default timespan's variableTimespan column by GetReports and
        /// GetReportById.
        /// </summary>
        public int DefaultTimespan { get; set; }
        public DateTime? FixedStartdate { get; set; }
        public DateTime? FixedEnddate { get; set; }
        public TimespanTypes TimespanType { get; set; }
        public bool AllowsCustomTimespans { get; set; }
        public int IdOfDefaultTimespan { get; set; }
    }
}
