using DataAccess.Fields.Classes;
using DataAccess.Fields.Model;
using DataAccess.ImportExport.Model;
using DataAccess.Models.Fields;
using Microsoft.Extensions.Configuration;
using Microsoft.VisualBasic;
using MySql.Data.MySqlClient;
using System;
using System.IO.Compression;
using System.Text.Json;
using System.Threading.Tasks;

namespace DataAccess.ImportExport.Classes
{
    public partial class ImportExportFunctions : IImportExportFunctions
    {
        /// <summary>
        /// Walks depth first, so each field is followed by its nested children in the list.
        /// </summary>
        private async Task ChildsToUnstructuredFieldList(ExportData? data, int searchForFieldId)
        {
            var tempFieldDefinition = await _fieldFunctions.GetFieldById(searchForFieldId);
            dynamic listeMitPropertys = await _fieldFunctions.GetFieldWithDetails(tempFieldDefinition);

            if (data.UnstructuredFields != null)
            {
                // The parent is added before its children are visited, so the existence check
                // below also stops recursion that leads back to a field already collected.
                data.UnstructuredFields.Add(listeMitPropertys);
            }

            // Only formula and group fields have children to collect; other field types end after
            // being added.
            if (tempFieldDefinition.Id_tbl_fieldTypes == (int)FieldTypes.Formula || tempFieldDefinition.Id_tbl_fieldTypes == (int)FieldTypes.Group)
            {
                foreach (var childs in listeMitPropertys.Childs)
                {
                    if (tempFieldDefinition.Id_tbl_fieldTypes == (int)FieldTypes.Formula)
                    {
                        //Verhindern das die Property schon in der Liste liegt
                        if (!ExistFieldInUnstructuredFields(data, childs.Field.Id))
                        {
                            // Children with Id 0 are not looked up again; their field object from
                            // the details is added to the list as it is.
                            if (childs.Field.Id != 0)
                            {
                                await ChildsToUnstructuredFieldList(data, childs.Field.Id);
                            }
                            else if (data.UnstructuredFields != null)
                            {
                                data.UnstructuredFields.Add(childs.Field);
                            }
                        }
                    }
                    else if (tempFieldDefinition.Id_tbl_fieldTypes == (int)FieldTypes.Group)
                    {
                        //Verhindern das die Property schon in der Liste liegt
                        if (!ExistFieldInUnstructuredFields(data, childs.Id))
                        {
                            // Group children are identified by their own Id, while formula children
                            // use the Id of their Field.
                            await ChildsToUnstructuredFieldList(data, childs.Id);
                        }
                    }
                }
            }
        }
    }
}
