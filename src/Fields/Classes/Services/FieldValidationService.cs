/*
 * Checks, through queries on the shared SqlDataAccess, whether a field may be deleted and whether
 * a field name is already taken. CheckFieldForDelete runs three usage checks in a fixed order:
 * report links, then use as a formula child, then tbl_fieldsTypeEight links. It throws at the
 * first check that finds a use, so a field used in several places reports only the earliest one.
 * CheckIfFieldNameExist reports whether any tbl_fields row has the given name.
 */
using DataAccess.Fields.Model;
using System;
using System.Threading.Tasks;


namespace DataAccess.Fields.Classes.Services
{
    public class FieldValidationService
    {
        private readonly SqlDataAccess _db; // Datenbankzugriff

        public FieldValidationService(SqlDataAccess db)
        {
            _db = db;
        }

        private async Task<bool> IsFieldUsedInAnyReport(int fieldId)
        {

            string sqlLookUpInReports = @"SELECT ID FROM tbl_reports_fields WHERE id_tbl_fields = @fieldId";

            var lookUpInReportsRows = await _db.LoadData<dynamic, dynamic>(sqlLookUpInReports, new { fieldId });

            // A single tbl_reports_fields row referencing the field is enough; the ids themselves
            // are not used.
            return lookUpInReportsRows.Count > 0;
        }

        private async Task<bool> IsFieldUsedInAnyFormula(int fieldId)
        {
            // Only the child column is checked, so the field counts as used when it is a child in
            // tbl_fields_fields; being a parent does not block deletion.
            string sqlLookUpInFormula = @"SELECT ID FROM tbl_fields_fields WHERE child = @fieldId";

            var lookUpInFormulasRows = await _db.LoadData<dynamic, dynamic>(sqlLookUpInFormula, new { fieldId });

            return lookUpInFormulasRows.Count > 0;
        }

        private async Task<string> IsFieldUsedInATypeEightField(int fieldId)
        {
            // Finds the fields that reference this one through tbl_fieldsTypeEight and returns
            // their names, so the deletion error can list them.
            string sqlLookUpInTypeEightFields = @"SELECT f.* FROM (SELECT * FROM tbl_fieldsTypeEight WHERE id_tbl_fields = @fieldId) ff JOIN tbl_fields f on ff.typeEightField = f.ID;";

            var lookUpInTypeEightFieldsRows = await _db.LoadData<FieldModel, dynamic>(sqlLookUpInTypeEightFields, new { fieldId });

            if (lookUpInTypeEightFieldsRows.Count > 0)
            {
                string typeEightFields = "";

                foreach (FieldModel fieldModel in lookUpInTypeEightFieldsRows)
                {
                    // Each name gets a trailing ", ", so fields A and B give "A, B, " including
                    // the final separator. No match returns "", which the caller treats as unused.
                    typeEightFields += fieldModel.Name + ", ";
                }

                return typeEightFields;
            }
            else
                return "";
        }


        private async Task CheckFieldForDelete(int id, bool checkFieldEight = true)
        {
            if (await IsFieldUsedInAnyReport(id))
                throw new Exception($"Das Feld mit der Id {id} kann nicht gelöscht werden, weil es mindestens einem Bericht zugeordnet ist.");

            if (await IsFieldUsedInAnyFormula(id))
                throw new Exception($"Das Feld mit der Id {id} kann nicht gelöscht werden, weil es mindestens einer anderen Formel zugeordnet ist.");

            // checkFieldEight defaults to true; passing false skips only the tbl_fieldsTypeEight
            // check.
            if (checkFieldEight)
            {
                var typeEightFields = await IsFieldUsedInATypeEightField(id);

                if (typeEightFields != "")
                    throw new Exception($"Das Feld mit der Id {id} kann nicht gelöscht werden, weil es folgenden Feldern zugeordnet ist: " + typeEightFields);
            }
        }


        public async Task<bool> CheckIfFieldNameExist(string fieldName)
        {
            string sqlLookUpForFieldName = @"SELECT ID FROM tbl_fields WHERE name = @fieldName";

            var lookUpForFieldName = await _db.LoadData<int, dynamic>(sqlLookUpForFieldName, new { fieldName });

            return lookUpForFieldName.Count > 0;
        }
    }
}
