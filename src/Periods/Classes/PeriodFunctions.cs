/*
 * Looks up the periods of the id_betriebszweige group that a report belongs to, keeping those that
 * start or end inside a date range.
 */
using DataAccess.Periods.Model;

namespace DataAccess.Periods.Classes
{
    public class PeriodFunctions : IPeriodFunctions
    {
        readonly SqlDataAccess _db;

        public PeriodFunctions(SqlDataAccess db)
        {
            _db = db;
        }


        public async Task<List<PeriodModel>> GetPeriods(int reportId, DateOnly from, DateOnly to)
        {
            // A period matches when its start or its end lies within the range, bounds included. A
            // period that begins before the range and ends after it is not returned. The subquery
            // takes the group id from the report.
            const string query = "select * from tbl_periods where id_betriebszweige = (select id_betriebszweige from tbl_reports where ID = @reportId) and (startdate between str_to_date(@from, '%e.%m.%Y') and str_to_date(@to, '%e.%m.%Y')or (enddate between str_to_date(@from, '%e.%m.%Y') and str_to_date(@to, '%e.%m.%Y')));";
            // The dates are passed as d.M.yyyy strings so that str_to_date with '%e.%m.%Y' can
            // parse them. For example, day 5 of month 3 gives "5.3." followed by the year.
            return await _db.LoadData<PeriodModel, object>(query, new { reportId, from = from.ToString("d.M.yyyy"), to = to.ToString("d.M.yyyy") });
        }
    }
}
