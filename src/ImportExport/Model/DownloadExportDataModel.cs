/*
 * Defines the shapes an export is built from and read back into. An ExportConfiguration records a
 * version string and the creation day, and wraps an ExportData. ExportData carries the reports,
 * each as a ReportExportModel with its timespans and fields, plus a list of untyped fields. The
 * JsonConstructor attributes let System.Text.Json rebuild these types through their constructors,
 * where missing lists become empty. DownloadExportDataModel pairs the serialized JSON text with a
 * download file name.
 */
using DataAccess.Fields.Model;
using DataAccess.Reports.Model;

namespace DataAccess.ImportExport.Model
{
    public class DownloadExportDataModel
    {
        public DownloadExportDataModel(string fileName, string jsonData)
        {
            // The local date is written as two-digit day, two-digit month and four-digit year with
            // no separators, so "sales" becomes "sales_export_" plus those eight digits plus
            // ".hre".
            FileName = fileName + "_export_" + DateTime.Now.ToString("ddMMyyyy") + ".hre";
            JsonData = jsonData;
        }
        public string FileName { get; set; }
        public string JsonData { get; set; }
    }

    public class ExportConfiguration
    {
        // für den Export
        public ExportConfiguration(string exportedWithVersion, ExportData exportData)
        {
            ExportedWithVersion = exportedWithVersion;
            // DateTime.Today keeps only the date part, so the stored time of day is midnight.
            ExportCreationDate = DateTime.Today;
            Data = exportData;
        }

        // für den Import notwendig
        [System.Text.Json.Serialization.JsonConstructor]
        public ExportConfiguration(string ExportedWithVersion, DateTime ExportCreationDate, ExportData Data)
        {
            // The parameter names match the property names so the JSON deserializer can bind each
            // property to a constructor argument. ExportedWithVersion has no setter, so on import
            // a constructor is the only way it gets a value.
            this.ExportedWithVersion = ExportedWithVersion;
            this.ExportCreationDate = ExportCreationDate;
            this.Data = Data;
        }

        public string ExportedWithVersion { get; }
        public DateTime ExportCreationDate { get; set; }
        public ExportData Data { get; set; }
    }

    public class ExportData
    {
        public List<ReportExportModel> Reports { get; set; }
        /// <summary>
        /// Typed as object, so System.Text.Json hands each entry back as a JsonElement rather than
        /// a fixed model.
        /// </summary>
        public List<object> UnstructuredFields { get; set; }

        [System.Text.Json.Serialization.JsonConstructor]
        public ExportData(List<ReportExportModel>? reports = null, List<object>? unstructuredFields = null)
        {
            // Null or absent lists become empty, so callers can iterate Reports and
            // UnstructuredFields without null checks.
            Reports = reports ?? [];
            UnstructuredFields = unstructuredFields ?? [];
        }
        
    }

    public class ReportExportModel
    {
        [System.Text.Json.Serialization.JsonConstructor]
        public ReportExportModel(ReportModel reportModel, List<ReportTimespan>? reportTimespans = null, List<FieldModel>? reportFields = null)
        {
            ReportModel = reportModel;
            ReportTimespans = reportTimespans ?? [];
            ReportFields = reportFields ?? [];
        }
        public ReportModel ReportModel { get; set; }
        public List<ReportTimespan> ReportTimespans { get; set; }
        public List<FieldModel> ReportFields { get; set; }
    }
}
