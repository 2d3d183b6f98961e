using DataAccess.Fields.Model;
using DataAccess.Reports.Model;

namespace DataAccess.Fields;

public interface IFieldFunctions
{
    /// <summary>
    /// getter all fields without their complex data generation logic
    /// </summary>
    Task<List<FieldModel>> GetFields();

    /// <summary>
    /// Returns the plain Field entities rather than full FieldModels.
    /// </summary>
    Task<List<Field>> GetSimpleFields();
    Task<FieldModel> GetFieldById(int fieldId);
    Task<FieldModel> GetFieldByName(string fieldName);
    /// <summary>
    /// Checks whether a field name is already taken.
    /// </summary>
    Task<bool> CheckIfFieldNameIsUsed(string fieldName);
    /// <summary>
    /// Only fields whose type id appears in allowedTypes are returned.
    /// </summary>
    Task<List<FieldModel>> GetFieldsByFilter(string searchValue, IEnumerable<int> allowedTypes);
    Task<List<FieldModel>> GetByNameRegex(string searchValue);

    /// <summary>
    /// get handleable field object by field id without header data
    /// </summary>
    /// <param name="field">field id of the field</param>
    Task<object> GetFieldWithDetails(int field);

    /// <summary>
    /// Same result as the overload that takes an id, but starts from a model that is already
    /// loaded.
    /// </summary>
    Task<object> GetFieldWithDetails(FieldModel field);

    /// <summary>
    /// get basic field information of all fields of a report (or all if none given)
    /// </summary>
    Task<List<FieldModel>> GetFieldsByReportId(int reportId);

    /// <summary>
    /// Returns the given fields plus the fields they depend on.
    /// </summary>
    Task<List<FieldModel>> GetAllRelatedFieldByIdList(List<int> fields);
    Task<List<FieldModel>> GetAllRelatedFieldsByReportId(int reportId);
    /// <summary>
    /// Position of the field inside the report's field ordering.
    /// </summary>
    Task<int> GetReportFieldIndex(int fieldId, int reportId);


    /// <summary>
    /// check if the field name is already in use
    /// </summary>
    Task<bool> CheckIfFieldNameExist(string fieldName);


    /// <summary>
    /// insert default data for the field table and return their id
    /// </summary>
    /// <param name="name">field name</param>
    /// <param name="idTblFieldTypes">type</param>
    /// <param name="description">field</param>
    /// <returns>id of the created field</returns>
    Task<int> CreateBasicField(string name, int idTblFieldTypes, string description, string customRow,
        bool previousValue);

    /// <summary>
    /// Updates only the shared columns of the field table, not the type-specific data, and returns
    /// the affected row count.
    /// </summary>
    Task<int> UpdateBasicField(FieldModel field);

    Task<int> UpdateBasicField(int id, string name, string description, string customRow, bool previousValue);
    /// <summary>
    /// Removes every field, not just the fields of one report.
    /// </summary>
    Task DeleteAllFields();
    /// <summary>
    /// Deletes the listed fields together with the fields they depend on.
    /// </summary>
    Task<bool> DeleteFieldListWithRelatedFields(List<FieldModel> reportFields);
    /// <summary>
    /// Adds fieldId's related fields to the list passed in, recursing through their relations,
    /// instead of returning a new list.
    /// </summary>
    Task GetRelatedFieldsRecursive(int fieldId, List<FieldModel> fields);

    #region type zero functions

    Task<FieldTypeZeroModel> GetFieldTypeZeroById(int fieldId);

    /// <summary>
    /// Creates the base field, its cumulate config and one indexed row per child value.
    /// </summary>
    Task<FieldTypeZeroModel> CreateFieldTypeZero(string name, string description, string customRow, bool previousValue,
        bool cumulate, List<TypeZeroChild> values);

    Task<int> CreateFieldTypeZeroConfig(int fieldId, bool cumulate);

    /// <summary>
    /// Add a single row in the database that associate a index to a a value
    /// </summary>
    Task<int> CreateFieldTypeZeroValueRow(int fieldId, int index, TypeZeroChild value);

    /// <summary>
    /// Replaces name, flags, the cumulate setting and the indexed value list of an existing type
    /// zero field.
    /// </summary>
    Task<FieldTypeZeroModel> UpdateFieldTypeZero(int id, string name, string description, string customRow,
        bool previousValue, bool cumulate, List<TypeZeroChild> values);

    Task<bool> DeleteFieldTypeZero(int id);

    #endregion

    #region type one functions

    Task<FieldTypeOneModel> GetFieldTypeOneById(int fieldId);

    Task<FieldTypeOneModel> CreateFieldTypeOne(FieldTypeOneModel f);

    Task<FieldTypeOneModel> CreateFieldTypeOne(string name, string description, string customRow, bool previousValue,
        decimal value);

    /// <summary>
    /// Writes the single value row of a type one field.
    /// </summary>
    Task<int> CreateFieldTypeOneValue(int fieldId, decimal value);

    Task<FieldTypeOneModel> UpdateFieldTypeOne(int id, string name, string description, string customRow,
        bool previousValue, decimal value);

    Task<bool> DeleteFieldTypeOne(int id);

    #endregion

    #region type two functions

    Task<List<FieldTypeTwoModel>> GetAllFieldTypeTwo();
    Task<FieldTypeTwoModel> GetFieldTypeTwoById(int fieldId);

    Task<FieldTypeTwoModel> CreateFieldTypeTwo(FieldTypeTwoModel f);

    Task<FieldTypeTwoModel> CreateFieldTypeTwo(string name, string description, string customRow, bool previousValue,
        int value);

    Task<int> CreateFieldTypeTwoValue(int fieldId, int value);

    Task<FieldTypeTwoModel> UpdateFieldTypeTwo(int id, string name, string description, string customRow,
        bool previousValue, int value);

    Task<bool> DeleteFieldTypeTwo(int id);
    /// <summary>
    /// Sums the stored values between start and end.
    /// </summary>
    Task<decimal> GetFieldTypeTwoValuesById(int fieldId, DateOnly start, DateOnly end);
    /// <summary>
    /// Same sum, but the range comes from the period with that id.
    /// </summary>
    Task<decimal> GetFieldTypeTwoValuesById(int fieldId, int periodId);

    #endregion

    #region type three functions

    Task<List<FieldTypeThreeModel>> GetAllFieldTypeThree();
    Task<FieldTypeThreeModel> GetFieldTypeThreeById(int fieldId);

    Task<FieldTypeThreeModel> CreateFieldTypeThree(FieldTypeThreeModel f);

    Task<FieldTypeThreeModel> CreateFieldTypeThree(string name, string description, string customRow,
        bool previousValue, int value);

    Task<int> CreateFieldTypeThreeValue(int fieldId, int value);

    Task<FieldTypeThreeModel> UpdateFieldTypeThree(int id, string name, string description, string customRow,
        bool previousValue, int value);

    Task<bool> DeleteFieldTypeThree(int id);

    Task<decimal> GetFieldTypeThreeValuesById(int fieldId, DateOnly start, DateOnly end);
    Task<decimal> GetFieldTypeThreeValuesById(int fieldId, int periodId);

    #endregion

    #region type four functions

    Task<List<FieldTypeFourModel>> GetAllFieldTypeFour();
    Task<FieldTypeFourModel> GetFieldTypeFourById(int fieldId);

    Task<FieldTypeFourModel> CreateFieldTypeFour(FieldTypeFourModel f);

    Task<FieldTypeFourModel> CreateFieldTypeFour(string name, string description, string customRow,
        bool previousValue, int value);

    Task<int> CreateFieldTypeFourValue(int fieldId, int value);

    Task<FieldTypeFourModel> UpdateFieldTypeFour(int id, string name, string description, string customRow,
        bool previousValue, int value);

    Task<bool> DeleteFieldTypeFour(int id);

    Task<decimal> GetFieldTypeFourValuesById(int fieldId, DateOnly start, DateOnly end);
    Task<decimal> GetFieldTypeFourValuesById(int fieldId, int periodId);

    #endregion

    #region type five functions

    /// <summary>
    /// gets a type FieldModel by its id
    /// </summary>
    Task<FieldTypeFiveModel> GetFieldTypeFiveById(int fieldId, bool withValueProperty = true);

    /// <summary>
    /// Save a new basic type five object in the db and gets its id.
    /// 
    /// Attention: This function only creates and returns basic data!
    /// To fill data and save it in the database, this value needs to be handled over to update function as args.
    /// </summary>
    /// <param name="f">creates a fully filled field model for field type</param>
    Task<FieldTypeFiveModel> CreateFieldTypeFive(FieldTypeFiveModel f, bool withValueProperty = true);

    /// <summary>
    /// create a value of the type five field by handling its children to the function too (needs id of a existing field)
    /// </summary>
    /// <param name="fieldId">Id of the field where the values belongs to</param>
    /// <param name="values">List of relevant child data for this field type</param>
    Task CreateFieldTypeFiveValues(int fieldId, List<FieldTypeFiveValue> values);

    /// <summary>
    /// creates a type five field together with its values
    /// </summary>
    /// <param name="name">name is needed for basic db insert</param>
    /// <param name="description">description is needed for basic db insert</param>
    /// <param name="customRow">customRow is needed for basic db insert</param>
    /// <param name="previousValue">previousValue is needed for basic db insert</param>
    /// <param name="values">list of filling values</param>
    Task<FieldTypeFiveModel> CreateFieldTypeFive(string name, string description, string customRow,
        bool previousValue, List<FieldTypeFiveValue> values, bool withValueProperty = true);

    /// <summary>
    /// calculates an updates an existing type five field by id with easy access function
    /// </summary>
    /// <param name="name">name is needed for basic db insert</param>
    /// <param name="description">description is needed for basic db insert</param>
    /// <param name="customRow">customRow is needed for basic db insert</param>
    /// <param name="previousValue">previousValue is needed for basic db insert</param> 
    /// <param name="values">list of filling values</param>
    /// <param name="withValueProperty">should the value be loaded from the db after updating?</param>
    Task<FieldTypeFiveModel> UpdateFieldTypeFive(int id, string name, string description, string customRow,
        bool previousValue, List<FieldTypeFiveValue> values, bool withValueProperty = true);

    /// <summary>
    /// Returns true when the delete succeeded.
    /// </summary>
    Task<bool> DeleteFieldTypeFive(int id);

    /// <summary>
    /// gets value for a type five field between start and enddate (this is used for boardingCurve linechart)
    /// </summary>
    /// <param name="fieldId">field id</param>
    /// <param name="startDate">start date</param>
    /// <param name="endDate">end date</param>
    Task<List<FieldTypeFiveValue>> GetFieldTypeFiveValues(int fieldId, DateOnly startDate, DateOnly endDate);

    /// <summary>
    /// get sum of values by dateSpan (announce start or end date)
    /// </summary>
    /// <param name="fieldId">field id</param>
    /// <param name="startDate">start date</param>
    /// <param name="endDate">end date</param>
    /// <returns>the sum of values</returns>
    Task<decimal> GetFieldTypeFiveValueSum(int fieldId, DateOnly startDate, DateOnly endDate);

    #endregion

    #region type six functions

    /// <summary>
    /// Type six values are linked to accounts through the idKonten string.
    /// </summary>
    Task<FieldTypeSixModel> GetFieldTypeSixById(int fieldId);

    Task<FieldTypeSixModel> CreateFieldTypeSix(FieldTypeSixModel f);

    Task<FieldTypeSixModel> CreateFieldTypeSix(string name, string description, string customRow,
        bool previousValue, string idKonten);

    /// <summary>
    /// Stores the idKonten string for the field.
    /// </summary>
    Task<int> CreateFieldTypeSixValue(int fieldId, string idKonten);

    Task<FieldTypeSixModel> UpdateFieldTypeSix(int id, string name, string description, string customRow,
        bool previousValue, string idKonten);

    Task<bool> DeleteFieldTypeSix(int id);

    /// <summary>
    /// get sum of values of field six with a given dateSpanEnd
    /// </summary>
    /// <param name="fieldId">field id</param>
    /// <param name="dateSpanEnd">end date of dateSpan</param>
    Task<decimal> GetFieldTypeSixValueSum(int fieldId, DateOnly dateSpanEnd);

    #endregion

    #region type seven functions

    /// <summary>
    /// Type seven stores no extra value here; only the basic field data is passed in.
    /// </summary>
    Task<FieldModel> CreateFieldTypeSeven(FieldModel f);

    Task<FieldModel> CreateFieldTypeSeven(string name, string description, string customRow,
        bool previousValue);

    /// <summary>
    /// Only the basic columns can change for this type.
    /// </summary>
    Task<FieldModel> UpdateFieldTypeSeven(int id, string name, string description, string customRow,
        bool previousValue);

    Task<bool> DeleteFieldTypeSeven(int id);

    /// <summary>
    /// Basic function to handle the SQL for getting the type seven value sum.
    /// </summary>
    /// <param name="fieldId">filed's id</param>
    /// <param name="startDate">start filter range</param>
    /// <param name="endDate">end filter range</param>
    Task<decimal> GetFieldTypeSevenValueSumById(int fieldId, DateOnly startDate, DateOnly endDate);

    #endregion

    #region type eight functions

    /// <summary>
    /// gets field model with type eight logic from the db.
    /// </summary>
    /// <param name="fieldId">database id of the field</param>
    Task<FieldTypeEightModel> GetFieldTypeEightById(int fieldId);

    /// <summary>
    /// Save a new basic type eight object in the db and gets its id.
    /// 
    /// Attention: This function only creates and returns basic data!
    /// To fill data and save it in the database, this value needs to be handled over to update function as args.
    /// </summary>
    /// <param name="f">creates a fully filled field model for field type</param>
    Task<FieldTypeEightModel> CreateFieldTypeEight(FieldTypeEightModel f);


    /// <summary>
    /// Save a new basic type eight object in the db and gets its id.
    /// 
    /// Attention: This function only creates and returns basic data!
    /// To fill data and save it in the database, this value needs to be handled over to update function as args.
    /// </summary>
    /// <returns>id of the created field</returns>
    Task<FieldTypeEightModel> CreateFieldTypeEight(string name, string description, string customRow,
        bool previousValue, List<FieldModel> childs, bool displaySum);


    /// <summary>
    /// create the specific data of this type eight field (get id of a existing field to write data)
    /// </summary>
    /// <param name="fieldId">id of field to write config</param>
    /// <param name="displaySum">action to do in this field type</param>
    Task<int> CreateFieldTypeEightConfig(int fieldId, bool displaySum);

    /// <summary>
    /// Add a single row in the database that associate a index to a field childId
    /// </summary>
    /// <param name="fieldId">field id of this field type eight</param>
    /// <param name="index">on what index should the be child displayed in UI</param>
    /// <param name="value">child data of this field</param>
    Task<int> CreateFieldTypeEightValueRow(int fieldId, int index, FieldModel value);


    /// <summary>
    /// Updates a given FieldTypeEight
    /// </summary>
    Task<FieldTypeEightModel> UpdateFieldTypeEight(int id, string name, string description, string customRow,
        bool previousValue, List<FieldModel> childs, bool displaySum);

    /// <summary>
    /// Returns true when the delete succeeded.
    /// </summary>
    Task<bool> DeleteFieldTypeEight(int id);

    #endregion

    #region type nine functions

    /// <summary>
    /// Type nine also carries only the basic field data.
    /// </summary>
    Task<FieldModel> CreateFieldTypeNine(FieldModel f);

    Task<FieldModel> CreateFieldTypeNine(string name, string description, string customRow, bool previousValue);

    Task<FieldModel> UpdateFieldTypeNine(int id, string name, string description, string customRow, bool previousValue);

    Task<bool> DeleteFieldTypeNine(int id);

    #endregion
}
