/*
 * Deletes all reports, all fields, or both, leaving the actual statements to the report and field
 * services. Each run is wrapped in a transaction on the shared SqlDataAccess. Deleting reports is
 * refused while any report is still linked to any report page; ReportPageFunctions checks this
 * before anything is removed. On failure the catch calls Rollback and throws a new Exception with
 * a prefixed message.
 */
using DataAccess.Fields;
using DataAccess.Reports;
using DataAccess.ReportPage.Classes;

namespace DataAccess.ReportFieldClear
{
    public class ReportFieldClearFunctions
    {
        readonly SqlDataAccess _db;

        readonly IFieldFunctions _fieldFunctions;
        readonly IReportFunctions _reportFunctions;
        readonly ReportPageFunctions _reportPageFunctions;

        public ReportFieldClearFunctions(SqlDataAccess db, IFieldFunctions fieldFunctions, IReportFunctions reportFunctions, ReportPageFunctions reportPageFunctions)
        {
            _db = db;

            _fieldFunctions = fieldFunctions;
            _reportFunctions = reportFunctions;
            _reportPageFunctions = reportPageFunctions;
        }

        public async Task DeleteAllReportAndFields()
        {
            // This method calls BeginTransaction, while the other two call BeginOrUseTransaction.
            _db.BeginTransaction();

            try
            {
                // Überprüfen, ob die Anzahl der Einträge in der Tabelle tbl_reportpages_reports für alle ReportPages 0 beträgt.
                if (await _reportPageFunctions.CheckAnyReportToReportPageRelation())
                    throw new Exception("Entfernen Sie zuerst die Verknüpfung zwischen den Berichten und den Berichtsseiten.");

                // Both deletions run before the single Commit, and the catch calls Rollback. A
                // failure in either deletion therefore reaches Rollback before anything is
                // committed.
                await _reportFunctions.DeleteAllReports();
                await _fieldFunctions.DeleteAllFields();

                _db.Commit();
            }
            catch (Exception e)
            {
                _db.Rollback();
                Console.WriteLine(e.Message);
                // The wrapped message keeps the refusal text from the link check, so the caller
                // sees why nothing was deleted.
                throw new Exception("Fehler beim Löschen: " + e.Message);
            }
        }

        public async Task DeleteAllReports()
        {
            _db.BeginOrUseTransaction();

            try
            {
                //Überprüfen, ob die Anzahl der Einträge in der Tabelle tbl_reportpages_reports für alle ReportPages 0 beträgt.
                if (await _reportPageFunctions.CheckAnyReportToReportPageRelation())
                    throw new Exception("Entfernen Sie zuerst die Verknüpfung zwischen den Berichten und den Berichtsseiten.");

                // This runs only after the link check passes; otherwise the thrown exception skips
                // it and goes straight to Rollback.
                await _reportFunctions.DeleteAllReports();

                _db.Commit();
            }
            catch (Exception e)
            {
                _db.Rollback();
                throw new Exception("Fehler beim Löschen: " + e.Message);
            }
        }

        public async Task DeleteAllFields()
        {
            _db.BeginOrUseTransaction();

            try
            {
                // No report-page link check comes before this call, unlike the two report
                // deletions.
                await _fieldFunctions.DeleteAllFields();

                _db.Commit();
            }
            catch (Exception e)
            {
                _db.Rollback();
                Console.WriteLine(e);
                throw new Exception("Fehler beim Löschen: " + e.Message);
            }
        }
    }
}
