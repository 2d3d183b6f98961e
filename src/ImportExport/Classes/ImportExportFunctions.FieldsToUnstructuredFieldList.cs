/*
 * Flattens export fields into the flat data.UnstructuredFields list. Each field is loaded with its
 * details, added unless its id is already listed, and formula or group fields then pass their
 * children to ChildsToUnstructuredFieldList. The caller gets back the same ExportData instance.
 */
namespace DataAccess.ImportExport.Classes;

using DataAccess.Fields.Model;
using DataAccess.ImportExport.Model;
using DataAccess.Models.Fields;

public partial class ImportExportFunctions : IImportExportFunctions
{
    /// <summary>
    /// Adds each field and its formula or group children to data.UnstructuredFields, skipping ids
    /// already present, and returns the same data instance. A field that cannot be loaded aborts
    /// the whole call.
    /// </summary>
    private async Task<ExportData> FieldsToUnstructuredFieldList(ExportData data, List<FieldModel> fields)
    {
        try
        {
            foreach (var field in fields)
            {
                // The result is dynamic, so Childs and its members are bound only at runtime; a
                // missing member throws there.
                dynamic baseField = await _fieldFunctions.GetFieldWithDetails(field);
                if (baseField == null)
                {
                    throw new Exception($"Feld {field.Name} mit der Id {field.Id} konnte nicht gefunden werden.");
                }

                // The duplicate check uses the input field's id, but the loaded baseField is what
                // gets added.
                if (!ExistFieldInUnstructuredFields(data, field.Id))
                {
                    data.UnstructuredFields?.Add(baseField);
                }

                // Only formula and group fields carry children to walk.
                if (field.Id_tbl_fieldTypes != (int)FieldTypes.Formula &&
                    field.Id_tbl_fieldTypes != (int)FieldTypes.Group)
                {
                    continue;
                }

                foreach (var f in baseField.Childs)
                {
                    // Formula children are keyed by f.Field.Id, group children by f.Id.
                    if (field.Id_tbl_fieldTypes == (int)FieldTypes.Formula &&
                        !ExistFieldInUnstructuredFields(data, f.Field.Id))
                    {
                        // A child with id 0 is not looked up by id; its own Field object is added
                        // as is.
                        if (f.Field.Id != 0)
                        {
                            await ChildsToUnstructuredFieldList(data, f.Field.Id);
                        }
                        else
                        {
                            data.UnstructuredFields?.Add(f.Field);
                        }
                    }
                    else if (field.Id_tbl_fieldTypes == (int)FieldTypes.Group &&
                             !ExistFieldInUnstructuredFields(data, f.Id))
                    {
                        await ChildsToUnstructuredFieldList(data, f.Id);
                    }
                }
            }

            return data;
        }
        catch (Exception ex)
        {
            // The exception is written to the console, and the bare throw then rethrows it with
            // its original stack trace.
            Console.WriteLine(ex);
            throw;
        }
    }
}
