/*
 * Creates rows in tbl_reportTimespans and checks timespan names, using the shared SqlDataAccess.
 * The id of a new row is taken afterwards as the table's highest ID.
 */
namespace DataAccess.Reports.Classes
{
    public class ReportTimespanFunctions : IReportTimespanFunctions
    {
        private readonly SqlDataAccess _db;
        public ReportTimespanFunctions(SqlDataAccess db)
        {
            _db = db;
        }


        #region Report Timespans

        /// <summary>
        /// Inserts one timespan for reportId with every given value, then returns the highest ID
        /// read after the insert as the new row's id.
        /// </summary>
        public async Task<int> CreateReportTimespan(string name, int reportId, bool fixedTimespan, int variabletimespan, DateTime? fixedStartdate, DateTime? fixedEnddate)
        {
            string query = @"insert into tbl_reportTimespans (name, id_tbl_reports, fixedtimespan, variabletimespan, fixedstartdate, fixedenddate) values(@name, @reportId, @fixedTimespan, @variabletimespan, @fixedStartdate, @fixedEnddate);";

            await _db.SaveData(query,
                new
                {
                    name,
                    reportId,
                    fixedTimespan,
                    variabletimespan,
                    fixedStartdate,
                    fixedEnddate
                });

            return await GetMaxIdFromReportTimespanTable();
        }


        private async Task<int> GetMaxIdFromReportTimespanTable()
        {
            string query = @"SELECT MAX(ID) as ID FROM tbl_reportTimespans;";

            var result = await _db.LoadData<dynamic, dynamic>(query, new { });

            // MAX returns a single row, so this branch returns its ID; 0 is only the fallback when
            // the result does not have exactly one row.
            if (result.Count == 1)
            {
                return result[0].ID;
            }

            return 0;
        }

        #endregion

        /// <summary>
        /// Checks the name against all timespans, report-specific and global alike, not only those
        /// of one report.
        /// </summary>
        public async Task<bool> CheckIfReportTimespanNameExists(string timespanName)
        {
            string query = @"SELECT ID FROM tbl_reportTimespans WHERE name = @timespanName";

            return (await _db.LoadData<int, dynamic>(query, new { timespanName })).Count > 0;
        }
    }
}
