/*
 * Names the two kinds of content an export or import covers: reports or fields.
 */
namespace DataAccess.ImportExport.Model;

public enum ExportType
{
    Report,
    Field
}
