using DataAccess.Fields;
using DataAccess.Fields.Model;
using DataAccess.ImportExport.Classes;
using DataAccess.ImportExport.Model;
using DataAccess.Reports;
using DataAccess.Reports.Model;

namespace DataAccess.ImportExport;

/// <summary>
/// Reads and writes report and field export files.
/// </summary>
public interface IImportExportFunctions
{
    //imports
    /// <summary>
    /// Generate a report object (that can be saved in the database) by the given file
    /// </summary>
    /// <param name="file">export file object</param>
    /// <param name="exportType">should be ExportType.Report</param>
    /// <param name="copyFields">whole import is a copy (add copiedSuffix by true) or import (addServerSuffix)</param>
    Task ImportHreFile(Stream file, ExportType exportType, bool copyFields = false);

    //exports
    Task<DownloadExportDataModel> GetExportReportData(List<int> reports, List<int> removeAfterExportIds);

    /// <summary>
    /// Exports report models that are already loaded; nothing is queued for removal here.
    /// </summary>
    Task<DownloadExportDataModel> GetExportReportData(List<ReportModel> reports);

    /// <summary>
    /// Fields whose ids are in removeAfterExportIds are queued for removal once exported.
    /// </summary>
    Task<DownloadExportDataModel> GetExportFieldData(List<int> fields, List<int> removeAfterExportIds);

    Task<DownloadExportDataModel> GetExportFieldData(List<FieldModel> fields);
    /// <summary>
    /// Renames reports and fields to follow the naming convention and reports what was changed.
    /// </summary>
    Task<ImportExportFunctions.RenamingResult> CleanNamingOfReportAndFields();
}
