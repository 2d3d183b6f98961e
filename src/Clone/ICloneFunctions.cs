using DataAccess.Fields;
using DataAccess.Fields.Model;
using DataAccess.Reports;
using DataAccess.Reports.Model;

namespace DataAccess.Clone;

/// <summary>
/// is used to clone reports and fields without knowledge from where as we clone them and where all related data are stored.
/// </summary>
public interface ICloneFunctions
{
    /// <summary>
    /// Copies a report together with the data stored for it, as controlled by the options.
    /// </summary>
    Task<ReportModel> CloneReport(int reportId, Model.CloneOptions options);
    Task<FieldModel> CloneField(int fieldId, Model.CloneOptions options);
}
