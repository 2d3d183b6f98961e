/*
 * Wraps the shared SqlDataAccess; its one method, GetFieldCount, reads the number of tbl_fields
 * rows with a COUNT query and returns that single value.
 */
using System;
using System.Linq;
using System.Threading.Tasks;


namespace DataAccess.Fields.Classes.Services
{
    public class FieldManagementService
    {
        private readonly SqlDataAccess _db; // Datenbankzugriff

        public FieldManagementService(SqlDataAccess db)
        {
            _db = db;
        }

        private async Task<int> GetFieldCount()
        {
            string sqlFieldCount = @"select Count(ID) from tbl_fields;";

            var count = await _db.LoadData<int, dynamic>(sqlFieldCount, new { });

            return count[0];
        }
    }
}
