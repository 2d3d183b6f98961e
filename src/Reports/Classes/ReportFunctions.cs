/*
 * Reads and writes report definitions in MySQL through the shared SqlDataAccess. It creates and
 * updates reports, their field formatting rows, their default timespan and the per-report ordering
 * of timespans, and it deletes reports together with their dependent rows. Each method sends
 * parameterized SQL and leaves transaction control to the caller, except that the delete paths
 * call Rollback on failure. The read queries left-join the default timespan and betriebszweige
 * tables, so a report without either still comes back. Dapper fills ReportModel by matching the
 * aliased column names to property names.
 */
using DataAccess.Reports.Model;

namespace DataAccess.Reports.Classes
{
    public class ReportFunctions : IReportFunctions
    {
        private readonly SqlDataAccess _db;
        private readonly IReportTimespanFunctions _reportTimespanFunctions;

        public ReportFunctions(SqlDataAccess db, IReportTimespanFunctions reportTimespanFunctions)
        {
            _db = db;
            _reportTimespanFunctions = reportTimespanFunctions;
        }

        #region Report
        /// <summary>
        /// Unpacks the model into the parameter overload and returns the new report's id.
        /// </summary>
        public async Task<int> CreateReportAsync(ReportModel report)
        {
            return await CreateReportAsync(
                report.Name, report.Id_betriebszweige, report.Daily, report.Weekly, report.Monthly, report.Quarterly, report.Yearly,
                report.AllowsCustomTimespans, report.DefaultTimespan, report.FixedStartdate, report.FixedEnddate, report.TimespanType
            );
        }

        /// <summary>
        /// Inserts one tbl_reports row and returns its auto-increment id. SaveDataAndGetId reads
        /// that id with LAST_INSERT_ID on the same session.
        /// </summary>
        public async Task<int> CreateReportAsync(string name, int? idBetriebszweige, bool daily, bool weekly, bool monthly, bool quarterly, bool yearly, bool allowsCustomTimespans, 
            int defaultTimespan, DateTime? fixedStartdate, DateTime? fixedEnddate, TimespanTypes timespanType)
        {
            string query = @"insert into tbl_reports(name, daily, weekly, monthly, quarterly, yearly, id_betriebszweige, allowsCustomTimespans) values(@name, @daily, @weekly, @monthly, @quarterly, @yearly, @idBetriebszweige, @allowsCustomTimespans)";
            int reportId = await _db.SaveDataAndGetId(query,
                new
                {
                    name,
                    idBetriebszweige,
                    daily,
                    weekly,
                    monthly,
                    quarterly,
                    yearly,
                    allowsCustomTimespans
                });

            // LAST_INSERT_ID yields 0 when the statement generated no id, so 0 is treated as a
            // failed insert, and the German error message names the report.
            if (reportId == 0)
            {
                throw new Exception("Der Bericht " + name + " konnte nicht erstellt werden");
            }

            return reportId;
        }


        /// <summary>
        /// Unpacks the model, including the Id that selects the row to update, and returns the
        /// affected-row count.
        /// </summary>
        public async Task<int> UpdateReportAsync(ReportModel report)
        {
            return await UpdateReportAsync(
                report.Id, report.Name, report.Id_betriebszweige, report.Daily, report.Weekly, report.Monthly, report.Quarterly, report.Yearly,
                report.AllowsCustomTimespans, report.DefaultTimespan, report.FixedStartdate, report.FixedEnddate, report.TimespanType
            );
        }

        public async Task<int> UpdateReportAsync(int id, string name, int? idBetriebszweige, bool daily, bool weekly, bool monthly, bool quarterly, bool yearly, bool allowsCustomTimespans, 
            int defaultTimespan, DateTime? fixedStartdate, DateTime? fixedEnddate, TimespanTypes timespanType)
        {
            string query = @"UPDATE tbl_reports SET name = @name, daily = @daily, weekly = @weekly, monthly = @monthly, quarterly = @quarterly, yearly = @yearly, id_betriebszweige = @idBetriebszweige, allowsCustomTimespans = @allowsCustomTimespans WHERE ID = @id";

            int result = await _db.SaveData(query, new
            {
                id,
                name,
                idBetriebszweige,
                daily,
                weekly,
                monthly,
                quarterly,
                yearly,
                allowsCustomTimespans
            });

            // A count of 0, for example when no report has the given id, is raised as an error
            // instead of being returned.
            if (result == 0)
            {
                throw new Exception("Der Bericht " + name + " konnte nicht bearbeitet werden");
            }

            return result;
        }
        #endregion

        #region ReportFields
        /// <summary>
        /// Adds one display row that links a field to a report at a given position, with text
        /// colour, bold, cursive and underlined flags and a background colour. It returns the
        /// affected-row count (1 on success), not an id.
        /// </summary>
        public async Task<int> CreateReportFieldConfig(int index, int reportId, int fieldId, string color, bool bold, bool cursive, bool underlined, string bgColor)
        {
            // `index` is backtick-quoted because INDEX is a reserved word in MySQL.
            string query = @"insert into tbl_reports_fields(`index`, id_tbl_reports, id_tbl_fields, color, bold, cursive, underlined, bgColor) values(@index, @reportId, @fieldId, @color, @bold, @cursive, @underlined, @bgColor);";

            return await _db.SaveData(query, new
            {
                index,
                reportId,
                fieldId,
                color,
                bold,
                cursive,
                underlined,
                bgColor
            });
        }
        #endregion

        #region Default Timespan
        /// <summary>
        /// Points the report at the timespan row that serves as its default; GetReports and
        /// GetReportById read that row back through their join. The affected-row count is returned
        /// without being checked.
        /// </summary>
        public async Task<int> UpdateReportsDefaultTimespanAsync(int reportId, int timespanId)
        {
            string query = @"update tbl_reports set id_tbl_reportTimespans = @timespanId where ID = @reportId;";

            return await _db.SaveData(query, new
            {
                reportId,
                timespanId,
            });
        }
        #endregion

        #region Get
        public async Task<List<ReportModel>> GetReports()
        {
            // The left joins keep reports that have no betriebszweige entry or no default
            // timespan. The default timespan's columns are aliased to ReportModel property names,
            // so variableTimespan fills DefaultTimespan and fixedTimespan fills TimespanType.
            string query = @"select r.*, r.id_tbl_reportTimespans as IdOfDefaultTimespan, rt.variableTimespan as defaultTimespan, rt.fixedStartdate, rt.fixedEnddate, rt.fixedTimespan as timespanType, b.BZ_ID from tbl_reports r left join betriebszweige b on r.id_betriebszweige = b.ID left join tbl_reportTimespans rt on r.id_tbl_reportTimespans = rt.ID order by name;";

            return await _db.LoadData<ReportModel, dynamic>(query, new { });
        }

        public async Task<ReportModel> GetReportById(int reportId)
        {
            string query = @"select r.*, r.id_tbl_reportTimespans as IdOfDefaultTimespan, rt.variableTimespan as defaultTimespan, rt.fixedStartdate, rt.fixedEnddate, rt.fixedTimespan as timespanType, b.BZ_ID from tbl_reports r left join betriebszweige b on r.id_betriebszweige = b.ID left join tbl_reportTimespans rt on r.id_tbl_reportTimespans = rt.ID where r.ID = @reportId order by name;";

            var reportList = await _db.LoadData<ReportModel, dynamic>(query, new { reportId });

            // An unknown id throws ArgumentException instead of returning null, so callers need no
            // null check.
            if (reportList.Count < 1)
            {
                throw new ArgumentException($"No data found for given reportId ({reportId})", nameof(reportId));
            }

            return reportList[0];
        }

        /// <summary>
        /// searchValue is a MySQL regular expression matched anywhere in the name. For example,
        /// '^Sales' matches names starting with Sales, and 'Q[1-4]' matches any name containing Q1
        /// to Q4. Only tbl_reports columns are selected, so the properties filled from the joined
        /// timespan table keep their defaults.
        /// </summary>
        public async Task<List<ReportModel>> GetByNameRegex(string searchValue)
        {
            return await _db.LoadData<ReportModel, dynamic>(@"select * from tbl_reports WHERE name REGEXP @searchValue;", new { searchValue });
        }

        #endregion

        #region Report Timespans

        /// <summary>
        /// Returns this report's own timespans plus the global ones, whose id_tbl_reports is null.
        /// isDefault counts how many reports of any kind use the row as their default, so any value
        /// above 0 marks it as some report's default.
        /// </summary>
        public async Task<List<ReportTimespan>> GetTimespansByReportIdWithGlobals(int reportId)
        {
            // MySQL sorts NULL lowest, so ordering the negated sortIndex descending lists sorted
            // rows first, in ascending sortIndex, and unsorted rows after them. Example: sortIndex
            // 1, 2 and none give -1, -2 and NULL, in that order. Ties put the report's own rows
            // ("is null" = 0) before global rows (1).
            string query = @"select rt.*, (select count(r.ID) from tbl_reports r where r.id_tbl_reportTimespans = rt.ID) as isDefault from tbl_reportTimespans rt left join tbl_reportTimespan_sorting sortTimespan on rt.ID = sortTimespan.id_tbl_reportTimespans and @reportId = sortTimespan.id_tbl_reports where rt.id_tbl_reports = @reportId or rt.id_tbl_reports is null order by -sortTimespan.sortIndex DESC, rt.id_tbl_reports is null;";

            // For reportId 0 the sorting join and the ordering are dropped, so rows come back in
            // no guaranteed order.
            if (reportId == 0)
            {
                query = @"select rt.*, (select count(r.ID) from tbl_reports r where r.id_tbl_reportTimespans = rt.ID) as isDefault from tbl_reportTimespans rt where rt.id_tbl_reports = @reportId or rt.id_tbl_reports is null;";
            }

            return await _db.LoadData<ReportTimespan, dynamic>(query, new { reportId });
        }

        /// <summary>
        /// Selects the same rows as GetTimespansByReportIdWithGlobals but without the isDefault
        /// count or any ordering, so isDefault stays 0.
        /// </summary>
        public async Task<List<ReportTimespan>> GetTimespansByReportId(int reportId)
        {
            string query = @"select * from tbl_reportTimespans where id_tbl_reports = @reportId or id_tbl_reports is null;;";

            return await _db.LoadData<ReportTimespan, dynamic>(query, new { reportId });
        }

        /// <summary>
        /// Reads the timespan settings of the dashboard cells that show this report and reshapes
        /// them as ReportTimespan. FixedTimespan is true for any timespanType other than
        /// 'variable', and defaultTimespan becomes VariableTimespan. Name and isDefault are not
        /// selected and keep their defaults.
        /// </summary>
        public async Task<List<ReportTimespan>> GetDashboardTimespansByReportId(int reportId)
        {
            string query = @"select ID, id_tbl_reports, timespanType != 'variable' as FixedTimespan, defaultTimespan as VariableTimespan, fixedStartdate, fixedEnddate from tbl_dashboardCells where id_tbl_reports = @reportId;";

            return await _db.LoadData<ReportTimespan, dynamic>(query, new { reportId });
        }

        #region Order Hyperlinks

        /// <summary>
        /// Stores one position in a report's timespan ordering, which
        /// GetTimespansByReportIdWithGlobals sorts by. To rewrite an ordering, call
        /// ClearCurrentTimespanOrderOfReport first and then this method once per timespan;
        /// otherwise old and new rows coexist and the sorting join returns a timespan twice.
        /// </summary>
        public async Task<int> SaveNewTimespanOrderRow(int reportId, int timespanId, int sortIndex)
        {
            string query = "INSERT INTO tbl_reportTimespan_sorting (id_tbl_reports, id_tbl_reportTimespans, sortIndex) VALUES (@reportId, @timespanId, @sortIndex);";

            return await _db.SaveData(query, new { reportId, timespanId, sortIndex });
        }

        /// <summary>
        /// Deletes every ordering row of the report and returns how many were removed; the report's
        /// timespans then fall back to unsorted order.
        /// </summary>
        public async Task<int> ClearCurrentTimespanOrderOfReport(int reportId)
        {
            string query = @"DELETE FROM tbl_reportTimespan_sorting WHERE id_tbl_reports = @reportId";

            return await _db.SaveData(query, new { reportId });
        }

        #endregion

        #endregion


        /// <summary>
        /// Returns the highest report ID, or 0 when the query does not yield exactly one row.
        /// </summary>
        private async Task<int> GetMaxIdFromReportTable()
        {
            string query = @"SELECT MAX(ID) as ID FROM tbl_reports;";

            var result = await _db.LoadData<dynamic, dynamic>(query, new { });

            if (result.Count == 1)
            {
                return result[0].ID;
            }

            return 0;
        }

        /// <summary>
        /// True when at least one report has exactly this name.
        /// </summary>
        public async Task<bool> CheckIfReportNameExists(string reportName)
        {
            string query = @"SELECT ID FROM tbl_reports WHERE name = @reportName";

            return (await _db.LoadData<int, dynamic>(query, new { reportName })).Count > 0;
        }

        /// <summary>
        /// Deletes a report and the rows that belong to it, but refuses while any report page still
        /// lists it. The report's default-timespan pointer is cleared before its timespans are
        /// deleted, then its field rows go, and the report row is deleted last.
        /// </summary>
        public async Task DeleteReport(int id)
        {
            try
            {
                string queryPages = @"SELECT rp.name FROM tbl_reportPages_reports rpr JOIN tbl_reportPages rp on rp.ID = rpr.id_tbl_reportPages WHERE id_tbl_reports = @id;";
                var resultPages = await _db.LoadData<string, dynamic>(queryPages, new { id });

                if (resultPages.Count > 0)
                {
                    string reportPages = "";
                    // Joins the page names with ", " for the error message; for example, pages A
                    // and B give "A, B".
                    for (int i = 0; i < resultPages.Count; i++)
                    {
                        reportPages += $"{resultPages[i]}";
                        if (i != resultPages.Count - 1)
                        {
                            reportPages += ", ";
                        }
                    }
                    throw new Exception("Der Bericht ist noch folgenden Berichtsseiten zugeordnet: " + reportPages);
                }

                // Cleared first so the report no longer points at a timespan row that the next
                // statement deletes.
                string queryDefaultTimespan = @"update tbl_reports set id_tbl_reportTimespans = null where ID = @id;";
                await _db.LoadData<int, dynamic>(queryDefaultTimespan, new { id });

                string queryTimespans = @"delete from tbl_reportTimespans where id_tbl_reports = @id;";
                await _db.LoadData<int, dynamic>(queryTimespans, new { id });

                string queryFields = @"delete from tbl_reports_fields where id_tbl_reports = @id";
                await _db.LoadData<int, dynamic>(queryFields, new { id });

                string query = @"delete from tbl_reports where ID = @id";
                await _db.LoadData<int, dynamic>(query, new { id });

            }catch(Exception e)
            {
                // Rollback undoes the statements only when the caller opened a transaction. In
                // every case it closes the shared connection and clears the transaction, and the
                // error is rethrown with the same message.
                _db.Rollback();
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Deletes each report from GetReports in name order through DeleteReport and stops at the
        /// first failure, for example a report still on a report page.
        /// </summary>
        public async Task DeleteAllReports()
        {
            try
            {
                List<ReportModel> reports = await GetReports();
                foreach (var report in reports)
                {
                    await DeleteReport(report.Id);
                }
            }
            catch (Exception e)
            {
                // When the failure came from DeleteReport, that method has already rolled back and
                // cleared the transaction, so this call only closes the connection. The message
                // gets a German prefix.
                _db.Rollback();
                throw new Exception("Fehler beim Löschen der Berichte: " + e.Message);
            }
        }

    }
}
