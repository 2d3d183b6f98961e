namespace DataAccess.ImportExport.Classes;

public partial class ImportExportFunctions : IImportExportFunctions
{
}
