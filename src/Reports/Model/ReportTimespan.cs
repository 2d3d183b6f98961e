/*
 * Holds one timespan definition as loaded by the timespan queries; only
 * GetTimespansByReportIdWithGlobals fills isDefault.
 */
namespace DataAccess.Reports.Model
{
    public class ReportTimespan
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public int Id_tbl_reports { get; set; }
        public bool FixedTimespan { get; set; }
        public int VariableTimespan { get; set; }
        public DateTime? FixedStartdate { get; set; }
        public DateTime? FixedEnddate { get; set; }
        public int isDefault { get; set; }
    }
}
