using DataAccess.Fields;
using DataAccess.Fields.Model;
using DataAccess.Reports;
using DataAccess.Reports.Model;
using DataAccess.Views.Classes;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DataAccess.Views.Model;
using DataAccess.NamingConvention;
using DataAccess.Clone.Model;

namespace DataAccess.Clone.Classes
{
    public class CloneFunctions : ICloneFunctions
    {
        private readonly SqlDataAccess _db;
        private readonly IFieldFunctions _fieldFunctions;
        private readonly IReportFunctions _reportFunctions;

        private readonly IReportTimespanFunctions _reportTimespanFunctions;
        private readonly INamingConventionService _namingConventionService;


        public CloneFunctions(SqlDataAccess db, IFieldFunctions fieldFunctions, IReportFunctions reportFunctions, IReportTimespanFunctions reportTimespanFunctions, INamingConventionService namingConventionService)
        {
            _db = db;
            _fieldFunctions = fieldFunctions;
            _reportFunctions = reportFunctions;
            _reportTimespanFunctions = reportTimespanFunctions;
            _namingConventionService = namingConventionService;
        }

        /// <summary>
        /// Clones every field of the report, then the report row, its field configs and its
        /// timespans. It commits once at the end and returns the reloaded copy.
        /// </summary>
        public async Task<DataAccess.Reports.Model.ReportModel> CloneReport(int reportId, CloneOptions options)
        {
            try
            {
                // Every insert below belongs to this transaction, so a failure partway leaves no
                // half-cloned report.
                _db.BeginOrUseTransaction();


                // fetch all fields in the report to clone
                List<FieldModel> reportFields = await _fieldFunctions.GetFieldsByReportId(reportId);

                // lists of fields which require references all fields
                Dictionary<int, int> fieldReferences = new Dictionary<int, int>();

                // clone field recursively
                foreach (var reportfield in reportFields)
                {
                    // fieldReferences is shared across all fields of the report, so a child used
                    // by several fields is cloned only once. Each top-level field gets its own
                    // parked-rule dictionary.
                    await ProcessCloneField(reportfield.Id, fieldReferences, new Dictionary<int, List<int>>(), options);
                }

                // fetch report
                ReportModel Report = await _reportFunctions.GetReportById(reportId);


                if (options?.Replacements != null)
                {
                    Report.Name = options.SearchAndReplace(Report.Name);
                }

                // The name check runs after search-and-replace, so the suffix is added only when
                // the replaced name collides.
                if(await _reportFunctions.CheckIfReportNameExists(Report.Name))
                {
                    Report.Name = _namingConventionService.AddDefaultCopiedSuffix(Report.Name);
                }


                // clone report
                int NewReportId = await _reportFunctions.CreateReportAsync(Report);

                // add report configs
                foreach (var reportfield in reportFields)
                {
                    // Every report field must have a clone id by now. A missing one means a field
                    // type that registers no reference, such as 4 or 10, and the whole clone is
                    // rolled back.
                    if (fieldReferences.ContainsKey(reportfield.Id))
                    {
                        // add report config
                        if (reportfield.Config != null)
                        {
                            // The config points at the cloned field id, not the original one.
                            await _reportFunctions.CreateReportFieldConfig(reportfield.Config.Index, NewReportId, fieldReferences[reportfield.Id], reportfield.Config.Color, reportfield.Config.Bold, reportfield.Config.Cursive, reportfield.Config.Underlined, reportfield.Config.BgColor);
                        }
                    }
                    else
                    {
                        _db.Rollback();
                        throw new Exception($"Es kam zu einem Fehler bei der Ermittlung eines Feldes {reportfield.Name} mit der Id {reportfield.Id}.");
                    }
                }

                // clone report timespans
                List<ReportTimespan> reportTimespans = await _reportFunctions.GetTimespansByReportId(reportId);
                foreach (var originalTimespan in reportTimespans)
                {
                    //create the timespan
                    if(options?.Replacements != null)
                    {
                        // This changes the fetched timespan object in place before the copy is
                        // inserted.
                        originalTimespan.Name = options.SearchAndReplace(originalTimespan.Name);
                    }

                    int timespanId = await _reportTimespanFunctions.CreateReportTimespan(originalTimespan.Name, NewReportId, originalTimespan.FixedTimespan, originalTimespan.VariableTimespan, originalTimespan.FixedStartdate, originalTimespan.FixedEnddate);

                    // Compares against the original ids, because Report still holds the default
                    // timespan id of the source report.
                    if (Report.IdOfDefaultTimespan == originalTimespan.Id)
                    {
                        await _reportFunctions.UpdateReportsDefaultTimespanAsync(NewReportId, timespanId);
                    }
                }

                _db.Commit();

                // The report is reloaded after commit so the caller sees the stored copy,
                // including its default timespan.
                return await _reportFunctions.GetReportById(NewReportId);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        public async Task<FieldModel> CloneField(int fieldId, CloneOptions options)
        {
            try
            {
                _db.BeginOrUseTransaction();

                // lists of fields which require references all fields
                Dictionary<int, int> references = new Dictionary<int, int>();


                // clone field recursively
                await ProcessCloneField(fieldId, references, new Dictionary<int, List<int>>(), options);



                _db.Commit();

                // Throws KeyNotFoundException when the field type registers no reference (4, 10)
                // or the rule stayed parked as unsolved.
                return await _fieldFunctions.GetFieldById(references[fieldId]);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }


        /// <summary>
        /// Clones one field and, first, the fields it depends on. It records original id to new id
        /// in references. Clone order matters because a parent is inserted with its children's new
        /// ids.
        /// </summary>
        private async Task ProcessCloneField(int fieldId, Dictionary<int, int> references, Dictionary<int, List<int>> typeZeroSolved, CloneOptions options)
        {
            // get field by the id
            FieldModel fieldToClone = await _fieldFunctions.GetFieldById(fieldId);

            // a new id is always required for any clone
            int NewId;
            switch (fieldToClone.Type)
            {
                case 0:

                    // cast a field of type zero
                    FieldTypeZeroModel fieldTypeZero = (FieldTypeZeroModel)fieldToClone;

                    // convert the model for the database
                    FieldTypeZeroModel convertedFieldZero = (fieldTypeZero.Childs.Count == 1 && fieldTypeZero.Childs[0].Field is FieldTypeFiveModel) ? _fieldFunctions.ConvertFieldsTypeZeroModelWithOnlyFieldsTypeFive((FieldTypeZeroModel)fieldTypeZero, 1) : _fieldFunctions.ConvertFieldsTypeZeroModel((FieldTypeZeroModel)fieldTypeZero);

                    if (options?.ApplyReplacementsToRules == true)
                    {
                        // replace the name according to the options
                        if (options?.Replacements != null)
                        {
                            convertedFieldZero.Name = options.SearchAndReplace(convertedFieldZero.Name);
                        }

                        // replace the description according to the options
                        if (options?.Replacements != null)
                        {
                            convertedFieldZero.Description = options.SearchAndReplace(convertedFieldZero.Description);

                            // Replacement can yield null, and the description is stored as an
                            // empty string instead.
                            if (convertedFieldZero.Description == null) { convertedFieldZero.Description = ""; };
                        }
                    }

                    // get all childs (If type five -> any childs in the third dimension of the rule).
                    SortedList<int, FieldTypeFiveRow> thirdDimensionChilds = _fieldFunctions.GetChildFields5();

                    // clone all columns and rows in the cloned rule
                    foreach (var column in convertedFieldZero.Childs)
                    {
                        if (column.Field is FieldTypeFiveModel)
                        {
                            // check for childrows of the column if they are type five or include type five (3rd Dimension)
                            var FiveChilds = _fieldFunctions.GetChildFields5(thirdDimensionChilds, column);

                            foreach (var FiveChild in FiveChilds)
                            {
                                // get id of the FiveChild
                                int fiveChildId = FiveChild.Field.Id;

                                if (references.Keys.Contains(fiveChildId))
                                {
                                    // update children list
                                    int index = 0;
                                    foreach (var childColumn in convertedFieldZero.Childs)
                                    {



                                        // The predicate reads index at call time, so FindIndex
                                        // searches for the id of the column at the current loop
                                        // position; the first match breaks out of the loop.
                                        Predicate<int> predicateFindFieldTypeFive = (x) => x == convertedFieldZero.Childs[index].Field.Id;
                                        int columnToUpdate = convertedFieldZero.Childs.FindIndex(predicateFindFieldTypeFive);
                                        // Rewrites the column id in place to the id of the clone
                                        // that already exists, so a characteristic shared by
                                        // several rules is created only once.
                                        if (columnToUpdate != -1) { convertedFieldZero.Childs[columnToUpdate].Field.Id = references[fiveChildId]; break; }

                                        index++;
                                    }
                                }
                                else
                                {
                                    // clone child recursively
                                    await ProcessCloneField(fiveChildId, references, typeZeroSolved, options);
                                }

                            }
                        }

                        // also clone columns (In 2D they are type five! |
                        // check for the column if it is type five or includes a type five (3rd Dimension) |

                        var CloneResult = _fieldFunctions.CloneChilds(column, references);


                        var test = convertedFieldZero.Childs.FindIndex(value => value == column);
                        // Writes the new id into the unconverted fieldTypeZero, at the position
                        // the column holds in convertedFieldZero; this relies on both lists
                        // keeping the same order. The lookup throws KeyNotFoundException when the
                        // column field was not cloned into references.
                        fieldTypeZero.Childs[test].Field.Id = references[column.Field.Id];
                    }


                    //  if all childs were solved check for a new id for the cloned model
                    
                    if (fieldToClone.Childs.All(x => references.Keys.Contains(x.Field.Id)))
                    {
                        NewId = await _fieldFunctions.CreateFieldTypeZero(convertedFieldZero);

                        references.Add(fieldTypeZero.Id, NewId);
                        return;
                    }
                    else
                    {
                        // The rule cannot be created yet because a child has no clone; its
                        // remaining child ids are parked so ProcessTypeZeroRetry can create it
                        // once every child is in references.
                        typeZeroSolved.Add(fieldId, _fieldFunctions.GetChildFieldIds(convertedFieldZero));
                    }

                    break;
                case 1:

                    // get ids of depending fields
                    IEnumerable<int> features = fieldToClone.Childs.Select(x => x.Field.Id);

                    // iterate over all depending fields to solve them recursively
                    foreach (int feature in features)
                    {
                        await ProcessCloneField((int)feature, references, typeZeroSolved, options);
                    }

                    break;
                case 3:

                    // cast a field of type three
                    FieldTypeThreeModel fieldTypeThree = (FieldTypeThreeModel)fieldToClone;

                    if (options?.Replacements != null)
                    {
                        // replace the category according to the options
                        fieldTypeThree.Category = options.SearchAndReplace(fieldTypeThree.Category);
                    }

                    //get the id of the category if existing
                    int catId = await _fieldFunctions.GetCategoryIdByName(fieldTypeThree.Category);



                    // Converter will be used because the API uses a different url and fieldmodel for a field of type three when sending data to the server
                    FieldTypeThreeConverted convertedFieldThree = _fieldFunctions.ConvertFieldsTypeZeroModelToTypeThreeModel(fieldTypeThree);

                    if (options?.Replacements != null)
                    {
                        // replace the name according to the options
                        convertedFieldThree.Name = options.SearchAndReplace(convertedFieldThree.Name);

                        // replace the description according to the options
                        convertedFieldThree.Description = options.SearchAndReplace(convertedFieldThree.Description);

                        // Without replacements the description is always cleared, and with them a
                        // null result also becomes empty.
                        if (convertedFieldThree.Description == null) { convertedFieldThree.Description = ""; };
                    }
                    else { convertedFieldThree.Description = ""; };

                    // if the category does not exist create a new one with the replaced name
                    if (catId == 0)
                    {
                        NewId = await _fieldFunctions.CreateFieldTypeThree(convertedFieldThree);
                    }
                    else
                    {
                        NewId = await _fieldFunctions.CreateFieldTypeThree(convertedFieldThree, catId);
                    }
                    
                    // Add throws ArgumentException when this id was already cloned into the same
                    // references dictionary.
                    references.Add(fieldTypeThree.Id, NewId);
                    break;
                case 4:
                    // no reference -> cloned field will be the same as the original
                    break;
                case 5:
                    // will be solved in the loop inside of type zero (childs with field type five) because restrictions must be checked before cloning it

                    // cast a field of type five
                    FieldTypeFiveModel fieldTypeFive = (FieldTypeFiveModel)fieldToClone;

                    // create field five (Characteristic)
                    NewId = await _fieldFunctions.CreateFieldTypeFive(fieldTypeFive);



                    // add field five (Characteristic) to the references
                    references.Add(fieldTypeFive.Id, NewId);


                    break;
                case 6:
                    // no reference -> this field type needs at least one other field of type five or type three (1D, 2D Rule)

                    // cast a field of type six
                    FieldTypeSixModel fieldTypeSix = (FieldTypeSixModel)fieldToClone;

                    if (options?.Replacements != null)
                    {
                        // replace name of field type six
                        fieldTypeSix.Name = options.SearchAndReplace(fieldTypeSix.Name);
                    }

                    // First child of fieldtypsix is a rule (models can have infinite children!)
                    FieldModel child = fieldToClone.Childs[0].Field;

                    FieldModel clonedFieldModel;

                    switch (child.Type)
                    {
                        case 3:
                            // cast a field of type three
                            FieldTypeThreeModel fieldTypeThreeChild = (FieldTypeThreeModel)child;

                            if (fieldTypeThreeChild.Dimension == 2)
                            {
                                // A two-dimensional child rule is cloned through CloneField, which
                                // opens its own references, then attached as an extra child of the
                                // new type six field.
                                clonedFieldModel = await CloneField(child.Id, options);
                                fieldTypeSix.Childs.Add(new FieldToField { ParentId = 0, Field = clonedFieldModel, Type = 0 });
                            }
                            else
                            {
                                // One-dimensional child rules are not copied; the id is mapped to
                                // itself so the original rule is reused. Add throws when the child
                                // is already mapped.
                                references.Add(child.Id, child.Id);
                            }

                            break;
                        case 0:

                            // cast a field of type zero
                            FieldTypeZeroModel fieldTypeZeroChild = (FieldTypeZeroModel)child;

                            if (fieldTypeZeroChild.Dimension == 2)
                            {
                                clonedFieldModel = await CloneField(child.Id, options);
                                fieldTypeSix.Childs.Add(new FieldToField { ParentId = 0, Field = clonedFieldModel, Type = 0 });
                            }
                            else
                            {
                                references.Add(child.Id, child.Id);
                            }

                            break;

                    }

                  

                    // create new field six
                    NewId = await _fieldFunctions.CreateFieldTypeSix(fieldTypeSix);

                    // add new field six to the references
                    references.Add(fieldTypeSix.Id, NewId);

                    break;
                case 7:

                    // cast a field of type seven
                    FieldTypeSevenModel fieldTypeSeven = (FieldTypeSevenModel)fieldToClone;

                    // create field seven (Text Output)
                    NewId = await _fieldFunctions.CreateFieldTypeSeven(fieldTypeSeven);

                    // add field seven (Text Output) to the references
                    references.Add(fieldTypeSeven.Id, NewId);

                    break;
                case 8:
                case 11:

                    
                    FieldTypeEightModel fieldTypeEight = (FieldTypeEightModel)fieldToClone;


                    // Only one or two children are handled. With any other count nothing is
                    // created and no reference is added.
                    switch (fieldToClone.Childs.Count)
                    {
                        case 1:

                            // clone child recursively
                            FieldModel child8 = fieldToClone.Childs[0].Field;
                            await ProcessCloneField(child8.Id, references, typeZeroSolved, options);

                            // The child was cloned just before, so references holds its new id,
                            // unless its type adds no entry.
                            NewId = await _fieldFunctions.CreateFieldTypeEight(fieldTypeEight, references[child8.Id]);
                            references.Add(fieldTypeEight.Id, NewId);

                            break;

                        case 2:

                            // get ids of the depending fields
                            FieldModel child8_1 = fieldToClone.Childs[0].Field;
                            FieldModel child8_2 = fieldToClone.Childs[1].Field;

                            // iterate over the child fields
                            foreach (var childField in fieldToClone.Childs)
                            {
                                // solve depending field recursively
                                await ProcessCloneField(childField.Field.Id, references, typeZeroSolved, options);
                            }

                            // second child is allowed to be a null-reference since its an optional mash up field
                            NewId = await _fieldFunctions.CreateFieldTypeEight(fieldTypeEight, references[child8_1.Id], (child8_2.Id > 0) ? references[child8_2.Id] : (int?)null);
                            references.Add(fieldTypeEight.Id, NewId);

                            break;
                    }

                    break;
                case 9:
                    // no reference -> because no child and no custom text

                    // cast a field of type nine
                    FieldTypeNineModel fieldTypeNine = (FieldTypeNineModel)fieldToClone;

                    // create field nine (Timespan Field)
                    NewId = await _fieldFunctions.CreateFieldTypeNine(fieldTypeNine);

                    // add field nine (Timespan Field) to the references
                    references.Add(fieldTypeNine.Id, NewId);

                    break;
                case 10:

                    break;
            }

            // check if there were unsolved type zero fields 
            if (typeZeroSolved.Count > 0)
            {
                // Runs after every field is processed, so a parked rule is created as soon as the
                // last child it waits on has been cloned.
                ProcessTypeZeroRetry(references, typeZeroSolved);
            }

            return;
        }

        // Processes Fields with unsolved childs recursively until the field can finally be cloned 
        private void ProcessTypeZeroRetry(Dictionary<int, int> references, Dictionary<int, List<int>> typeZeroSolved)
        {
            List<int> keys = typeZeroSolved.Keys.ToList();

            // iterate over foreign ids
            foreach (int fieldId in keys)
            {
                // Only a parked rule whose child ids all have clones is created. The others stay
                // parked for a later call.
                if (typeZeroSolved[fieldId].All(x => references.ContainsKey(x)))
                {
                    FieldModel fieldTypeZero = _fieldFunctions.GetFieldById(fieldId).Result;

                    // convert the model to the needed structure
                    FieldTypeZeroModel convertedFieldTypeZero = (fieldTypeZero.Childs.Count == 1 && fieldTypeZero.Childs[0].Field is FieldTypeFiveModel) ? _fieldFunctions.ConvertFieldsTypeZeroModelWithOnlyFieldsTypeFive((FieldTypeZeroModel)fieldTypeZero, 1) : _fieldFunctions.ConvertFieldsTypeZeroModel((FieldTypeZeroModel)fieldTypeZero);

                    // update the nested uses from the model
                    foreach (var column in convertedFieldTypeZero.Childs)
                    {
                        // Swaps each original child id for its clone id; every id was checked
                        // above, so this lookup cannot miss.
                        column.Field.Id = references[column.Field.Id];
                    }

                    // The entry is removed before the recursive call, so that call never finds
                    // this rule again and cannot create it twice.
                    typeZeroSolved.Remove(fieldId);

                    // Blocks on the task with .Result because this method is synchronous; an
                    // exception surfaces wrapped in an AggregateException.
                    int NewId = _fieldFunctions.CreateFieldTypeZero(convertedFieldTypeZero).Result;

                    references.Add(fieldTypeZero.Id, NewId);

                    // recursive call
                    ProcessTypeZeroRetry(references, typeZeroSolved);

                    // Stops after one rule because the recursive call already worked through the
                    // updated key list; going on would use a snapshot of keys that may have been
                    // removed.
                    break;
                }
            }
        }
    }
}
