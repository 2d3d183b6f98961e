/*
 * Imports and exports report and field definitions as versioned JSON. An import reads a ZIP stream
 * into a fresh temporary folder, rejects entries whose paths leave that folder, and turns each
 * .hre entry into an ExportConfiguration. ImportReports or ImportFields then runs it in a
 * transaction on the shared _db. Fields are created first by ImportFieldsHandler, whose map from
 * exported field ids to new ids lets reports re-link their field configs. Exports load reports or
 * fields, collect the fields they relate to, serialize them with Version, and can delete the
 * chosen records afterwards. CleanNamingOfReportAndFields strips naming-convention text from names
 * inside one transaction.
 */
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using DataAccess.Fields;
using DataAccess.Fields.Model;
using DataAccess.ImportExport.Model;
using DataAccess.NamingConvention;
using DataAccess.Reports;
using DataAccess.Reports.Model;

namespace DataAccess.ImportExport.Classes;

public partial class ImportExportFunctions : IImportExportFunctions
{
    /// <summary>
    /// Shared data access whose transaction is opened, committed and rolled back by the import and
    /// renaming methods, so ImportFieldsHandler runs inside whatever transaction its caller opened.
    /// </summary>
    private readonly SqlDataAccess _db;

    private readonly IFieldFunctions _fieldFunctions;
    private readonly IReportFunctions _reportService;
    private readonly IReportTimespanFunctions _reportTimespanService;
    private readonly INamingConventionService _namingConventionService;
    /// <summary>
    /// Written into every export by both GetExportReportData and GetExportFieldData through
    /// GetExportConfig.
    /// </summary>
    private const string Version = "2.0";
    
    /// <summary>
    /// Used only when an imported file is first read into a JsonElement; the later conversion to
    /// ExportConfiguration, TryConvertTo and all export serialization use the serializer's default
    /// options.
    /// </summary>
    private readonly JsonSerializerOptions _defaultJsonSerializerOptions = new()
    {
        NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString,
        WriteIndented = true,
    };
    public ImportExportFunctions(SqlDataAccess db, IFieldFunctions fieldFunctions, IReportFunctions reportService, IReportTimespanFunctions reportTimespanService, INamingConventionService namingConventionService)
    {
        _db = db;
        _fieldFunctions = fieldFunctions;
        _reportService = reportService;
        _reportTimespanService = reportTimespanService;
        _namingConventionService = namingConventionService;
    }

    /// <summary>
    /// Deserializes the same raw element again as a concrete model, so one exported field can be
    /// read both as the base FieldModel and as its type-specific model. A null result throws,
    /// naming the element's Name property in the message.
    /// </summary>
    private static T TryConvertTo<T>(JsonElement rawField)
    {
        
        T? convertedField = JsonSerializer.Deserialize<T>(rawField);
        if (convertedField == null)
        {
            throw new Exception($"Es kam zu einem Problem bei der Formatierung oder dem erstellen des Feldes: {rawField.GetProperty("Name")}");
        }

        return convertedField;
    }
    /// <summary>
    /// The resulting JSON text becomes the jsonData of the download model that both export paths
    /// return.
    /// </summary>
    private string GetExportConfig(string apiVersion, ExportData data) => JsonSerializer.Serialize(new ExportConfiguration(apiVersion, data));

    /// <summary>
    /// Returns false when the list is null or no entry has a matching Id, and true at the first
    /// match.
    /// </summary>
    private bool ExistFieldInUnstructuredFields(ExportData data, int searchForFieldId)
    {
        if (data.UnstructuredFields == null)
        {
            return false;
        }

        foreach (dynamic unstructuredField in data.UnstructuredFields)
        {
            if (unstructuredField.Id == searchForFieldId)
            {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Every entry of the archive is imported with the same exportType and copyFields, and each
    /// entry runs in its own transaction. Any failure is reported as one exception.
    /// </summary>
    public async Task ImportHreFile(Stream file, ExportType exportType, bool copyFields = false)
    {
        // A new GUID folder per call keeps concurrent imports from sharing files; the finally
        // block removes it.
        string tempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        try 
        {
            Directory.CreateDirectory(tempDirectory);

            // The trailing separator makes the prefix check exact: for a root "/tmp/x", an entry
            // resolving to "/tmp/xy/a.hre" would pass a check against "/tmp/x" but fails against
            // "/tmp/x/".
            string tempDirectoryRoot = Path.GetFullPath(tempDirectory) + Path.DirectorySeparatorChar;

            using (var zipArchive = new ZipArchive(file))
            {

                foreach (var fileOfZip in zipArchive.Entries)
                {
                    // GetFullPath resolves ".." segments, so an entry named "../a.hre" resolves
                    // outside the root and is rejected before anything is written.
                    var filePath = Path.GetFullPath(Path.Combine(tempDirectory, fileOfZip.FullName));
                    if (!filePath.StartsWith(tempDirectoryRoot, StringComparison.Ordinal))
                    {
                        throw new InvalidDataException("Der Dateipfad im Archiv ist ungültig.");
                    }
                    // A folder entry only names a folder; files in subfolders get theirs created.
                    if (fileOfZip.Name == "")
                    {
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
                    // Both streams are disposed before the file is read back below, so the written
                    // content is complete when it is read.
                    await using (var entryStream = fileOfZip.Open())
                    await using (var fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        await entryStream.CopyToAsync(fileStream);
                    }
                
                    // The entry has already been written to disk before its extension is checked;
                    // a non-.hre entry aborts the whole import.
                    // Entries are handled in archive order, and entries imported earlier in the
                    // loop are already committed by then.
                    if (!fileOfZip.Name.EndsWith(".hre"))
                    {
                        throw new FormatException("Der Dateityp wird nicht unterstützt.");
                    }
                    
                    var rawDataToImport = await File.ReadAllTextAsync(filePath);
                    // The JSON is parsed twice: first into a JsonElement, then into
                    // ExportConfiguration. A file whose content is the JSON literal null yields
                    // null here and is rejected.
                    JsonElement parsedData = JsonSerializer.Deserialize<JsonElement>(rawDataToImport, _defaultJsonSerializerOptions);
                    ExportConfiguration? importData = JsonSerializer.Deserialize<ExportConfiguration>(parsedData);
                    
                    if (importData == null)
                    {
                        throw new InvalidDataException("Es konnten keine Daten zum importieren ermittelt werden.");
                    }
                    
                    // A report file imported with ExportType.Field creates only its
                    // UnstructuredFields, because ImportFields ignores the Reports list.
                    switch (exportType)
                    {
                        case ExportType.Report:
                            await ImportReports(importData, copyFields);
                            break;
                        case ExportType.Field:
                            await ImportFields(importData, copyFields);
                            break;
                        default:
                            throw new Exception("Der Exporttyp konnte nicht ermittelt werden.");
                    }
                }
            }
            
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            // The thrown exception carries only the inner message text; the inner exception itself
            // is written to the console and not attached.
            throw new Exception("Fehler bei der Verarbeitung der ZIP-Datei: " + e.Message);
        }
        finally
        {
            // Runs on success and on failure, and deletes everything extracted, including non-.hre
            // entries written before the type check.
            if (Directory.Exists(tempDirectory))
            {
                Directory.Delete(tempDirectory, true);
            }
        }
    }

    /// <summary>
    /// Fields are created first so that fieldIdReferences exists before any report field config
    /// needs a new field id. All reports of the file, and their fields, share one transaction that
    /// commits only at the end.
    /// </summary>
    private async Task ImportReports(ExportConfiguration importData, bool copyFields = false)
    {
        Console.WriteLine("Berichte werden importiert");
        _db.BeginOrUseTransaction();
        try
        {
            // A null or empty report list aborts before any field of the file is created.
            if (importData.Data.Reports?.Count == 0 || importData.Data.Reports == null)
            {
                _db.Rollback();
                throw new Exception("Es konnten keine Berichte gefunden werden.");
            }

            // Maps each exported field id to the id of the field created for it in this import.
            var fieldIdReferences = await ImportFieldsHandler(importData, copyFields);
            
            foreach (var report in importData.Data.Reports)
            {
                if (report.ReportModel == null)
                {
                    _db.Rollback();
                    throw new Exception("Daten eines Berichts konnten nicht ermittelt werden.");
                }

                // A name already in the database gets the naming service's import suffix before
                // the report is created.
                if (await _reportService.CheckIfReportNameExists(report.ReportModel.Name))
                {
                    report.ReportModel.Name = _namingConventionService.AddDefaultImportSuffix(report.ReportModel.Name);
                }
                
                
                // The new report id links the field configs and timespans created below.
                int reportId = await _reportService.CreateReportAsync(report.ReportModel);
                
                if (report.ReportFields != null)
                {
                    
                    foreach (var field in report.ReportFields)
                    {
                        // Every field a report lists must have been created from the file's
                        // UnstructuredFields. One unmapped id rolls back the whole file. Mapped
                        // fields without a Config create no link.
                        if (fieldIdReferences.ContainsKey(field.Id))
                        {
                            if (field.Config != null)
                            {
                                // The config points at the newly created field id, not at the
                                // exported one.
                                await _reportService.CreateReportFieldConfig(field.Config.Index, reportId, fieldIdReferences[field.Id], field.Config.Color, 
                                    field.Config.Bold, field.Config.Cursive, field.Config.Underlined, field.Config.BgColor);
                            }
                        }
                        else
                        {
                            _db.Rollback();
                            throw new Exception($"Es kam zu einem Fehler bei der Ermittlung eines Feldes {field.Name} mit der Id {field.Id}.");
                        }
                    }
                }

                if (report.ReportTimespans != null)
                {
                    
                    foreach (var timespan in report.ReportTimespans)
                    {
                        // Timespan names are checked for collisions the same way as report names.
                        if (await _reportTimespanService.CheckIfReportTimespanNameExists(timespan.Name))
                        {
                            timespan.Name = _namingConventionService.AddDefaultImportSuffix(timespan.Name);
                        }
                        
                        int timespanId = await _reportTimespanService.CreateReportTimespan(timespan.Name, reportId, timespan.FixedTimespan, timespan.VariableTimespan, timespan.FixedStartdate, timespan.FixedEnddate);
                        
                        // IdOfDefaultTimespan still holds an exported timespan id, so it is
                        // compared with the exported timespan.Id. For example, an exported default
                        // of 12 that is recreated as 40 updates the new report to use 40.
                        if (report.ReportModel.IdOfDefaultTimespan == timespan.Id)
                        {
                            await _reportService.UpdateReportsDefaultTimespanAsync(reportId, timespanId);
                        }
                    }
                }
            }
            
            // Reached only after every report of the file has been created; any exception before
            // this undoes all of them together with their fields.
            _db.Commit();
        }
        catch (Exception e)
        {
            // Rethrown unchanged so ImportHreFile can wrap the message.
            _db.Rollback();
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Creates only the file's fields in their own transaction; the returned id map is not needed
    /// here.
    /// </summary>
    private async Task ImportFields(ExportConfiguration importData, bool copyFields = false)
    {
        _db.BeginOrUseTransaction();
        try
        {
            await ImportFieldsHandler(importData, copyFields);
            _db.Commit();
        }
        catch (Exception e)
        {
            _db.Rollback();
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Returns the exported-to-new id map. An empty or null field list returns an empty map without
    /// touching the database. Errors found here roll back the caller's transaction before throwing.
    /// </summary>
    private async Task<Dictionary<int, int>> ImportFieldsHandler(ExportConfiguration importData, bool copyFields = false)
    {
        Dictionary<int, int> fieldIdReferences = new();

        if (importData.Data.UnstructuredFields?.Count == 0 || importData.Data.UnstructuredFields == null)
        {
            return fieldIdReferences;
        }

        // Formula rows and group members name other fields of the file by their exported ids. A
        // field waits until every field that it names has been created, and is tried again in the
        // next pass, the way SortFields orders deletes.
        List<object> waitingFields = importData.Data.UnstructuredFields;
        // Each pass creates the fields whose named fields already have new ids and defers the
        // rest. For example, if group 5 naming fields 3 and 4 is listed first, pass one creates 3
        // and 4 and defers 5, and pass two creates 5.
        while (waitingFields.Count > 0)
        {
            List<object> notCreatedFields = new();

            foreach (var unstructuredField in waitingFields)
            {
                FieldModel? createdField = null;

                if (unstructuredField == null)
                {
                    _db.Rollback();
                    throw new Exception("Ein Nullwert befindet sich in der Feldliste.");
                }

                // The list items are the JsonElements the serializer produces for an object-typed
                // list, so each is read back through TryConvertTo.
                JsonElement rawField = (JsonElement)unstructuredField;
                FieldModel field = TryConvertTo<FieldModel>(rawField);

                // The blank entry of an operator-only formula row, and a field listed twice,
                // create nothing.
                if (field.Id == 0 || fieldIdReferences.ContainsKey(field.Id))
                {
                    continue;
                }

                // Only formulas (type 0) and groups (type 8) name other fields; they are parsed
                // once here and reused by the switch.
                FieldTypeZeroModel? formula = field.Id_tbl_fieldTypes == 0 ? TryConvertTo<FieldTypeZeroModel>(rawField) : null;
                FieldTypeEightModel? group = field.Id_tbl_fieldTypes == 8 ? TryConvertTo<FieldTypeEightModel>(rawField) : null;
                // Operator-only formula rows, with id 0, name no field and never make a formula
                // wait; every other type yields an empty sequence.
                IEnumerable<int> namedFieldIds = formula?.Childs.Select(c => c.Field.Id).Where(id => id != 0) ?? group?.Childs.Select(c => c.Id) ?? [];

                // All on an empty sequence is true, so fields that name nothing are created in the
                // first pass.
                if (!namedFieldIds.All(fieldIdReferences.ContainsKey))
                {
                    notCreatedFields.Add(unstructuredField);
                    continue;
                }

                // On a name clash copyFields chooses the copy suffix; otherwise the import suffix
                // is used.
                if (await _fieldFunctions.CheckIfFieldNameExist(field.Name))
                {
                    field.Name = copyFields
                        ? _namingConventionService.AddDefaultCopiedSuffix(field.Name)
                        : _namingConventionService.AddDefaultImportSuffix(field.Name);
                }

                // An unknown type reaches default and is neither created nor deferred. A formula,
                // group or report field that names it never finds a mapping and fails later.
                switch (field.Id_tbl_fieldTypes)
                {
                    case 0:
                        // A row without a field stays an operator-only row: CreateFieldFields
                        // stores -1 as one.
                        createdField = await _fieldFunctions.CreateFieldTypeZero(field.Name, field.Description, field.CustomRow, field.PreviousValue,
                            formula!.TypeZeroConfig.Cumulate,
                            formula.Childs.Select(c => new TypeZeroChild { Operator = c.Operator, Field = new FieldModel { Id = c.Field.Id == 0 ? -1 : fieldIdReferences[c.Field.Id] } }).ToList());
                        break;
                    case 1:
                        createdField = await _fieldFunctions.CreateFieldTypeOne(field.Name, field.Description, field.CustomRow, field.PreviousValue,
                            TryConvertTo<FieldTypeOneModel>(rawField).Value);
                        break;
                    case 2:
                        createdField = await _fieldFunctions.CreateFieldTypeTwo(field.Name, field.Description, field.CustomRow, field.PreviousValue,
                            TryConvertTo<FieldTypeTwoModel>(rawField).Id_unterkategorien);
                        break;
                    case 3:
                        createdField = await _fieldFunctions.CreateFieldTypeThree(field.Name, field.Description, field.CustomRow, field.PreviousValue,
                            TryConvertTo<FieldTypeThreeModel>(rawField).Id_betriebszweige_hauptkategorien);
                        break;
                    case 4:
                        createdField = await _fieldFunctions.CreateFieldTypeFour(field.Name, field.Description, field.CustomRow, field.PreviousValue,
                            TryConvertTo<FieldTypeFourModel>(rawField).Id_betriebszweige);
                        break;
                    case 5:
                        createdField = await _fieldFunctions.CreateFieldTypeFive(field.Name, field.Description, field.CustomRow, field.PreviousValue,
                            TryConvertTo<FieldTypeFiveModel>(rawField).Values);
                        break;
                    case 6:
                        createdField = await _fieldFunctions.CreateFieldTypeSix(field.Name, field.Description, field.CustomRow, field.PreviousValue,
                            TryConvertTo<FieldTypeSixModel>(rawField).Id_konten);
                        break;
                    case 7:
                        createdField = await _fieldFunctions.CreateFieldTypeSeven(field.Name, field.Description, field.CustomRow, field.PreviousValue);
                        break;
                    case 8:
                        // Every member id is present in the map here, because the check above
                        // deferred the group until all of them were created.
                        createdField = await _fieldFunctions.CreateFieldTypeEight(field.Name, field.Description, field.CustomRow, field.PreviousValue,
                            group!.Childs.Select(c => new FieldModel { Id = fieldIdReferences[c.Id] }).ToList(), group.DisplaySum);
                        break;
                    case 9:
                        createdField = await _fieldFunctions.CreateFieldTypeNine(field.Name, field.Description, field.CustomRow, field.PreviousValue);
                        break;
                    default:
                        // Inside the switch, continue moves to the next waiting field and skips
                        // adding a mapping.
                        continue;
                }

                if (createdField != null)
                {
                    // Add cannot meet a duplicate key, since ids already mapped were skipped
                    // above.
                    fieldIdReferences.Add(field.Id, createdField.Id);
                }
            }

            // A pass that creates nothing leaves fields that name a field the file does not hold.
            if (notCreatedFields.Count == waitingFields.Count)
            {
                // For example, if field 5 names field 9, which the file lacks, the pass that is
                // left with only field 5 defers it again, and the equal counts end the loop here.
                _db.Rollback();
                throw new Exception("Felder der Datei verweisen auf Felder, die nicht in der Datei stehen.");
            }

            // Each pass that does not throw leaves fewer fields waiting than it started with, so
            // the loop ends after at most as many passes as there are fields.
            waitingFields = notCreatedFields;
        }

        return fieldIdReferences;
    }
    
    /// <summary>
    /// All reports are loaded first, so one failed lookup logs the error and rethrows before
    /// anything is exported or deleted. Deletion runs only after the export data is built.
    /// </summary>
    public async Task<DownloadExportDataModel> GetExportReportData(List<int> reportIds, List<int>? removeAfterExportIds)
    {
        List<ReportModel> reports = new List<ReportModel>();
        foreach (var reportId in reportIds)
        {
            try
            {
                reports.Add(await _reportService.GetReportById(reportId));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
        
        DownloadExportDataModel data = await GetExportReportData(reports);

        // The ids to remove are independent of reportIds, and null counts as an empty list. For
        // each id, the report's related fields are read before the report is deleted and are
        // deleted after it.
        foreach (var id in removeAfterExportIds ?? Enumerable.Empty<int>())
        {
            var reportFields = await _fieldFunctions.GetAllRelatedFieldsByReportId(id);
            await _reportService.DeleteReport(id);
            await _fieldFunctions.DeleteFieldListWithRelatedFields(reportFields);
        }
        
        return data;
    }

    /// <summary>
    /// Related fields of every report are merged into one set and exported once in the shared field
    /// list, with each report referring to them.
    /// </summary>
    public async Task<DownloadExportDataModel> GetExportReportData(List<ReportModel> reports)
    {
        HashSet<FieldModel> fieldsToExport = new HashSet<FieldModel>();
        foreach (var report in reports)
        {
            fieldsToExport.UnionWith(await _fieldFunctions.GetAllRelatedFieldsByReportId(report.Id));
        }
        
        // Passing new(null, null) starts both export lists empty; BuildReports fills them.
        ExportData? data = await BuildReports(reports, fieldsToExport.ToList(), new (null, null));

        // The export carries Version and the built data; "report" becomes the download's file
        // name.
        return new DownloadExportDataModel(fileName: "report", jsonData: GetExportConfig(Version, data));
    }
    
    /// <summary>
    /// Fields are loaded one by one; a failed lookup rethrows before export. After the export is
    /// built, the fields in removeAfterExportIds and their related fields are deleted.
    /// </summary>
    public async Task<DownloadExportDataModel> GetExportFieldData(List<int> fieldIds, List<int>? removeAfterExportIds)
    {
        List<FieldModel> fields  = new List<FieldModel>();
        foreach (var fieldId in fieldIds)
        {
            try
            {
                fields.Add(await _fieldFunctions.GetFieldById(fieldId));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
        DownloadExportDataModel data = await GetExportFieldData(fields);

        // A null list skips deletion; an empty list still calls both field methods.
        if (removeAfterExportIds != null)
        {
            List<FieldModel> relatedFields = await _fieldFunctions.GetAllRelatedFieldByIdList(removeAfterExportIds);
            await _fieldFunctions.DeleteFieldListWithRelatedFields(relatedFields);
        }
        
        return data;
    }

    /// <summary>
    /// The export holds fields only, so importing it creates fields and no reports.
    /// </summary>
    public async Task<DownloadExportDataModel> GetExportFieldData(List<FieldModel> fields)
    {
        ExportData? data = await BuildFields(fields, new(null, null));
        
        return new DownloadExportDataModel(fileName: "field", jsonData: GetExportConfig(Version, data));
    }

    private async Task<ExportData> BuildReports(List<ReportModel> reports, List<FieldModel> fields, ExportData data)
    {
        // Each field goes into UnstructuredFields with its type's details, followed by the fields
        // it names. Import creates them from there.
        await BuildFields(fields, data);

        foreach (var report in reports)
        {
            // Each report entry carries the report with its timespans and field list; on import
            // those fields are matched by exported id against the fields created from the shared
            // list.
            data.Reports?.Add(new(report,
                await _reportService.GetTimespansByReportId(report.Id),
                await _fieldFunctions.GetFieldsByReportId(report.Id)));
        }
        return data;
    }
    
    /// <summary>
    /// FieldsToUnstructuredFieldList fills the passed ExportData and returns it.
    /// </summary>
    private async Task<ExportData> BuildFields(List<FieldModel> fields, ExportData data)
    {
        return await FieldsToUnstructuredFieldList(data, fields);
    }

    /// <summary>
    /// Finds fields and reports whose names match the naming-convention pattern and cuts each name
    /// at the convention text when the shortened name is still free. Clashes are returned as
    /// failures, and everything runs in one transaction.
    /// </summary>
    public async Task<RenamingResult> CleanNamingOfReportAndFields()
    {
        _db.BeginOrUseTransaction();
        try
        {
            RenamingResult resultOfRenaming = new (new (), new ());

            // The loops read keys 0 to Count-1 by index, so the dictionary must hold exactly those
            // keys. Any other key makes the indexer throw, which rolls back the rename.
            Dictionary<int, string> nameConvertions = _namingConventionService.GetDefaultNamingConvention();
            List<FieldModel> fields = await _fieldFunctions.GetByNameRegex(_namingConventionService.GetDefaultNamingConventionAsRegexString());
            List<ReportModel> reports = await _reportService.GetByNameRegex(_namingConventionService.GetDefaultNamingConventionAsRegexString());

            foreach (var field in fields)
            {
                for (int i = 0; i < nameConvertions.Count; i++)
                {
                    if (field.Name.Contains(nameConvertions[i]))
                    {
                        // Split(...)[0] keeps only the text before the first occurrence: a name
                        // made of A, then the convention text, then B becomes A, and B is dropped.
                        // The loop goes on with the new name, so a name can be counted or listed
                        // once for each matching convention.
                        if (!await _fieldFunctions.CheckIfFieldNameExist(field.Name.Split(nameConvertions[i])[0]))
                        {
                            field.Name = field.Name.Split(nameConvertions[i])[0];
                            await _fieldFunctions.UpdateBasicField(field);
                        
                            resultOfRenaming.NumberOfRenamedFields++;
                        }
                        else
                        {
                            // The name stays unchanged when its shortened form already exists.
                            resultOfRenaming.FaildedFields.Add(field);
                        }
                    }
                }
            }
            
            foreach (var report in reports)
            {
                for (int i = 0; i < nameConvertions.Count; i++)
                {
                    if (report.Name.Contains(nameConvertions[i]))
                    {
                        if (!await _reportService.CheckIfReportNameExists(report.Name.Split(nameConvertions[i])[0]))
                        {
                            report.Name = report.Name.Split(nameConvertions[i])[0];
                            await _reportService.UpdateReportAsync(report);
                            
                            resultOfRenaming.NumberOfRenamedReports++;
                        }
                        else
                        {
                            resultOfRenaming.FaildedReports.Add(report);
                        }
                    }
                }
            }
            // Commits only after every rename; any exception undoes all renames made so far.
            _db.Commit();
            return resultOfRenaming;
        }
        catch (Exception e)
        {
            _db.Rollback();
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Collects the fields and reports whose shortened name was taken, and counts the renames that
    /// succeeded.
    /// </summary>
    public class RenamingResult(List<FieldModel> faildedFields, List<ReportModel> faildedReprots)
    {
        public List<FieldModel> FaildedFields { get; set; } = faildedFields;
        public List<ReportModel> FaildedReports { get; set; } = faildedReprots;
        public int NumberOfRenamedFields { get; set; }
        public int NumberOfRenamedReports { get; set; }

    }
}
