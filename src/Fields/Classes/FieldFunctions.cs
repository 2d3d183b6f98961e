/*
 * Stores report fields in tbl_fields and keeps each field's extra data in a side table chosen by
 * its id_tbl_fieldTypes number: formulas for type 0, one linked value for types 1 to 4 and 6,
 * dated values for 5, member lists for 8, and nothing for 7 and 9. Creates write the base row
 * through CreateBasicField before any side row, and updates rewrite it through UpdateBasicField;
 * both end by reloading the field. Deletes check references, remove side rows and then the base
 * row. List deletes order fields so that formulas and groups come after the fields they use.
 * Failures call Rollback on the shared SqlDataAccess before throwing.
 */
using System.Data;
using System.Text.Json;
using DataAccess.Fields.Model;

namespace DataAccess.Fields.Classes;

public class FieldFunctions: IFieldFunctions
{
    /// <summary>
    /// Every query, save and Rollback call in the class goes through this one instance, which the
    /// constructor takes as given.
    /// </summary>
    private readonly SqlDataAccess _db;
    
    public FieldFunctions(SqlDataAccess db)
    {
        _db = db;
    }

    /// <summary>
    /// Any tbl_reports_fields row that points at the field counts, whatever report it belongs to.
    /// Only the row count is used, so the rows are read as plain objects.
    /// </summary>
    private async Task<bool> IsFieldUsedInAnyReport(int fieldId)
    {
        var sql = "SELECT ID FROM tbl_reports_fields WHERE id_tbl_fields = @fieldId";
        var fieldsInReports = await _db.LoadData<object, object>(sql, new { fieldId });
        return fieldsInReports.Count > 0;
    }
    /// <summary>
    /// Matches only rows where the field is the child, meaning an operand inside another field's
    /// formula. Rows where it is the father, which make up its own formula, are not counted here.
    /// </summary>
    private async Task<bool> IsFieldUsedInAnyFormula(int fieldId)
    {
        var sql = "SELECT ID FROM tbl_fields_fields WHERE child = @fieldId";
        var fieldsInFormulas = await _db.LoadData<object, object>(sql, new { fieldId });
        return fieldsInFormulas.Count > 0;
    }

    /// <summary>
    /// The inner select finds the groups this field is a member of: id_tbl_fields is the member and
    /// typeEightField is the group. The join returns those groups' tbl_fields rows so that their
    /// names can be listed.
    /// </summary>
    private async Task<string> IsFieldUsedInATypeEightField(int fieldId)
    {
        var sql = "SELECT f.* FROM (SELECT * FROM tbl_fieldsTypeEight WHERE id_tbl_fields = @fieldId) ff JOIN tbl_fields f on ff.typeEightField = f.ID;";
        var fieldsInTypeEight = await _db.LoadData<FieldModel,object>(sql, new { fieldId });
        if (fieldsInTypeEight.Count > 0)
        {
            // Builds the list with a trailing separator: membership in groups named A and B gives
            // "A, B, ". The empty string is the "not used" result that CheckFieldForDelete tests
            // for.
            var usedInNames = "";
            foreach (var current in fieldsInTypeEight)
            {
                usedInNames += current.Name + ", ";
            }

            return usedInNames;
        }

        return "";
    }

    /// <summary>
    /// Throws on the first reference found, checking in the order report, formula operand, group
    /// member. A field that is both in a report and in a formula gets only the report message.
    /// Passing checkFieldEight as false skips the group test for callers that remove the membership
    /// rows themselves, as DeleteFieldTypeEightIgnoreRelation does.
    /// </summary>
    private async Task CheckFieldForDelete(int id, bool checkFieldEight = true)
    {
        if (await IsFieldUsedInAnyReport(id))
        {
            throw new Exception($"Das Feld mit der Id {id} kann nicht gelöscht werden, " +
                "weil es mindestens einem Bericht zugeordnet ist.");
        }

        if (await IsFieldUsedInAnyFormula(id))
        {
            throw new Exception($"Das Feld mit der Id {id} kann nicht gelöscht werden, " +
                "weil es mindestens einer anderen Formel zugeordnet ist.");
        }

        if (checkFieldEight)
        {
            var fieldsInTypeEight = await IsFieldUsedInATypeEightField(id);
            if (fieldsInTypeEight != "")
            {
                throw new Exception($"Das Feld mit der Id {id} kann nicht gelöscht werden, " +
                                    $"weil es folgenden Feldern zugeordnet ist: " + fieldsInTypeEight);
            }
        }
    }

    /// <summary>
    /// Uses exact equality on name, so the comparison follows the column's collation. Returns true
    /// for one or more matches, unlike GetFieldByName, which fails unless exactly one row matches.
    /// </summary>
    public async Task<bool> CheckIfFieldNameExist(string fieldName)
    {
        var sql = "SELECT ID FROM tbl_fields WHERE name = @fieldName";
        var result = await _db.LoadData<int,object>(sql, new { fieldName });

        return result.Count > 0;
    }

    private async Task<int> GetFieldCount()
    {
        // COUNT without GROUP BY yields exactly one row, so result[0] exists even for an empty
        // table, where it holds 0.
        var sql = "select Count(ID) from tbl_fields;";
        var result = await _db.LoadData<int,object>(sql, new {});

        return result[0];
    }

    public async Task<List<FieldModel>> GetFields()
    {
        var sql = "select * from tbl_fields;";
        var result = await _db.LoadData<FieldModel,object>(sql, new {});
        
        return result;
    }

    /// <summary>
    /// Runs the same query as GetFields, but maps the rows onto Field instead of FieldModel.
    /// </summary>
    public async Task<List<Field>> GetSimpleFields()
    {
        var sql = "select * from tbl_fields;";
        var result = await _db.LoadData<Field,object>(sql, new {});
        return result;
    }

    /// <summary>
    /// The search text is a regular expression for REGEXP, so characters such as '.' or '(' act as
    /// regex syntax rather than as literal text.
    /// </summary>
    public async Task<List<FieldModel>> GetFieldsByFilter(string searchValue, IEnumerable<int> allowedTypes)
    {
        searchValue = searchValue.Trim();
        // Spaces become regex alternation: after trimming, "cash bank" turns into "cash|bank",
        // which REGEXP matches against any name containing either word. A single word passes
        // unchanged.
        if (searchValue.Contains(' ') && searchValue.Split(' ').Length > 0 )
        {
            searchValue = searchValue.Replace(' ', '|');
        }

        var sql = "SELECT * from tbl_fields " +
                  "WHERE id_tbl_fieldTypes REGEXP @allowedTypesString " +
                  "AND name REGEXP @searchValue " +
                  "ORDER BY name;";
        // allowedTypes is joined into an alternation, so [1, 2, 5] becomes "1|2|5", and a field
        // passes when its type number matches one of the alternatives. The results are ordered by
        // name.
        var result = await _db.LoadData<FieldModel,object>(sql, new { allowedTypesString = string.Join("|", allowedTypes), searchValue });
        
        return result;
    }

    public async Task<List<FieldModel>> GetByNameRegex(string searchValue)
    {
        // searchValue is used as a regular expression exactly as given, with none of the trimming
        // or space handling done in GetFieldsByFilter.
        var sql = "select * from tbl_fields WHERE name REGEXP @searchValue;";

        var result = await _db.LoadData<FieldModel, object>(sql, new { searchValue });

        return result;
    }

    /// <summary>
    /// Costs two lookups. GetFieldById is called only to learn the type, and then the typed loader
    /// reads the row again together with its details.
    /// </summary>
    public async Task<object> GetFieldWithDetails(int fieldId)
    {
        var field = await GetFieldById(fieldId);
        return await GetFieldWithDetails(field);
    }

    /// <summary>
    /// The return type differs per case, hence object. Callers read the result through dynamic, for
    /// example Childs and Id_tbl_fieldTypes. Type 5 is loaded with all its dated values.
    /// </summary>
    public async Task<object> GetFieldWithDetails(FieldModel field)
    {
        switch (field.Id_tbl_fieldTypes)
        {
            case 0:
                return await GetFieldTypeZeroById(field.Id);
            case 1:
                return await GetFieldTypeOneById(field.Id);
            case 2:
                return await GetFieldTypeTwoById(field.Id);
            case 3:
                return await GetFieldTypeThreeById(field.Id);
            case 4:
                return await GetFieldTypeFourById(field.Id);
            case 5:
                return await GetFieldTypeFiveById(field.Id, true);
            case 6:
                return await GetFieldTypeSixById(field.Id);
            case 8:
                return await GetFieldTypeEightById(field.Id);
        }

        // Types 7 and 9, and any number without a case, fall through to the plain FieldModel row.
        return await GetFieldById(field.Id);
    }

    public async Task<FieldModel> GetFieldById(int fieldId)
    {
        // Throws ArgumentException when no row has this ID; otherwise the first row is returned.
        var sql = "select * from tbl_fields where ID = @fieldId";
        var result = await _db.LoadData<FieldModel, object>(sql, new { fieldId });

        if (result.Count < 1)
        {
            throw new ArgumentException("No data found for given fieldId", nameof(fieldId));
        }

        return result[0];
    }

    public async Task<FieldModel> GetFieldByName(string fieldName)
    {
        var sql = "select * from tbl_fields where name = @fieldName;";
        var result = await _db.LoadData<FieldModel, object>(sql, new { fieldName });
        
        // Fails both when no row matches and when several rows share the name, with the same
        // message in both cases.
        if (result.Count != 1)
        {
            throw new ArgumentException("No field found for given name", nameof(fieldName));
        }

        return result.First();
    }

    /// <summary>
    /// Makes the same test as CheckIfFieldNameExist, but reads whole rows instead of only the ID.
    /// </summary>
    public async Task<bool> CheckIfFieldNameIsUsed(string fieldName)
    {
        var sql = "select * from tbl_fields where name = @fieldName;";
        var result = await _db.LoadData<FieldModel, object>(sql, new { fieldName });

        return result.Count > 0;
    }

    public async Task<List<FieldModel>> GetFieldsByReportId(int reportId)
    {
        // Returns each field once per tbl_reports_fields row of the report, so a field placed
        // twice appears twice. There is no ORDER BY, so rows come in whatever order the database
        // returns, not sorted by the report's `index`.
        var sql = "select f.* from tbl_fields f " +
                  "join (select * from tbl_reports_fields where id_tbl_reports = @reportId) rf " +
                  "on f.ID = rf.id_tbl_fields;";

        var fields = await _db.LoadData<FieldModel, object>(sql, new { reportId });

        foreach (var field in fields)
        {
            // Runs one extra query per field to fetch its report-specific formatting row.
            var reportFieldSql = "select * from tbl_reports_fields rf " +
                                 "where rf.id_tbl_reports = @reportId and rf.id_tbl_fields = @fieldId;";

            var reportFields = await _db.LoadData<FieldFormatConfig, 
                                                  object>(reportFieldSql, new 
                                                          { reportId, fieldId = field.Id });

            // When several rows match the same report and field pair, the first is used, including
            // for every duplicate of that field. A field with no row keeps the Config it was
            // loaded with.
            if (reportFields.Count > 0)
            {
                field.Config = reportFields[0];
            }
        }
        
        return fields;
    }

    /// <summary>
    /// Collects, for each given ID, the field and everything it depends on, walking depth first
    /// with each parent added before its children. Nothing is de-duplicated: a field that is listed
    /// itself and also used by another listed formula appears more than once.
    /// </summary>
    public async Task<List<FieldModel>> GetAllRelatedFieldByIdList(List<int> fieldIds)
    {
        var fieldList = new List<FieldModel>();
        foreach (var fieldId in fieldIds)
        {
            await GetFieldsRecursive(fieldId, fieldList);
        }
        return fieldList;
    }
    /// <summary>
    /// Runs the same walk as GetAllRelatedFieldByIdList, starting from the fields placed in the
    /// report. The result can hold repeats when fields share operands or members.
    /// </summary>
    public async Task<List<FieldModel>> GetAllRelatedFieldsByReportId(int reportId)
    {
        var fields = await GetFieldsByReportId(reportId);
        var fieldList = new List<FieldModel>();

        foreach (var field in fields)
        {
            await GetFieldsRecursive(field.Id, fieldList);
        }
        
        return fieldList;
    }

    /// <summary>
    /// Pre-order walk: the field is added before its children, so in fieldList a formula or group
    /// comes before the fields it uses.
    /// </summary>
    private async Task GetFieldsRecursive(int fieldId, List<FieldModel> fieldList)
    {
        dynamic field = await GetFieldWithDetails(fieldId);
        fieldList.Add((FieldModel)field);

        // Only types 0 and 8 have Childs. Type 0 children are TypeZeroChild wrappers with a Field
        // property, while type 8 members are field models themselves; the reflection test on
        // "Field" tells the two apart.
        if (field.Id_tbl_fieldTypes == 0 || field.Id_tbl_fieldTypes == 8)
        {
            foreach (dynamic child in field.Childs)
            {
                // An operator-only formula row has no field (Id 0) and is passed over, the way
                // SortFields counts it as resolved.
                int childId = child.GetType().GetProperty("Field") != null ? child.Field.Id : child.Id;
                if (childId > 0)
                {
                    await GetFieldsRecursive(childId, fieldList);
                }
            }
        }
    }

    /// <summary>
    /// `index` is quoted because INDEX is a reserved word in MySQL. Throws unless exactly one row
    /// ties the field to the report.
    /// </summary>
    public async Task<int> GetReportFieldIndex(int fieldId, int reportId)
    {
        var sql = "select `index` from tbl_reports_fields where id_tbl_reports = @reportId and id_tbl_fields = @fieldId";
        var result = await _db.LoadData<int,object>(sql, new { reportId, fieldId });
        if (result.Count != 1)
        {
            throw new ArgumentException($"No data found for given combination of field({fieldId}) and report({reportId})");
        }
        return result[0];
    }
    
    private async Task<int> GetMaxIdFromFieldTable()
    {
        var sql = "SELECT MAX(ID) as ID FROM tbl_fields;";
        var result = await _db.LoadData<dynamic,dynamic>(sql, new {});
        if (result.Count == 1)
        {
            return result[0].ID;
        }

        return 0;
    }
    
    /// <summary>
    /// This is the shared first step of every CreateFieldType* method. It inserts the tbl_fields
    /// row with the given type number and returns the new ID reported by SaveDataAndGetId.
    /// </summary>
    public async Task<int> CreateBasicField(string name, int idTblFieldTypes, string description, string customRow, bool previousValue)
    {
        var insertFieldSql = "INSERT INTO tbl_fields(id_tbl_fieldTypes, name, description, customRow, previousValue) " +
                             "VALUES (@idTblFieldTypes, @name, @description, @customRow, @previousValue)";
        var insertFieldResult = await _db.SaveDataAndGetId(insertFieldSql, new { idTblFieldTypes, name, description, customRow, previousValue });

        // An ID of 0 is treated as failure: Rollback runs and then an exception is thrown, so the
        // caller's side-table inserts are not reached.
        if (insertFieldResult == 0)
        {
            _db.Rollback();
            throw new Exception("Das Feld konnte nicht erstellt werden.");
        }

        return insertFieldResult;
    }

    /// <summary>
    /// Takes name, description, customRow and previousValue from the model. The type number is not
    /// part of the UPDATE, so a field's type does not change here.
    /// </summary>
    public async Task<int> UpdateBasicField(FieldModel field)
    {
        return await UpdateBasicField(field.Id, field.Name, field.Description, field.CustomRow, field.PreviousValue);
    }

    /// <summary>
    /// Rewrites the four basic columns of one tbl_fields row. Every UpdateFieldType* method calls
    /// this before touching its side table.
    /// </summary>
    public async Task<int> UpdateBasicField(int id, string name, string description, string customRow, bool previousValue)
    {
        var updateFieldSql = "UPDATE tbl_fields SET name = @name, description = @description, " +
                             "customRow = @customRow, previousValue = @previousValue WHERE ID = @id";
        var updateFieldResult = await _db.SaveData(updateFieldSql, new { id, name, description, customRow, previousValue });

        // Exactly one affected row is required. Any other count rolls back, writes the message to
        // the console and throws. On success the method returns the constant 1, not the count.
        if (updateFieldResult != 1)
        {
            _db.Rollback();
            Console.WriteLine($"Das Feld mit der Id \"{id}\" konnte nicht aktualisiert werden.");
            throw new Exception($"Das Feld mit der Id \"{id}\" konnte nicht aktualisiert werden.");
        }

        return 1;
    }

    /// <summary>
    /// Removes only the tbl_fields row, so callers delete the side-table rows first. An unknown ID
    /// gives 0 affected rows, which is returned rather than raised. Only an exception from SaveData
    /// leads to Rollback and a new exception carrying the original message.
    /// </summary>
    private async Task<int> DeleteBasicField(int id)
    {
        try
        {
            var sql = "DELETE FROM tbl_fields WHERE ID = @id";
            var result = await _db.SaveData(sql, new { id });
            
            return result;
        }
        catch (Exception error)
        {
            Console.WriteLine(error.Message);
            _db.Rollback();
            throw new Exception("Das Feld konnte nicht entfernt werden -> " + error.Message);
        }
    }

    /// <summary>
    /// Deletes every field. All rows are loaded, put into dependency order by SortFields and handed
    /// to DeleteFieldListWithRelatedFields, which sorts again and deletes them. The catch throws a
    /// plain Exception with the same message, so the caller loses the original exception type and
    /// stack trace.
    /// </summary>
    public async Task DeleteAllFields()
    {
        try
        {
            var sortedFields = new List<FieldModel>();
            var fields = await GetFields();
            // SortFields fills and returns the same list it is given, so the assignment refers
            // back to sortedFields.
            sortedFields = await SortFields(fields, sortedFields);
            await DeleteFieldListWithRelatedFields(sortedFields);
            return;
        }
        catch (Exception error)
        {
            Console.WriteLine(error);
            throw new Exception(error.Message);
        }
        
    }

    /// <summary>
    /// Deletes in three passes over the same list, so that every link row of every listed field is
    /// gone before any tbl_fields row is removed. Entries with an ID of 0 or below are skipped in
    /// each pass. CheckFieldForDelete is not called, so the report, formula and group checks of the
    /// single-field deletes do not apply here.
    /// </summary>
    public async Task DeleteListOfFields(List<FieldModel> fields)
    {
        try
        {
            // Pass one removes the config rows of formula (0) and group (8) fields.
            foreach (var field in fields)
            {
                if (field.Id > 0)
                {
                    if (field.Id_tbl_fieldTypes == 0)
                    {
                        await DeleteFieldTypeZeroConfig(field.Id);
                    }

                    if (field.Id_tbl_fieldTypes == 8)
                    {
                        await DeleteFieldTypeEightConfig(field.Id);
                    }
                }
            }

            // Pass two removes each field's side-table values and link rows according to its type.
            // Types 7 and 9 have no side rows and match no case.
            foreach (var field in fields)
            {
                if (field.Id > 0)
                {
                    switch (field.Id_tbl_fieldTypes)
                    {
                        // Removes the formula rows where this field is the father. Rows that name
                        // it as a child are removed only when their own father is in the list.
                        case 0:
                            await DeleteFieldFields(field.Id);
                            break;
                        case 1:
                            await DeleteFieldTypeOneValue(field.Id);
                            break;
                        case 2:
                            await DeleteFieldTypeTwoValue(field.Id);
                            break;
                        case 3:
                            await DeleteFieldTypeThreeValue(field.Id);
                            break;
                        case 4:
                            await DeleteFieldTypeFourValue(field.Id);
                            break;
                        case 5:
                            await DeleteFieldTypeFiveValue(field.Id);
                            break;
                        case 6:
                            await DeleteFieldTypeSixValue(field.Id);
                            break;
                        // A group loses both its own member rows and any rows that list it as a
                        // member of another group.
                        case 8:
                            await DeleteFieldTypeEightValue(field.Id);
                            await DeleteFieldTypeEightAsChild(field.Id);
                            break;
                    }
                }
            }

            // Pass three removes the base rows in list order.
            foreach (var field in fields)
            {
                if (field.Id > 0)
                {
                    await DeleteBasicField(field.Id);
                }
            }

            return;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            throw;
        }
    }

    /// <summary>
    /// Deletes each field through the checked single-field deletes, in list order. Afterwards
    /// tbl_fields must be empty: any remaining row rolls back and throws, so the list is expected
    /// to hold every field.
    /// </summary>
    private async Task DeleteMultipleFields(List<FieldModel> fieldList)
    {
        
        try
        {
            foreach (var field in fieldList)
            {
                await DeleteFieldByType(field.Id, field.Id_tbl_fieldTypes);
            }

            // GetFieldCount reads COUNT(ID) over the whole table, not over the listed fields.
            var count = await GetFieldCount();
            if (count > 0)
            {
                _db.Rollback();
                throw new Exception("Löschvorgang fehlgeschlagen: Tabelle enthält weiterhin Einträge.");
            }
        }
        catch (Exception ex)
        {
            _db.Rollback();
            Console.WriteLine(ex);
            throw;
        }
    }

    /// <summary>
    /// Maps a type number to its single-field delete, each of which runs CheckFieldForDelete first.
    /// A number outside 0 to 9 matches no case, and nothing is deleted. On failure the ID and the
    /// error go to the console, Rollback is called and the exception is rethrown.
    /// </summary>
    private async Task DeleteFieldByType(int fieldId, int fieldType){
        try
        {
            switch (fieldType)
            {
                case 0:
                    await DeleteFieldTypeZero(fieldId);
                    break;
                case 1:
                    await DeleteFieldTypeOne(fieldId);
                    break;
                case 2:
                    await DeleteFieldTypeTwo(fieldId);
                    break;
                case 3:
                    await DeleteFieldTypeThree(fieldId);
                    break;
                case 4:
                    await DeleteFieldTypeFour(fieldId);
                    break;
                case 5:
                    await DeleteFieldTypeFive(fieldId);
                    break;
                case 6:
                    await DeleteFieldTypeSix(fieldId);
                    break;
                case 7:
                    await DeleteFieldTypeSeven(fieldId);
                    break;
                case 8:
                    await DeleteFieldTypeEight(fieldId);
                    break;
                case 9:
                    await DeleteFieldTypeNine(fieldId);
                    break;
            }
        }
        catch (Exception error)
        {
            Console.WriteLine(fieldId);
            _db.Rollback();
            Console.WriteLine(error);
            throw;
        }
    }

    /// <summary>
    /// Sorts the caller's list in place by type, then puts it into dependency order with
    /// SortFields, then deletes with DeleteListOfFields. The method returns true or throws.
    /// </summary>
    public async Task<bool> DeleteFieldListWithRelatedFields(List<FieldModel> unSortedFields)
    {
        try
        {
            // The rank is the position in priorityValues: groups (8) first, then formulas (0),
            // then 1 to 7 and 9. A type missing from the array gets index -1 and sorts ahead of
            // all. This order is the sequence in which SortFields first visits the fields.
            unSortedFields.Sort((a, b) =>
            {
                var priorityValues = new[] { 8, 0, 1, 2, 3, 4, 5, 6, 7, 9 };
                return Array.IndexOf(priorityValues, a.Id_tbl_fieldTypes).CompareTo(Array.IndexOf(priorityValues, b.Id_tbl_fieldTypes));
            });
            
            // SortFields fills sorted and returns that same object, which is why its return value
            // is not assigned here.
            var sorted = new List<FieldModel>();
            await SortFields(unSortedFields, sorted);
            await DeleteListOfFields(sorted);
            return true;
        }
        catch (Exception error)
        {
            Console.WriteLine(error);
            throw;
        }
    }

    private async Task TryDeleteField(List<FieldModel> todo)
    {
        if (todo.Count > 0)
        {
            foreach (var field in todo)
            {
                try
                {
                    switch (field.Id_tbl_fieldTypes)
                    {
                        case 0:
                            await DeleteFieldTypeZero(field.Id);
                            break;
                        case 1:
                            await DeleteFieldTypeOne(field.Id);
                            break;
                        case 2:
                            await DeleteFieldTypeTwo(field.Id);
                            break;
                        case 3:
                            await DeleteFieldTypeThree(field.Id);
                            break;
                        case 4:
                            await DeleteFieldTypeFour(field.Id);
                            break;
                        case 5:
                            await DeleteFieldTypeFive(field.Id);
                            break;
                        case 6:
                            await DeleteFieldTypeSix(field.Id);
                            break;
                        case 7:
                            await DeleteFieldTypeSeven(field.Id);
                            break;
                        case 8:
                            await DeleteFieldTypeEight(field.Id);
                            break;
                        case 9:
                            await DeleteFieldTypeNine(field.Id);
                            break;
                            
                    }

                    todo.Remove(field);
                }
                catch (Exception error)
                {
                    Console.WriteLine(error);
                }
            }

            await TryDeleteField(todo);
        }
    }
        

    /// <summary>
    /// Deletes depth first: every child is passed to DeleteFieldRecursive before the field itself
    /// goes through DeleteFieldByType.
    /// </summary>
    private async Task DeleteFieldRecursive(int fieldId)
    {
        try
        {
            dynamic field = await GetFieldWithDetails(fieldId);
            
            if (field.Id_tbl_fieldTypes is 0 or 8)
            {
                foreach (dynamic child in field.Childs)
                {
                    await DeleteFieldRecursive(child.GetType().GetProperty("Field") != null ? child.Field.Id : child.Id);
                }
            }
            
            await DeleteFieldByType(field.Id, field.Id_tbl_fieldTypes);
        }
        catch (Exception error)
        {
            Console.WriteLine(error);
            throw;
        }
    }

    /// <summary>
    /// Post-order walk: children are added before their parent, the reverse of GetFieldsRecursive,
    /// so each field in the list comes after the fields it uses. Duplicates are kept, and
    /// exceptions are logged and rethrown.
    /// </summary>
    public async Task GetRelatedFieldsRecursive(int fieldId, List<FieldModel> fields)
    {
        try
        {
            dynamic field = await GetFieldWithDetails(fieldId);
            
            if (field.Id_tbl_fieldTypes is 0 or 8)
            {
                foreach (dynamic child in field.Childs)
                {
                    // An operator-only formula row has no field (Id 0) and is passed over.
                    int childId = child.GetType().GetProperty("Field") != null ? child.Field.Id : child.Id;
                    if (childId > 0)
                    {
                        await GetRelatedFieldsRecursive(childId, fields);
                    }
                }
            }
            
            // Adds the detail model returned by GetFieldWithDetails, such as FieldTypeZeroModel or
            // FieldTypeEightModel, not a plain FieldModel.
            fields.Add(field);
        }
        catch (Exception error)
        {
            Console.WriteLine(error);
            throw;
        }
    }
    
    private async Task<List<FieldModel>> SortFields(List<FieldModel> fields, List<FieldModel> sortedFields)
    {
        var todo = new List<FieldModel>();
        foreach (var field in fields)
        {
            if (field.Id_tbl_fieldTypes != 0 && field.Id_tbl_fieldTypes != 8)
            {
                sortedFields.Add(field);
            }
            else
            {
                // allChecked starts as true, so a formula or group with no Childs at all is
                // accepted in the pass that first sees it.
                var allChecked = true;
                dynamic fieldDetail = await GetFieldWithDetails(field);
                
                
                foreach (dynamic x in fieldDetail.Childs)
                {
                    var found = false;
                    var isBasicField = x.GetType().GetProperty("Field") == null;
                    foreach (var f in sortedFields)
                    {
                        // isBasicField is true for type 8 members, which carry Id directly, and
                        // false for type 0 TypeZeroChild rows, which carry Field.Id. The ID of 0
                        // or less test treats operator-only rows as resolved.
                        var condition = isBasicField ? x.Id <= 0 : x.Field.Id <= 0;
                        if (condition || (isBasicField ? x.Id : x.Field.Id) == f.Id)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        allChecked = false;
                    }
                }

                if (allChecked)
                {
                    sortedFields.Add(field);
                }
                else
                {
                    todo.Add(field);
                }
            }
        }

        if (todo.Count != 0)
        {
            return await SortFields(todo, sortedFields);
        }
        return sortedFields;
    }

    /// <summary>
    /// True when the formula field has its tbl_fieldsTypeZeroConfig row. Only id_tbl_fields is
    /// selected, so the rest of the mapped model stays unset.
    /// </summary>
    public async Task<bool> ExistsTypeZeroConfig(int fieldId)
    {
        var sql = "SELECT id_tbl_fields FROM tbl_fieldsTypeZeroConfig WHERE id_tbl_fields = @fieldId;";

        var result = await _db.LoadData<FieldTypeZeroModel, object>(sql, new { fieldId });

        return result.Count > 0;
    }

    /// <summary>
    /// Builds the full formula tree: the base row, then its config, then the formula rows ordered
    /// by `index`. Each row becomes a TypeZeroChild holding the operator and, when it references a
    /// field, that field loaded with its own details. A child of type 0 repeats this, so nested
    /// formulas are loaded to any depth.
    /// </summary>
    public async Task<FieldTypeZeroModel> GetFieldTypeZeroById(int fieldId)
    {
        var sql = "SELECT * FROM tbl_fields WHERE ID = @fieldId;";
        var result = await _db.LoadData<FieldTypeZeroModel, object>(sql, new { fieldId });

        if (result.Count < 1)
        {
            throw new ArgumentException("No data found for given fieldId", nameof(fieldId));
        }

        var typeZeroField = result[0];

        sql = "SELECT * FROM tbl_fieldsTypeZeroConfig WHERE id_tbl_fields = @fieldId;";
        var configResult = await _db.LoadData<FieldsTypeZeroConfigModel, object>(sql, new { fieldId });

        // A formula without a config row is still returned, with TypeZeroConfig set to null.
        if (configResult.Count < 1)
        {
            typeZeroField.TypeZeroConfig = null;
        }
        else
        {
            typeZeroField.TypeZeroConfig = configResult[0];
        }

        // The left join keeps operator-only rows, whose child is NULL. For those rows the field
        // columns come back empty, so child.Id stays 0 and the TypeZeroChild gets only an
        // Operator.
        sql = "SELECT f.*, ff.operator FROM tbl_fields_fields ff left join tbl_fields f on ff.child = f.ID " +
              "WHERE ff.father = @fieldId order by ff.`index`;";
        var childResult = await _db.LoadData<ChildModel, object>(sql, new { fieldId });

        foreach (var child in childResult)
        {
            var childConfig = new TypeZeroChild();
            childConfig.Operator = child.Operator;

            // For an operator-only row Field is left as TypeZeroChild creates it, and the row is
            // still added, so the positions match the stored `index` order.
            if (child.Id != 0)
            {
                switch (child.Id_tbl_fieldTypes)
                {
                    case 0:
                        childConfig.Field = await GetFieldTypeZeroById(child.Id);
                        break;
                    case 1:
                        childConfig.Field = await GetFieldTypeOneById(child.Id);
                        break;
                    case 2:
                        childConfig.Field = await GetFieldTypeTwoById(child.Id);
                        break;
                    case 3:
                        childConfig.Field = await GetFieldTypeThreeById(child.Id);
                        break;
                    case 4:
                        childConfig.Field = await GetFieldTypeFourById(child.Id);
                        break;
                    case 5:
                        childConfig.Field = await GetFieldTypeFiveById(child.Id, true);
                        break;
                    case 6:
                        childConfig.Field = await GetFieldTypeSixById(child.Id);
                        break;
                    case 8:
                        childConfig.Field = await GetFieldTypeEightById(child.Id);
                        break;
                    // Types 7 and 9, and other numbers without a typed loader, keep the joined
                    // ChildModel row itself as Field.
                    default:
                        childConfig.Field = child;
                        break;
                }
            }
            
            typeZeroField.Childs.Add(childConfig);
        }

        return typeZeroField;
    }

    /// <summary>
    /// The steps run in this order because the base row supplies the new ID that the config row and
    /// the formula rows refer to. The result is read back through GetFieldTypeZeroById, so the
    /// caller gets the full tree.
    /// </summary>
    public async Task<FieldTypeZeroModel> CreateFieldTypeZero(string name, string description, string customRow,
                                                              bool previousValue, bool cumulate,
                                                              List<TypeZeroChild> values)
    {
        Console.WriteLine("DRIN " + 1);
        var createResult = await CreateBasicField(name, 0, description, customRow, previousValue);
        Console.WriteLine("DRIN " + 2);
        await CreateFieldTypeZeroConfig(createResult, cumulate);
        Console.WriteLine("DRIN " + 3);
        await CreateFieldFields(createResult, values);
        Console.WriteLine("DRIN " + 4);
        return await GetFieldTypeZeroById(createResult);
    }

    /// <summary>
    /// Inserts the single config row of a formula field. Anything but one affected row rolls back
    /// and throws.
    /// </summary>
    public async Task<int> CreateFieldTypeZeroConfig(int fieldId, bool cumulate)
    {
        var insertFieldSql = "INSERT INTO tbl_fieldsTypeZeroConfig(id_tbl_fields, cumulate) VALUES (@fieldId, @cumulate)";
        var insertFieldResult = await _db.SaveData(insertFieldSql, new { fieldId, cumulate });

        if (insertFieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Field creation failed");
        }
        return insertFieldResult;
    }

    /// <summary>
    /// Writes one tbl_fields_fields row per entry, with `index` set to the entry's position
    /// counting from 0. An entry whose Field.Id is -1 is stored with a NULL child, as an
    /// operator-only row. For example, [A (Id 5, op a), (Id -1, op b)] gives the rows (0, a, id, 5)
    /// and (1, b, id, NULL). Every entry needs a non-null Field.
    /// </summary>
    private async Task<int> CreateFieldFields(int id, List<TypeZeroChild> values)
    {
        var fieldDataSql = "INSERT INTO tbl_fields_fields(`index`, operator, father, child) " +
                           "VALUES(@index, @operatorV, @father, @child)";
        // Each insert must affect one row. A failure rolls back and throws partway through, so the
        // method returns 1 only after all rows are written.
        for (var i = 0; i < values.Count; i++)
        {
            var fieldDataResult = await _db.SaveData(fieldDataSql, new
                                                         { 
                                                             index = i, 
                                                             operatorV = values[i].Operator,
                                                             father = id, 
                                                             child = values[i].Field.Id != -1 
                                                                 ? (int?)values[i].Field.Id 
                                                                 : null });
            if (fieldDataResult != 1)
            {
                _db.Rollback();
                throw new Exception("Formular creation failed");
            }
        }
        return 1;
    }

    /// <summary>
    /// Adds one formula row at a caller-chosen index without touching the existing rows. Here any
    /// Field.Id of 0 or less becomes a NULL child, whereas CreateFieldFields does this only for -1.
    /// </summary>
    public async Task<int> CreateFieldTypeZeroValueRow(int id, int index, TypeZeroChild value)
    {
        var createValueSql = "INSERT INTO tbl_fields_fields(`index`, operator, father, child) VALUES(@index, @operatorV, @father, @child)";
        var createValueResult = await _db.SaveData(createValueSql, new { index, operatorV = value.Operator, father = id, 
            child = value.Field.Id > 0 ? (int?)value.Field.Id : null });
        
        if (createValueResult != 1)
        {
            _db.Rollback();
            throw new Exception($"Das Child mit der Id {value.Field.Id} konnte nicht der Formel des Feldes mit der Id {id} zugewiesen werden.");
        }

        return createValueResult;
    }

    /// <summary>
    /// Rewrites the basic data and the cumulate flag, then replaces the whole formula. Every
    /// existing row with this father is deleted, and the given values are inserted again from index
    /// 0.
    /// </summary>
    public async Task<FieldTypeZeroModel> UpdateFieldTypeZero(int id, string name, string description, string customRow, 
                                                               bool previousValue, bool cumulate, 
                                                               List<TypeZeroChild> values)
    {
        await UpdateBasicField(id, name, description, customRow, previousValue);
        
        // The config row must already exist. Anything but one affected row rolls back and throws
        // before the formula is touched.
        var updateConfigSql = "UPDATE tbl_fieldsTypeZeroConfig SET cumulate = @cumulate WHERE id_tbl_fields = @id;";
        var updateConfigResult = await _db.SaveData(updateConfigSql, new { id, cumulate });

        if (updateConfigResult != 1)
        {
            _db.Rollback();
            throw new Exception("Field configuration update failed");
        }

        // The father and child arguments are swapped: the query asks whether each value's field
        // has this field as a formula child. Only if none does are all formula rows replaced,
        // once, after every value has been checked.
        for (var i = 0; i < values.Count; i++)
        {
            var sql = "select * from tbl_fields_fields where father = @father and child = @child";
            var existsFieldFields = await _db.LoadData<Field, object>(sql, new
                                                                  {
                                                                      father = values[i].Field.Id, 
                                                                      child = id
                                                                  });

            if (existsFieldFields.Count != 0)
            {
                _db.Rollback();
                throw new Exception("Das zu bearbeitende Feld ich Bestandteil " +
                                    "eines anderen Feldes innerhalb dieser Formel.");
            }
        }

        var deleteFieldFieldSql = "delete from tbl_fields_fields where father = @id";
        // The delete's row count is not checked, so a formula with no rows yet simply has nothing
        // to remove.
        await _db.SaveData(deleteFieldFieldSql, new { id });

        if (await CreateFieldFields(id, values) != 1)
        {
            _db.Rollback();
            throw new Exception("Formular creation failed");
        }

        return await GetFieldTypeZeroById(id);
    }

    /// <summary>
    /// Checks all three kinds of reference, then removes the config, the field's own formula rows
    /// and finally the base row. Any exception is logged and rethrown.
    /// </summary>
    public async Task<bool> DeleteFieldTypeZero(int id)
    {
        try
        {
            await CheckFieldForDelete(id);
            await DeleteFieldTypeZeroConfig(id);
            await DeleteFieldFields(id);
            await DeleteBasicField(id);
        
            return true;
        }
        catch (Exception error)
        {
            Console.WriteLine(error);
            throw;
        }
    }

    /// <summary>
    /// Returns the affected count, which is 0 when the field had no config. Only an exception from
    /// SaveData triggers Rollback, and it is replaced by a new exception that does not carry the
    /// original.
    /// </summary>
    private async Task<int> DeleteFieldTypeZeroConfig(int id)
    {
        try
        {
            var sql = "DELETE FROM tbl_fieldsTypeZeroConfig WHERE id_tbl_fields = @id";
            var result = await _db.SaveData(sql, new { id });

            return result;
        }
        catch (Exception)
        {
            _db.Rollback();
            throw new Exception("Die Feld konfiguration konnte nicht entfernt werden.");
        }
    }

    /// <summary>
    /// Deletes only the rows where the field is the father, meaning its own formula. Rows that use
    /// it as an operand elsewhere are left in place.
    /// </summary>
    private async Task<int> DeleteFieldFields(int id)
    {
        try
        {
            var sql = "DELETE FROM tbl_fields_fields WHERE father = @id";
            var result = await _db.SaveData(sql, new { id });

            return result;
        }
        catch (Exception)
        {
            _db.Rollback();
            throw new Exception("Die Verbindung zwischen Feld und Feldern der Formel konnten nicht entfernt werden.");
        }
    }

    public async Task<FieldTypeOneModel> GetFieldTypeOneById(int fieldId)
    {
        // The inner join requires a tbl_fieldsTypeOne row. A tbl_fields row without its value
        // fails with the same "No data found" ArgumentException as a missing field.
        var sql = "select f.*, fo.value as 'value' from tbl_fieldsTypeOne fo join (select * from tbl_fields where ID = @fieldId) f on fo.id_tbl_fields = f.ID;";
        var result = await _db.LoadData<FieldTypeOneModel, object>(sql, new { fieldId });

        if (result.Count < 1)
        {
            throw new ArgumentException("No data found for given fieldId", nameof(fieldId));
        }

        return result[0];
    }

    /// <summary>
    /// Takes the values from the model. The model's Id is ignored, and the new field gets a fresh
    /// ID.
    /// </summary>
    public async Task<FieldTypeOneModel> CreateFieldTypeOne(FieldTypeOneModel f)
    {
        return await CreateFieldTypeOne(f.Name, f.Description, f.CustomRow, f.PreviousValue, f.Value);
    }
    /// <summary>
    /// Writes the base row first to get the ID, then the value row, then reloads so that the result
    /// reflects what was stored.
    /// </summary>
    public async Task<FieldTypeOneModel> CreateFieldTypeOne(string name, string description, string customRow, bool previousValue, decimal value)
    {
        var createResult = await CreateBasicField(name, 1, description, customRow, previousValue);
        await CreateFieldTypeOneValue(createResult, value);
        return await GetFieldTypeOneById(createResult);
    }

    public async Task<int> CreateFieldTypeOneValue(int fieldId, decimal value)
    {
        var insertFieldSql = "INSERT INTO tbl_fieldsTypeOne(id_tbl_fields, value) VALUES (@fieldId, @value)";
        var insertFieldResult = await _db.SaveData(insertFieldSql, new { fieldId, value });

        if (insertFieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Der angegebene Wert des Feldes konnte nicht gespeichert werden.");
        }
        return insertFieldResult;
    }

    /// <summary>
    /// The base row and the value row are updated separately. If the value update fails after the
    /// base update has succeeded, Rollback is called before throwing.
    /// </summary>
    public async Task<FieldTypeOneModel> UpdateFieldTypeOne(int id, string name, string description, string customRow, 
                                                            bool previousValue, decimal value)
    {
        await UpdateBasicField(id, name, description, customRow, previousValue);
        var updateFieldSql = "UPDATE tbl_fieldsTypeOne SET value = @value WHERE id_tbl_fields = @id";
        var updateFieldResult = await _db.SaveData(updateFieldSql, new { id, value });

        if (updateFieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Der angegebene Wert des Feldes konnte nicht aktualisiert werden.");
        }

        return await GetFieldTypeOneById(id);
    }
    
    /// <summary>
    /// Follows the same three steps as every typed delete: CheckFieldForDelete, then the side row,
    /// then the base row. Unlike DeleteFieldTypeZero it has no try/catch, so exceptions pass
    /// through without being logged here.
    /// </summary>
    public async Task<bool> DeleteFieldTypeOne(int id)
    {
        await CheckFieldForDelete(id);
        await DeleteFieldTypeOneValue(id);
        await DeleteBasicField(id);
        
        return true;
    }

    private async Task<int> DeleteFieldTypeOneValue(int id)
    {
        try
        {
            var sql = "DELETE FROM tbl_fieldsTypeOne WHERE id_tbl_fields = @id";
            var result = await _db.SaveData(sql, new { id });
            return result;
        }
        catch (Exception)
        {
            _db.Rollback();
            throw new Exception("Die Werte des Feldes konnten nicht gelöscht werden.");
        }
    }
    
    public async Task<List<FieldTypeTwoModel>> GetAllFieldTypeTwo()
    {
        // Returns only type-2 fields that have a tbl_fieldsTypeTwo row and whose
        // id_unterkategorien exists in unterkategorien, since both joins are inner.
        var sql = "select f.*, id_unterkategorien, u.unterkategorie, u.kategorie_ID " +
                  "from tbl_fields f join tbl_fieldsTypeTwo ft on ft.id_tbl_fields = f.ID " +
                  "join unterkategorien u on ft.id_unterkategorien = u.ID;";

        var result = await _db.LoadData<FieldTypeTwoModel, object>(sql, new {});
        return result;
    }

    public async Task<FieldTypeTwoModel> GetFieldTypeTwoById(int fieldId)
    {
        var sql = "select f.*, id_unterkategorien, u.unterkategorie, u.kategorie_ID " +
                  "from tbl_fields f join tbl_fieldsTypeTwo ft on ft.id_tbl_fields = f.ID " +
                  "join unterkategorien u on ft.id_unterkategorien = u.ID " +
                  "where id_tbl_fields = @fieldID;";

        var result = await _db.LoadData<FieldTypeTwoModel, object>(sql, new { fieldId });

        if (result.Count < 1)
        {
            throw new ArgumentException("No data found for given fieldId", nameof(fieldId));
        }
        return result[0];
    }

    public async Task<FieldTypeTwoModel> CreateFieldTypeTwo(FieldTypeTwoModel f)
    {
        return await CreateFieldTypeTwo(f.Name, f.Description, f.CustomRow, f.PreviousValue, f.Id_unterkategorien);
    }
    /// <summary>
    /// On failure, logs the sub-category ID and the name that was to be created, then rethrows the
    /// original exception.
    /// </summary>
    public async Task<FieldTypeTwoModel> CreateFieldTypeTwo(string name, string description, string customRow, bool previousValue, int value)
    {
        try
        {
            var createResult = await CreateBasicField(name, 2, description, customRow, previousValue);
            await CreateFieldTypeTwoValue(createResult, value);
            return await GetFieldTypeTwoById(createResult);
        }
        catch (Exception e)
        {
            Console.WriteLine("FEHLER HIER: value = " + value);
            Console.WriteLine("Sollte erstellen = " + name);
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// value is stored as id_unterkategorien. Anything but one inserted row rolls back and throws.
    /// </summary>
    public async Task<int> CreateFieldTypeTwoValue(int fieldId, int value)
    {
        var sql = "INSERT INTO tbl_fieldsTypeTwo(id_tbl_fields, id_unterkategorien) VALUES(@fieldId, @unterkategorieID)";
        var result = await _db.SaveData(sql, new { fieldId, unterkategorieID = value });

        if (result != 1)
        {
            _db.Rollback();
            throw new Exception("Die angegebene Unterkategorie ID konnte nicht gespeichert werden.");
        }
        return result;
    }
    
    public async Task<FieldTypeTwoModel> UpdateFieldTypeTwo(int id, string name, string description, string customRow, 
                                                            bool previousValue, int value)
    {
        await UpdateBasicField(id, name, description, customRow, previousValue);
        
        var fieldSql = "UPDATE tbl_fieldsTypeTwo SET id_unterkategorien = @value WHERE id_tbl_fields = @id";
        var updateFieldResult = await _db.SaveData(fieldSql, new { id, value });

        if (updateFieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Der angegebene Wert des Feldes konnte nicht aktualisiert werden.");
        }

        return await GetFieldTypeTwoById(id);
    }

    public async Task<bool> DeleteFieldTypeTwo(int id)
    {
        await CheckFieldForDelete(id);
        await DeleteFieldTypeTwoValue(id);
        await DeleteBasicField(id);
        
        return true;
    }

    private async Task<int> DeleteFieldTypeTwoValue(int id)
    {
        try
        {
            var sql = "DELETE FROM tbl_fieldsTypeTwo WHERE id_tbl_fields = @id";
            var result = await _db.SaveData(sql, new { id });
            
            return result;
        }
        catch (Exception)
        {
            _db.Rollback();
            throw new Exception("Die Werte des Feldes konnten nicht gelöscht werden.");
        }
    }

    /// <summary>
    /// Sums Betrag of the transactions booked from start to end inclusive (BETWEEN) whose
    /// Unterkateg equals the kategorie_ID of the field's sub-category.
    /// </summary>
    public async Task<decimal> GetFieldTypeTwoValuesById(int fieldId, DateOnly start, DateOnly end)
    {
        var sql = "select sum(Betrag) as SUM from transaktionen " +
                  "where Buchdatum between str_to_date(@start, '%e.%m.%Y') and str_to_date(@end, '%e.%m.%Y') and Unterkateg = " +
                  "(select uk.kategorie_ID from tbl_fieldsTypeTwo ftt " +
                  "join unterkategorien uk on ftt.id_unterkategorien = uk.ID " +
                  "where ftt.id_tbl_fields = @fieldId);";
        
        // Both dates are sent as text, with day and month without leading zeros and a four-digit
        // year, which str_to_date reads back with '%e.%m.%Y'.
        var result = await _db.LoadData<DecimalModel, object>(sql, new 
                                                                { fieldId, 
                                                                    start = start.ToString("d.M.yyyy"), 
                                                                    end = end.ToString("d.M.yyyy") });
        if (result.Count < 1)
        {
            return 0;
        }
        return result[0].SUM;
    }
    
    /// <summary>
    /// Computes the same sum, limited to one id_tbl_periods value instead of a date range.
    /// </summary>
    public async Task<decimal> GetFieldTypeTwoValuesById(int fieldId, int periodId)
    {
        var sql = "select sum(Betrag) as SUM from transaktionen " +
                  "where id_tbl_periods = @periodId and Unterkateg = " +
                  "(select uk.kategorie_ID from tbl_fieldsTypeTwo ftt " +
                  "join unterkategorien uk on ftt.id_unterkategorien = uk.ID " +
                  "where ftt.id_tbl_fields = @fieldId);";

        var result = await _db.LoadData<DecimalModel, object>(sql, new { fieldId, periodId });
        
        if (result.Count < 1)
        {
            return 0;
        }
        return result[0].SUM;
    }

    
    public async Task<List<FieldTypeThreeModel>> GetAllFieldTypeThree()
    {
        // Resolves the betriebszweige_hauptkategorien link to both its hauptkategorien and
        // betriebszweige entries, so each model carries both names together with HK_ID and BZ_ID.
        var sql = "select f.*, id_betriebszweige_hauptkategorien, h.hauptkategorie, h.HK_ID, b.Betriebszweig, b.BZ_ID " +
                  "from tbl_fields f join tbl_fieldsTypeThree ft on ft.id_tbl_fields = f.ID " +
                  "join betriebszweige_hauptkategorien bh on ft.id_betriebszweige_hauptkategorien = bh.ID " +
                  "join hauptkategorien h on bh.id_hauptkategorien = h.ID " +
                  "join betriebszweige b on bh.id_betriebszweige = b.ID;";
        
        var result = await _db.LoadData<FieldTypeThreeModel, object>(sql, new {});
        return result;
    }

    public async Task<FieldTypeThreeModel> GetFieldTypeThreeById(int fieldId)
    {
        var sql = "select f.*, id_betriebszweige_hauptkategorien, h.hauptkategorie, h.HK_ID, b.Betriebszweig, b.BZ_ID " +
                  "from tbl_fields f join tbl_fieldsTypeThree ft on ft.id_tbl_fields = f.ID " +
                  "join betriebszweige_hauptkategorien bh on ft.id_betriebszweige_hauptkategorien = bh.ID " +
                  "join hauptkategorien h on bh.id_hauptkategorien = h.ID " +
                  "join betriebszweige b on bh.id_betriebszweige = b.ID " +
                  "where f.ID = @fieldID;";
        
        var result = await _db.LoadData<FieldTypeThreeModel, object>(sql, new { fieldId });
        if (result.Count < 1)
        {
            throw new ArgumentException("No data found for given fieldId", nameof(fieldId));
        }
        return result[0];
    }

    public async Task<FieldTypeThreeModel> CreateFieldTypeThree(FieldTypeThreeModel f)
    {
        return await CreateFieldTypeThree(f.Name, f.Description, f.CustomRow, f.PreviousValue, f.Id_betriebszweige_hauptkategorien);
    }
    public async Task<FieldTypeThreeModel> CreateFieldTypeThree(string name, string description, string customRow, bool previousValue, int value)
    {
        var createResult = await CreateBasicField(name, 3, description, customRow, previousValue);
        await CreateFieldTypeThreeValue(createResult, value);
        return await GetFieldTypeThreeById(createResult);
    }
    
    public async Task<int> CreateFieldTypeThreeValue(int fieldId, int value)
    {
        var sql = "INSERT INTO tbl_fieldsTypeThree(id_tbl_fields, id_betriebszweige_hauptkategorien) " +
                  "VALUES(@fieldId, @hauptkategorieID)";
        
        var result = await _db.SaveData(sql, new { fieldId, hauptkategorieID = value });

        if (result != 1)
        {
            _db.Rollback();
            throw new Exception("Die angegebene Hauptkategorie ID konnte nicht gespeichert werden.");
        }
        return result;
    }
    
    public async Task<FieldTypeThreeModel> UpdateFieldTypeThree(int id, string name, string description, string customRow, 
                                                                bool previousValue, int value)
    {
        await UpdateBasicField(id, name, description, customRow, previousValue);
        var fieldSql = "UPDATE tbl_fieldsTypeThree SET id_betriebszweige_hauptkategorien = @value WHERE id_tbl_fields = @id";
        var updateFieldResult = await _db.SaveData(fieldSql, new { id, value });

        if (updateFieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Der angegebene Wert des Feldes konnte nicht aktualisiert werden.");
        }

        return await GetFieldTypeThreeById(id);
    }
    
    public async Task<bool> DeleteFieldTypeThree(int id)
    {
        await CheckFieldForDelete(id);
        await DeleteFieldTypeThreeValue(id);
        await DeleteBasicField(id);
        
        return true;
    }

    private async Task<int> DeleteFieldTypeThreeValue(int id)
    {
        try
        {
            var sql = "DELETE FROM tbl_fieldsTypeThree where id_tbl_fields = @id";
            var result = await _db.SaveData(sql, new { id });
            
            return result;
        }
        catch (Exception)
        {
            _db.Rollback();
            throw new Exception("Die Werte des Feldes konnten nicht gelöscht werden.");
        }
    }

    /// <summary>
    /// Sums across all unterkategorien attached to the field's betriebszweige_hauptkategorien row,
    /// not just one sub-category. coalesce turns a range with no matching transactions into 0
    /// instead of NULL.
    /// </summary>
    public async Task<decimal> GetFieldTypeThreeValuesById(int fieldId, DateOnly start, DateOnly end)
    {
        var sql = "select coalesce(sum(Betrag), 0) as SUM from transaktionen " +
                  "join unterkategorien u on transaktionen.Unterkateg = u.kategorie_ID " +
                  "join betriebszweige_hauptkategorien bh on u.id_betriebszweige_hauptkategorien = bh.ID " +
                  "where Buchdatum between str_to_date(@startdate, '%e.%m.%Y') and str_to_date(@enddate, '%e.%m.%Y') and " +
                  "bh.ID = (select id_betriebszweige_hauptkategorien " +
                  "from tbl_fieldsTypeThree ftt where ftt.id_tbl_fields = @fieldId)";
        
        var result = await _db.LoadData<DecimalModel, object>(sql, new { fieldId, startdate = start.ToString("d.M.yyyy"), 
            enddate = end.ToString("d.M.yyyy") });
        if (result.Count < 1)
        {
            return 0;
        }
        return result[0].SUM;
    }
    
    /// <summary>
    /// Computes the same sum, limited to one id_tbl_periods value instead of a date range.
    /// </summary>
    public async Task<decimal> GetFieldTypeThreeValuesById(int fieldId, int periodId)
    {
        var sql = "select coalesce(sum(Betrag), 0) as SUM from transaktionen " +
                  "join unterkategorien u on transaktionen.Unterkateg = u.kategorie_ID " +
                  "join betriebszweige_hauptkategorien bh on u.id_betriebszweige_hauptkategorien = bh.ID " +
                  "where id_tbl_periods = @periodId and " +
                  "bh.ID = (select id_betriebszweige_hauptkategorien " +
                  "from tbl_fieldsTypeThree ftt where ftt.id_tbl_fields = @fieldId)";
        
        var result = await _db.LoadData<DecimalModel, object>(sql, new { fieldId, periodId });
        if (result.Count < 1)
        {
            return 0;
        }
        return result[0].SUM;
    }
    
    
    public async Task<List<FieldTypeFourModel>> GetAllFieldTypeFour()
    {
        // Loads type-4 fields with their betriebszweige row. Only fields that have both a
        // tbl_fieldsTypeFour row and a matching betriebszweige entry are returned.
        var sql = "select f.*, id_betriebszweige, Betriebszweig, b.BZ_ID " +
                  "from tbl_fields f join tbl_fieldsTypeFour ft on ft.id_tbl_fields = f.ID " +
                  "join betriebszweige b on b.ID = ft.id_betriebszweige";
        
        var result = await _db.LoadData<FieldTypeFourModel, dynamic>(sql, new {});
        return result;
    }

    public async Task<FieldTypeFourModel> GetFieldTypeFourById(int fieldId)
    {
        var sql = "select f.*, id_betriebszweige, Betriebszweig, b.BZ_ID " +
                  "from tbl_fields f join tbl_fieldsTypeFour ft on ft.id_tbl_fields = f.ID " +
                  "join betriebszweige b on b.ID = ft.id_betriebszweige " +
                  "where id_tbl_fields = @fieldID";
        
        var result = await _db.LoadData<FieldTypeFourModel, object>(sql, new { fieldId });
        if (result.Count < 1)
        {
            throw new ArgumentException("No data found for given fieldId", nameof(fieldId));
        }
        return result[0];
    }

    public async Task<FieldTypeFourModel> CreateFieldTypeFour(FieldTypeFourModel f)
    {
        return await CreateFieldTypeFour(f.Name, f.Description, f.CustomRow, f.PreviousValue, f.Id_betriebszweige);
    }
    /// <summary>
    /// Inserts the side row inline rather than through CreateFieldTypeFourValue, using the same SQL
    /// and the same failure handling after the base row exists.
    /// </summary>
    public async Task<FieldTypeFourModel> CreateFieldTypeFour(string name, string description, string customRow, 
                                                              bool previousValue, int value)
    {
        var fieldSql = "INSERT INTO tbl_fieldsTypeFour(id_tbl_fields, id_betriebszweige) values(@fieldId, @betriebszweigID)";
        var createResult = await CreateBasicField(name, 4, description, customRow, previousValue);
        var fieldResult = await _db.SaveData(fieldSql, new { fieldId = createResult, betriebszweigID = value });

        if (fieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Die angegebene Hauptkategorie ID konnte nicht gespeichert werden.");
        }
        return await GetFieldTypeFourById(createResult);
    }
    
    public async Task<int> CreateFieldTypeFourValue(int fieldId, int value)
    {
        var fieldSql = "INSERT INTO tbl_fieldsTypeFour(id_tbl_fields, id_betriebszweige) values(@fieldId, @betriebszweigID)";
        var fieldResult = await _db.SaveData(fieldSql, new { fieldId, betriebszweigID = value });

        if (fieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Die angegebene Hauptkategorie ID konnte nicht gespeichert werden.");
        }

        return fieldResult;
    }
    
    public async Task<FieldTypeFourModel> UpdateFieldTypeFour(int id, string name, string description, string customRow,
                                                              bool previousValue, int value)
    {
        await UpdateBasicField(id, name, description, customRow, previousValue);
        
        var fieldSql = "UPDATE tbl_fieldsTypeFour SET id_betriebszweige = @value WHERE id_tbl_fields = @id";
        var updateFieldResult = await _db.SaveData(fieldSql, new { id, value });

        if (updateFieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Der angegebene Wert des Feldes konnte nicht aktualisiert werden.");
        }
        
        return await GetFieldTypeFourById(id);
    }
    
    public async Task<bool> DeleteFieldTypeFour(int id)
    {
        await CheckFieldForDelete(id);
        await DeleteFieldTypeFourValue(id);
        await DeleteBasicField(id);
        
        return true;
    }

    private async Task<int> DeleteFieldTypeFourValue(int id)
    {
        try
        {
            var sql = "DELETE FROM tbl_fieldsTypeFour where id_tbl_fields = @id";
            var result = await _db.SaveData(sql, new { id });

            return result;
        }
        catch (Exception)
        {
            _db.Rollback();
            throw new Exception("Die Werte des Feldes konnten nicht gelöscht werden.");
        }
    }
    
    /// <summary>
    /// Sums every transaction whose sub-category belongs to any betriebszweige_hauptkategorien link
    /// of the field's betriebszweige entry. That is one level wider than a type-3 sum, within the
    /// inclusive date range.
    /// </summary>
    public async Task<decimal> GetFieldTypeFourValuesById(int fieldId, DateOnly start, DateOnly end)
    {
        var sql = "select sum(Betrag) as SUM from transaktionen " +
                  "join unterkategorien u on transaktionen.Unterkateg = u.kategorie_ID " +
                  "join betriebszweige_hauptkategorien bh on u.id_betriebszweige_hauptkategorien = bh.ID " +
                  "join betriebszweige b on b.ID = bh.id_betriebszweige " +
                  "where Buchdatum between str_to_date(@start, '%e.%m.%Y') and str_to_date(@end, '%e.%m.%Y') and " +
                  "b.ID = (select ftf.id_betriebszweige from tbl_fieldsTypeFour ftf " +
                  "where ftf.id_tbl_fields = @fieldId)";
        
        var result = await _db.LoadData<DecimalModel, object>(sql, new 
                                                                { 
                                                                    fieldId, 
                                                                    start = start.ToString("d.M.yyyy"), 
                                                                    end = end.ToString("d.M.yyyy") 
                                                                });
        if (result.Count < 1)
        {
            return 0;
        }
        return result[0].SUM;
    }
    
    /// <summary>
    /// Computes the same sum, limited to one id_tbl_periods value instead of a date range.
    /// </summary>
    public async Task<decimal> GetFieldTypeFourValuesById(int fieldId, int periodId)
    {
        var sql = "select sum(Betrag) as SUM from transaktionen " +
                  "join unterkategorien u on transaktionen.Unterkateg = u.kategorie_ID " +
                  "join betriebszweige_hauptkategorien bh on u.id_betriebszweige_hauptkategorien = bh.ID " +
                  "join betriebszweige b on b.ID = bh.id_betriebszweige " +
                  "where id_tbl_periods = @periodId and " +
                  "b.ID = (select ftf.id_betriebszweige from tbl_fieldsTypeFour ftf " +
                  "where ftf.id_tbl_fields = @fieldId)";
        
        var result = await _db.LoadData<DecimalModel, object>(sql, new { fieldId, periodId });
        if (result.Count < 1)
        {
            return 0;
        }
        return result[0].SUM;
    }
    
    
    /// <summary>
    /// Inserts each value as a new row without checking for an existing scale and date pair.
    /// UpdateFieldTypeFive is the path that updates existing pairs.
    /// </summary>
    public async Task CreateFieldTypeFiveValues(int fieldId, List<FieldTypeFiveValue> values)
    {
        foreach (var v in values)
        {
            await CreateFieldTypeFiveValueRow(fieldId, v);
        }
    }
    /// <summary>
    /// Writes one row per value, keyed by field, scale and date. A result other than one row rolls
    /// back and throws, and the catch logs the error before rethrowing.
    /// </summary>
    private async Task CreateFieldTypeFiveValueRow(int id, FieldTypeFiveValue value)
    {
        try
        {
            var sql = "INSERT INTO tbl_fieldsTypeFive(id_tbl_fields, scale, date, value) " +
                      "VALUES (@fieldId, @scale, @date, @value)";
            var result = await _db.SaveData(sql, new { fieldId = id, value.Scale, value.Date, value.Value });

            if (result != 1)
            {
                _db.Rollback();
                throw new Exception("Es gab ein Problem beim speichern der Werte.");
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }
    /// <summary>
    /// Matches on field, scale and date. Exactly one row must change, so an update that matches no
    /// row or several rows rolls back and throws.
    /// </summary>
    private async Task UpdateFieldTypeFiveValueRow(int id, FieldTypeFiveValue value)
    {
        var sql = "UPDATE tbl_fieldsTypeFive SET value = @value WHERE id_tbl_fields = @id AND " +
                  "scale = @scale AND date = @date";
        var result = await _db.SaveData(sql, new { id, value.Scale, value.Date, value.Value });

        if (result != 1)
        {
            _db.Rollback();
            throw new Exception("Es gab ein Problem beim speichern der Werte.");
        }
    }

    /// <summary>
    /// UpdateFieldTypeFive uses this existence test to choose between update and insert for each
    /// value.
    /// </summary>
    private async Task<bool> ExistsFieldTypeFiveValue(int id, FieldTypeFiveValue value)
    {
        var sql = "SELECT * FROM tbl_fieldsTypeFive WHERE id_tbl_fields = @id AND " +
                  "scale = @scale AND date = @date";

        var result = await _db.LoadData<FieldTypeFiveValue, object>(sql, new
                                                                   { id, 
                                                                         value.Scale, 
                                                                         value.Date });

        return result.Count > 0;
    }
    
    /// <summary>
    /// With withValueProperty set, Values holds every dated value, because the range spans
    /// DateOnly.MinValue to DateOnly.MaxValue. Otherwise Values is left as the mapper produced it
    /// from the tbl_fields row.
    /// </summary>
    public async Task<FieldTypeFiveModel> GetFieldTypeFiveById(int fieldId, bool withValueProperty = true)
    {
        var sql = "select * from tbl_fields where ID = @fieldId";
        var result = await _db.LoadData<FieldTypeFiveModel, object>(sql, new { fieldId });
        if (result.Count < 1)
        {
            throw new ArgumentException("No data found for given fieldId", nameof(fieldId));
        }
        
        if (withValueProperty)
        {
            var typeFive = result[0];

            typeFive.Values = await GetFieldTypeFiveValues(fieldId, DateOnly.MinValue, DateOnly.MaxValue);
        
            return typeFive;
        }

        return result[0];
    }

    public async Task<FieldTypeFiveModel> CreateFieldTypeFive(FieldTypeFiveModel f, bool withValueProperty = true)
    {
        // Basic data only: the values come through UpdateFieldTypeFive.
        return await CreateFieldTypeFive(f.Name, f.Description, f.CustomRow, f.PreviousValue, [], withValueProperty);
    }
    
    /// <summary>
    /// values may be empty, as it is when called from the model overload. Every given value is
    /// inserted as a new row before the reload.
    /// </summary>
    public async Task<FieldTypeFiveModel> CreateFieldTypeFive(string name, string description, string customRow, 
                                                              bool previousValue,
                                                              List<FieldTypeFiveValue> values,
                                                              bool withValueProperty = true)
    {
        var createResult = await CreateBasicField(name, 5, description, customRow, previousValue);
        
        foreach (var v in values)
        {
            await CreateFieldTypeFiveValueRow(createResult, v);
        }
        
        return await GetFieldTypeFiveById(createResult, withValueProperty);
    }
    
    /// <summary>
    /// Works as an upsert per value: existing field, scale and date rows get the new value, and new
    /// pairs are inserted. Stored values missing from the list stay as they are, since nothing is
    /// deleted.
    /// </summary>
    public async Task<FieldTypeFiveModel> UpdateFieldTypeFive(int id, string name, string description, string customRow, 
                                                              bool previousValue,
                                                              List<FieldTypeFiveValue> values,
                                                              bool withValueProperty = true)
    {
        await UpdateBasicField(id, name, description, customRow, previousValue);
        
        foreach (var value in values)
        {
            if (await ExistsFieldTypeFiveValue(id, value))
            {
                await UpdateFieldTypeFiveValueRow(id, value);
            }
            else
            {
                await CreateFieldTypeFiveValueRow(id, value);
            }
        }
        
        return await GetFieldTypeFiveById(id, withValueProperty);
    }
    
    public async Task<bool> DeleteFieldTypeFive(int id)
    {
        await CheckFieldForDelete(id);
        await DeleteFieldTypeFiveValue(id);
        await DeleteBasicField(id);
        
        return true;
    }

    private async Task<int> DeleteFieldTypeFiveValue(int id)
    {
        try
        {
            var sql = "DELETE FROM tbl_fieldsTypeFive where id_tbl_fields = @id";
            
            var result = await _db.SaveData(sql, new { id });
            return result;
        }
        catch (Exception)
        {
            _db.Rollback();
            throw new Exception("Die Werte des Feldes konnten nicht gelöscht werden.");
        }
    }

    /// <summary>
    /// Returns the stored rows whose date lies in the inclusive range. The dates are sent as text
    /// and parsed with '%d.%m.%Y'.
    /// </summary>
    public async Task<List<FieldTypeFiveValue>> GetFieldTypeFiveValues(int fieldId, DateOnly startDate, DateOnly endDate)
    {
        var sql = "select * from tbl_fieldsTypeFive where id_tbl_fields = @fieldId " +
                  "and date between str_to_date(@start, '%d.%m.%Y') and str_to_date(@end, '%d.%m.%Y');";
        
        var result = await _db.LoadData<FieldTypeFiveValue, object>(sql, new { fieldId, 
                                                                                       start = startDate.ToString("d.M.yyyy"), 
                                                                                       end = endDate.ToString("d.M.yyyy") 
                                                                                   });
        return result;
    }
    
    /// <summary>
    /// Adds up value over the same inclusive date range for one field.
    /// </summary>
    public async Task<decimal> GetFieldTypeFiveValueSum(int fieldId, DateOnly startDate, DateOnly endDate)
    {
        var sql = "select sum(value) as SUM from tbl_fieldsTypeFive where id_tbl_fields = @fieldId and " +
                  "date between str_to_date(@startdate, '%e.%m.%Y') and str_to_date(@enddate, '%e.%m.%Y');";
        
        var result = await _db.LoadData<DecimalModel, object>(sql, new { fieldId, 
                                                                          startdate = startDate.ToString("d.M.yyyy"), 
                                                                          enddate = endDate.ToString("d.M.yyyy") 
                                                                });
        if (result.Count < 1)
        {
            return 0;
        }
        return result[0].SUM;
    }

    
    /// <summary>
    /// Requires a tbl_fieldsTypeSix row, otherwise it throws. id_konten is a string key and is used
    /// against konten.konto in GetFieldTypeSixValueSum.
    /// </summary>
    public async Task<FieldTypeSixModel> GetFieldTypeSixById(int fieldId)
    {
        var sql = "select f.*, id_konten from tbl_fieldsTypeSix " +
                  "join (select * from tbl_fields where ID = @fieldId) f " +
                  "on tbl_fieldsTypeSix.id_tbl_fields = f.ID";
        
        var result = await _db.LoadData<FieldTypeSixModel, object>(sql, new { fieldId });
        if (result.Count < 1)
        {
            throw new ArgumentException("No data found for given fieldId", nameof(fieldId));
        }
        return result[0];
    }

    public async Task<FieldTypeSixModel> CreateFieldTypeSix(FieldTypeSixModel f)
    {
        return await CreateFieldTypeSix(f.Name, f.Description, f.CustomRow, f.PreviousValue, f.Id_konten);
    }
    /// <summary>
    /// Inserts the side row inline after the base row exists, with the same SQL as
    /// CreateFieldTypeSixValue.
    /// </summary>
    public async Task<FieldTypeSixModel> CreateFieldTypeSix(string name, string description, string customRow, 
                                                            bool previousValue, string idKonten)
    {
        var fieldSql = "INSERT INTO tbl_fieldsTypeSix(id_tbl_fields, id_konten) VALUES(@fieldId, @idKonten)";
        var createResult = await CreateBasicField(name, 6, description, customRow, previousValue);
        var fieldResult = await _db.SaveData(fieldSql, new { fieldId = createResult, idKonten });

        if (fieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Die angegebene Hauptkategorie ID konnte nicht gespeichert werden.");
        }
        return await GetFieldTypeSixById(createResult);
    }
    
    public async Task<int> CreateFieldTypeSixValue(int fieldId, string idKonten)
    {
        var fieldSql = "INSERT INTO tbl_fieldsTypeSix(id_tbl_fields, id_konten) VALUES(@fieldId, @idKonten)";
        var fieldResult = await _db.SaveData(fieldSql, new { fieldId, idKonten });

        if (fieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Die angegebene Hauptkategorie ID konnte nicht gespeichert werden.");
        }
        return fieldResult;
    }
    
    public async Task<FieldTypeSixModel> UpdateFieldTypeSix(int id, string name, string description, string customRow, 
                                                            bool previousValue, string idKonten)
    {
        await UpdateBasicField(id, name, description, customRow, previousValue);
        
        var updateFieldSql = "UPDATE tbl_fieldsTypeSix SET id_konten = @idKonten WHERE id_tbl_fields = @id";
        var updateFieldResult = await _db.SaveData(updateFieldSql, new { id, idKonten });

        if (updateFieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Der angegebene Wert des Feldes konnte nicht aktualisiert werden.");
        }
        
        return await GetFieldTypeSixById(id);
    }
    
    public async Task<bool> DeleteFieldTypeSix(int id)
    {
        await CheckFieldForDelete(id);
        await DeleteFieldTypeSixValue(id);
        await DeleteBasicField(id);
        
        return true;
    }

    private async Task<int> DeleteFieldTypeSixValue(int id)
    {
        try
        {
            var sql = "DELETE FROM tbl_fieldsTypeSix where id_tbl_fields = @id";
            var result = await _db.SaveData(sql, new { id });

            return result;
        }
        catch (Exception)
        {
            _db.Rollback();
            throw new Exception("Die Werte des Feldes konnten nicht gelöscht werden.");
        }
    }

    public async Task<decimal> GetFieldTypeSixValueSum(int fieldId, DateOnly enddate)
    {
        // Account balance up to enddate: the account's opening balance plus all transactions
        // booked on or before that date. Without transactions the sum counts as 0, so the
        // opening balance alone is returned.
        var sql = "select (coalesce(sum(Betrag), 0) + (select k.startsaldo from tbl_fields f " +
                  "join tbl_fieldsTypeSix fs on f.ID = fs.id_tbl_fields " +
                  "join konten k on fs.id_konten = k.konto where f.ID = @fieldId)) as SUM from transaktionen " +
                  "where Kontonumme = (select k.konto from tbl_fields f " +
                  "join tbl_fieldsTypeSix fs on f.ID = fs.id_tbl_fields join konten k on fs.id_konten = k.konto " +
                  "where f.ID = @fieldId) " +
                  "and Buchdatum <= str_to_date(@enddate, '%e.%m.%Y');";
        
        // enddate is sent in the same day.month.year text form as in the other sums. The
        // comparison is <=, so transactions booked on enddate itself are included.
        var result = await _db.LoadData<DecimalModel, object>(sql, new 
                                                                { fieldId, 
                                                                    enddate = enddate.ToString("d.M.yyyy") 
                                                                });
        if (result.Count < 1)
        {
            return 0;
        }
        return result[0].SUM;
    }
    
    
    /// <summary>
    /// Type 7 has no side table, so creating it writes only the base row, and the result is the
    /// plain FieldModel from GetFieldById.
    /// </summary>
    public async Task<FieldModel> CreateFieldTypeSeven(FieldModel f)
    {
        return await CreateFieldTypeSeven(f.Name, f.Description, f.CustomRow, f.PreviousValue);
    }
    public async Task<FieldModel> CreateFieldTypeSeven(string name, string description, string customRow, 
                                                       bool previousValue)
    {
        var createResult = await CreateBasicField(name, 7, description, customRow, previousValue);
        return await GetFieldById(createResult);
    }
    
    public async Task<FieldModel> UpdateFieldTypeSeven(int id, string name, string description, string customRow, 
                                                       bool previousValue)
    {
        await UpdateBasicField(id, name, description, customRow, previousValue);
        
        return await GetFieldById(id);
    }
    
    /// <summary>
    /// Still runs CheckFieldForDelete, so a type-7 field that is used in a report, a formula or a
    /// group is not deleted.
    /// </summary>
    public async Task<bool> DeleteFieldTypeSeven(int id)
    {
        await CheckFieldForDelete(id);
        await DeleteBasicField(id);
        
        return true;
    }
    
    /// <summary>
    /// Adds up Betrag over the inclusive range for transactions that have no Unterkateg; no
    /// category or account filter is applied.
    /// </summary>
    public async Task<decimal> GetFieldTypeSevenValueSumById(int fieldId, DateOnly startDate, DateOnly endDate)
    {
        var sql = "select sum(Betrag) as SUM from transaktionen " +
                  "where Buchdatum between str_to_date(@startdate, '%e.%m.%Y') " +
                  "and str_to_date(@enddate, '%e.%m.%Y') and Unterkateg is null;";
        
        var result = await _db.LoadData<DecimalModel, object>(sql, new { fieldId, 
                                                                          startdate = startDate.ToString("d.M.yyyy"), 
                                                                          enddate = endDate.ToString("d.M.yyyy") 
                                                                });
        if (result.Count < 1)
        {
            return 0;
        }
        return result[0].SUM;
    }


    /// <summary>
    /// Loads the group together with its config row; more than one config row, or none, throws
    /// ArgumentException. The members are plain FieldModel rows, without their own details or
    /// nested members.
    /// </summary>
    public async Task<FieldTypeEightModel> GetFieldTypeEightById(int fieldId)
    {
        var sql = "select *, f.ID as ID from tbl_fields f join tbl_fieldsTypeEightConfig fc on f.ID = fc.id_tbl_fields " +
                  "where f.ID = @fieldId";
        
        var result = await _db.LoadData<FieldTypeEightModel, object>(sql, new { fieldId });
        
        if (result.Count > 1)
        {
            throw new ArgumentException("Es wurden mehr Daten unter der Feld ID " + fieldId + 
                                        " gefunden als erwartet -> ", nameof(fieldId));
        }
        
        if (result.Count < 1)
        {
            throw new ArgumentException("No data found for given fieldId " + fieldId + " -> ", nameof(fieldId));
        }

        // Members are returned in their stored order (`index`).
        var subSql = "select f.* from tbl_fieldsTypeEight fe join tbl_fields f on fe.id_tbl_fields = f.ID " +
                     "where fe.typeEightField = @fieldId order by fe.`index`";
        
        var subResult = await _db.LoadData<FieldModel, object>(subSql, new { fieldId });

        result[0].Childs = subResult;
        
        return result[0];
    }
    
    public async Task<FieldTypeEightModel> CreateFieldTypeEight(FieldTypeEightModel f)
    {
        // Basic data and config only: the members come through UpdateFieldTypeEight.
        return await CreateFieldTypeEight(f.Name, f.Description, f.CustomRow, f.PreviousValue, [], f.DisplaySum);
    }
    /// <summary>
    /// Runs three steps on the new ID: the base row, the config row with displaySum, and then one
    /// membership row per child. Each child ID is taken as given.
    /// </summary>
    public async Task<FieldTypeEightModel> CreateFieldTypeEight(string name, string description, string customRow, 
                                                                bool previousValue,
                                                                List<FieldModel> childs, bool displaySum)
    {
        var createResult = await CreateBasicField(name, 8, description, customRow, previousValue);

        var settingsSql = "INSERT INTO tbl_fieldsTypeEightConfig(id_tbl_fields, displaySum) " +
                             "values(@typeEightField, @displaySum)";
        var fieldResult = await _db.SaveData(settingsSql, new { typeEightField = createResult, displaySum });

        if (fieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Die angegebene Hauptkategorie ID konnte nicht gespeichert werden.");
        }

        var createValueSql = "INSERT INTO tbl_fieldsTypeEight(typeeightfield, id_tbl_fields, `index`) " +
                             "VALUES(@typeEightField, @id_tbl_fields, @index)";
        // `index` comes from the child's position in the list, so GetFieldTypeEightById returns
        // the members in the same order.
        for (var i = 0; i < childs.Count; i++)
        {
            var createValueResult = await _db.SaveData(createValueSql, 
                                                       new { typeEightField = createResult, 
                                                           id_tbl_fields = childs[i].Id,
                                                           index = i });
            if (createValueResult <= 0)
            {
                _db.Rollback();
                throw new Exception("Die angegebene Hauptkategorie ID konnte nicht gespeichert werden.");
            }
        }
        return await GetFieldTypeEightById(createResult);
    }
    /// <summary>
    /// Appends one member at a caller-chosen index without touching the other rows. Here any
    /// positive affected count counts as success.
    /// </summary>
    public async Task<int> CreateFieldTypeEightValueRow(int fieldId, int index,
                                                        FieldModel value)
    {
        var sql = "INSERT INTO tbl_fieldsTypeEight(typeeightfield, id_tbl_fields, `index`) VALUES(@fieldId, @id_tbl_fields, @index)";
        var result = await _db.SaveData(sql, new
                                         {
                                             fieldId,
                                             id_tbl_fields = value.Id,
                                             index,
                                         });
        if (result <= 0)
        {
            _db.Rollback();
            throw new Exception($"Das Child mit der Id {value.Id} konnte nicht dem klappbaren Felde mit der Id {fieldId} zugewiesen werden.");
        }
        return result;
    }
    
    public async Task<int> CreateFieldTypeEightConfig(int fieldId, bool displaySum)
    {
        var fieldSql = "INSERT INTO tbl_fieldsTypeEightConfig(id_tbl_fields, displaySum) values(@fieldId, @displaySum)";

        var fieldResult = await _db.SaveData(fieldSql, new { fieldId, displaySum });

        if (fieldResult != 1)
        {
            _db.Rollback();
            throw new Exception("Die angegebene Hauptkategorie ID konnte nicht gespeichert werden.");
        }
        
        return fieldResult;
    }
    
    /// <summary>
    /// Replaces the member list: displaySum is updated, then the given childs are inserted with
    /// `index` counting from 0. Passing an empty list leaves the group without members.
    /// </summary>
    public async Task<FieldTypeEightModel> UpdateFieldTypeEight(int id, string name, string description, string customRow,
                                                                bool previousValue,
                                                                List<FieldModel> childs, bool displaySum)
    {
        await UpdateBasicField(id, name, description, customRow, previousValue);

        // Removes all current member rows of this group before re-inserting. The count is not
        // checked, so a group with no members passes.
        var deleteSql = "DELETE FROM tbl_fieldsTypeEight WHERE typeEightField = @id";
        await _db.SaveData(deleteSql, new { id });
        
        var settingsSql = "UPDATE tbl_fieldsTypeEightConfig SET displaySum = @displaySum WHERE id_tbl_fields = @id";
        var settingsResult = await _db.SaveData(settingsSql, new { id, displaySum });

        if (settingsResult != 1)
        {
            _db.Rollback();
            throw new Exception("Die angegebene 2 ID konnte nicht gespeichert werden.");
        }

        var createValueSql = "INSERT INTO tbl_fieldsTypeEight(typeeightfield, id_tbl_fields, `index`) " +
                             "VALUES(@typeEightField, @id_tbl_fields, @index)";
        for (var i = 0; i < childs.Count; i++)
        {
            var createValueResult = await _db.SaveData(createValueSql, 
                                                       new { typeEightField = id, 
                                                           id_tbl_fields = childs[i].Id,
                                                           index = i });
            if (createValueResult != 1)
            {
                _db.Rollback();
                throw new Exception("Die angegebene 1 ID konnte nicht gespeichert werden.");
            }
        }

        return await GetFieldTypeEightById(id);
    }
    
    /// <summary>
    /// Because CheckFieldForDelete is called with false, membership in another group does not
    /// block the delete; the membership rows are removed with the group, the same way
    /// DeleteFieldTypeEightIgnoreRelation removes them.
    /// </summary>
    public async Task<bool> DeleteFieldTypeEight(int id)
    {
        return await DeleteFieldTypeEightIgnoreRelation(id);
    }

    /// <summary>
    /// Removes, in order, the config row, the rows that list this group as a member of another
    /// group, its own member rows, and the base row. The member fields themselves stay; only their
    /// membership ends. Report and formula references still block the delete.
    /// </summary>
    public async Task<bool> DeleteFieldTypeEightIgnoreRelation(int id)
    {
        await CheckFieldForDelete(id, false);
        await DeleteFieldTypeEightConfig(id);
        await DeleteFieldTypeEightAsChild(id);
        await DeleteFieldTypeEightValue(id);
        await DeleteBasicField(id);

        return true;
    }

    /// <summary>
    /// Removes the group's config row. An exception from SaveData triggers Rollback and is rethrown
    /// with the original error text in the message.
    /// </summary>
    private async Task<int> DeleteFieldTypeEightConfig(int id)
    {
        try
        {
            var sql = "DELETE FROM tbl_fieldsTypeEightConfig where id_tbl_fields = @id";
            var result = await _db.SaveData(sql, new { id });

            return result;
        }
        catch (Exception error)
        {
            _db.Rollback();
            Console.WriteLine("Fehler beim entfernen der Feld Konfiguration: " + error);
            throw new Exception("Fehler beim entfernen der Feld Konfiguration: " + error);
        }
    }

    /// <summary>
    /// Deletes the rows where this field is the group, which is its own member list.
    /// </summary>
    private async Task<int> DeleteFieldTypeEightValue(int id)
    {
        try
        {
            var sql = "DELETE FROM tbl_fieldsTypeEight WHERE typeEightField = @id";
            var result = await _db.SaveData(sql, new { id });

            return result;
        }
        catch (Exception error)
        {
            _db.Rollback();
            Console.WriteLine("Fehler beim entfernen der Feld Werte: " + error);
            throw new Exception("Fehler beim entfernen der Feld Werte: " + error);
        }
    }
    
    /// <summary>
    /// Deletes the rows where this field is a member of some other group.
    /// </summary>
    private async Task<int> DeleteFieldTypeEightAsChild(int id)
    {
        try
        {
            var sql = "DELETE FROM tbl_fieldsTypeEight WHERE id_tbl_fields = @id";
            var result = await _db.SaveData(sql, new { id });

            return result;
        }
        catch (Exception error)
        {
            _db.Rollback();
            Console.WriteLine("Fehler beim entfernen der Feld Werte: " + error);
            throw new Exception("Fehler beim entfernen der Feld Werte: " + error);
        }
    }

    private async Task GetDeleteOrder(FieldModel field,
                                      Dictionary<FieldModel, int> sortFields, int layer = 0)
    {
        var currentLayer = layer;
        var fieldEight = await GetFieldTypeEightById(field.Id);
    
        foreach (var f in fieldEight.Childs.Where(f => f.Id_tbl_fieldTypes == 8))
        {
            await GetDeleteOrder(f, sortFields, layer++);
        }
    
        sortFields.Add(fieldEight, currentLayer);
    }
    
    public async Task<FieldModel> CreateFieldTypeNine(FieldModel f)
    {
        return await CreateFieldTypeNine(f.Name, f.Description, f.CustomRow, f.PreviousValue);
    }
    /// <summary>
    /// Like type 7, type 9 has only its base row, so creating it is a CreateBasicField call
    /// followed by a plain reload.
    /// </summary>
    public async Task<FieldModel> CreateFieldTypeNine(string name, string description, string customRow, 
                                                      bool previousValue)
    {
        var createResult = await CreateBasicField(name, 9, description, customRow, previousValue);
        return await GetFieldById(createResult);
    }
    
    public async Task<FieldModel> UpdateFieldTypeNine(int id, string name, string description, string customRow, 
                                                      bool previousValue)
    {
        await UpdateBasicField(id, name, description, customRow, previousValue);

        return await GetFieldById(id);
    }
    
    /// <summary>
    /// Applies the same reference checks as the other typed deletes, then removes only the base
    /// row.
    /// </summary>
    public async Task<bool> DeleteFieldTypeNine(int id)
    {
        await CheckFieldForDelete(id);
        await DeleteBasicField(id);
        
        return true;
    }
}
