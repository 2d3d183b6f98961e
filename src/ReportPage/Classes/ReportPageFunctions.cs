/*
 * Manages report pages in tbl_reportPages, each pointing at an icon, and their ordered links to
 * reports in tbl_reportPages_reports. Loading reads all pages joined with their icon class and
 * then fills each page's report list with one query per page. Creating and updating write the page
 * row, then insert one link per report id, using the list position as the stored `index`. Updating
 * and deleting first remove the page's existing links. The public write methods run inside a
 * transaction, and the private helpers call Rollback and rethrow with a prefixed message when a
 * statement fails.
 */
using DataAccess.Fields.Model;
using DataAccess.Reports.Model;

namespace DataAccess.ReportPage.Classes
{
    public class ReportPageFunctions
    {
        readonly SqlDataAccess _db;

        public ReportPageFunctions(SqlDataAccess db)
        {
            _db = db;
        }

        public async Task<bool> CheckAnyReportToReportPageRelation()
        {
            try
            {
                // The CASE reduces the count to 0 or 1, and COUNT(*) always yields one row, even
                // for an empty table. The check covers the links of every page, not just one.
                const string query = "SELECT CASE WHEN COUNT(*) > 0 THEN 1 ELSE 0 END AS Exist FROM tbl_reportPages_reports;";
                var result = await _db.LoadData<dynamic, object>(query, new { });

                // The row is dynamic, so Exist is resolved at run time; 1 means at least one link
                // exists.
                return result[0].Exist > 0;
            }
            catch (Exception e)
            {
                throw new Exception("Fehler beim Überprüfen der Report/ReportPage Beziehungen: " + e.Message);
            }
        }

        public async Task<List<Model.ReportPageModel>> GetReportPages()
        {
            try
            {
                // The aliases IconId and Icon let the mapper fill those properties. The LEFT JOIN
                // keeps pages whose icon id has no matching icon, which then have no icon class.
                const string reportPageSql = "SELECT RP.*, RP.id_tbl_icons AS IconId, I.class AS Icon FROM tbl_reportPages RP LEFT JOIN tbl_icons I ON I.ID = RP.id_tbl_icons;";
                var reportPagesResult = await _db.LoadData<Model.ReportPageModel, object>(reportPageSql, new { });

                // Iteriere über jede Berichtsseite
                if (reportPagesResult.Any())
                {
                    // Reports come back in the page's stored order (`index`).
                    const string reportsSql = "SELECT R.* FROM tbl_reports R INNER JOIN tbl_reportPages_reports AS RPR ON RPR.id_tbl_reports = R.ID WHERE RPR.id_tbl_reportpages = @reportPageId ORDER BY RPR.`index`;";

                    // The reports are loaded with one query per page, run in sequence, so n pages
                    // cost n + 1 queries in total.
                    foreach (var reportPage in reportPagesResult)
                    {
                        reportPage.Reports = await _db.LoadData<ReportModel, object>(reportsSql, new { reportPageId = reportPage.Id });
                    }
                }

                return reportPagesResult;
            }
            catch (Exception e)
            {
                throw new Exception("Fehler beim Laden der Berichtsseiten: " + e.Message);
            }
        }

        /// <summary>
        /// Erstellt eine neue Report-Page mit Berichten und weist ihr eine Position zu
        /// </summary>
        /// <param name="name">Name der Seite</param>
        /// <param name="reportIds">Liste der Bericht-IDs (Reihenfolge = Position)</param>
        /// <returns>ID der erstellten Report-Page</returns>
        /// <exception cref="Exception"></exception>
        public async Task<int> CreateReportPage(string name, int iconId, List<int> reportIds)
        {
            _db.BeginOrUseTransaction();
            try
            {
                // The page row is inserted first because each link row needs the new page id.
                int newId = await InsertReportPage(name, iconId);

                // Jeden Bericht zuordnen
                for (int i = 0; i < reportIds.Count; i++)
                    await InsertReportPageReport(i, newId, reportIds[i]);

                // Example: reportIds [7, 3] produces the links (index 0, report 7) and (index 1,
                // report 3), so GetReportPages later lists report 7 before report 3. An empty list
                // creates a page with no reports.
                _db.Commit();
                return newId;
            }
            catch (Exception e)
            {
                _db.Rollback();
                throw new Exception("Unerwarteter Fehler beim Erstellen der Report-Page: " + e.Message);
            }
        }

        /// <summary>
        /// Aktualisiert Name und Berichte einer Report-Page
        /// </summary>
        /// <param name="id">ID der zu ändernden Report-Page</param>
        /// <param name="name">Neuer Name</param>
        /// <param name="reportIds">Liste der Bericht-IDs (Reihenfolge = Position)</param>
        /// <exception cref="Exception"></exception>
        public async Task UpdateReportPage(int id, string name, int iconId, List<int> reportIds)
        {
            _db.BeginOrUseTransaction();
            try
            {
                // This calls the private three-argument overload, which updates only the name and
                // icon.
                await UpdateReportPage(id, name, iconId);

                // All old links are removed and rebuilt from reportIds. Reports left out of the
                // list are unlinked, and the positions are renumbered from 0.
                await DeleteReportPageAllReportValues(id);

                for (int i = 0; i < reportIds.Count; i++)
                    await InsertReportPageReport(i, id, reportIds[i]);

                _db.Commit();
            }
            catch (Exception e)
            {
                _db.Rollback();
                throw new Exception("Unerwarteter Fehler beim Aktualisieren der Berichtsseite: " + e.Message);
            }
        }

        /// <summary>
        /// Löscht eine Report-Page
        /// </summary>
        /// <param name="id">ID der Report-Page der zu löschenden</param>
        /// <exception cref="Exception"></exception>
        public async Task DeleteReportPage(int id)
        {
            _db.BeginOrUseTransaction();
            // erst alle verknüpften Reports löschen, wegen Fremdschlüssel muss das zuerst erfolgen
            try
            {
                await DeleteReportPageAllReportValues(id);

                const string query = "DELETE FROM tbl_reportPages WHERE ID = @id;";
                // A result of 0 from SaveData is treated as meaning no page has this id. The
                // thrown exception reaches the Rollback below together with the link deletion
                // above.
                if (await _db.SaveData(query, new { id }) == 0)
                    throw new Exception("Unter der angegebenen ID konnte kein Eintrag gefunden werden.");

                _db.Commit();
            }
            catch (Exception e)
            {
                _db.Rollback();
                throw new Exception("Unerwarteter Fehler beim Löschen der Berichtsseite: " + e.Message);
            }
        }



        private async Task<int> InsertReportPage(string name, int iconId)
        {
            try
            {
                const string query = "insert into tbl_reportPages(name, id_tbl_icons) VALUES(@name, @iconId)";

                // SaveDataAndGetId yields the new row id, and 0 is taken to mean nothing was
                // inserted.
                int lastInsertedId = await _db.SaveDataAndGetId(query, new { name, iconId });
                if (lastInsertedId == 0)
                {
                    // This throw is caught by the catch just below, so the caller receives the
                    // message with the prefix added twice.
                    _db.Rollback();
                    throw new Exception($"Die Report-Page '{name}' konnte nicht erstellt werden.");
                }
                return lastInsertedId;
            }
            catch (Exception e)
            {
                _db.Rollback();
                throw new Exception("Unerwarteter Fehler beim Erstellen der Report-Page: " + e.Message);
            }
        }

        private async Task<int> InsertReportPageReport(int index, int reportPageId, int reportId)
        {
            try
            {
                // index is the position in the caller's list, starting at 0, and GetReportPages
                // sorts by it.
                const string query = "INSERT INTO tbl_reportPages_reports(`index`, id_tbl_reportpages, id_tbl_reports) VALUES(@index, @reportPageId, @reportId)";

                int lastInsertedId = await _db.SaveDataAndGetId(query, new { index, reportPageId, reportId });
                if (lastInsertedId == 0)
                {
                    _db.Rollback();
                    throw new Exception($"Keine Zuordnung zwischen Berichtseite (ID: {reportPageId}) und Bericht (ID: {reportId}) wurde vorgenommen. Es wurde kein Datensatz eingefügt.");
                    
                }
                return lastInsertedId;
            }
            catch (Exception e)
            {
                _db.Rollback();
                throw new Exception("Beim Verknüpfen der Berichtseite mit dem Bericht ist ein unerwarteter Fehler aufgetreten: " + e.Message);
            }
        }

        private async Task UpdateReportPage(int id, string name, int iconId)
        {
            try
            {
                const string query = "update tbl_reportPages set name = @name, id_tbl_icons = @iconId where ID = @id;";
                // Unlike DeleteReportPage, this does not check the affected row count, so an id
                // without a page raises no error at this step.
                await _db.SaveData(query, new { id, name, iconId });
            }
            catch (Exception e)
            {
                _db.Rollback();
                throw new Exception("Unerwarteter Fehler beim Aktualisieren der Report-Page: " + e.Message);
            }
        }

        private async Task DeleteReportPageAllReportValues(int reportPageId)
        {
            try
            {
                const string query = "DELETE FROM tbl_reportPages_reports WHERE id_tbl_reportpages = @reportPageId;";
                // Deleting zero links is not an error, so a page without reports passes through
                // this step.
                await _db.SaveData(query, new { reportPageId });
            }
            catch (Exception e)
            {
                _db.Rollback();
                throw new Exception("Fehler beim Löschen der Verknüpfungen der Berichtseite: " + e.Message);
            }
        }
    }
}
