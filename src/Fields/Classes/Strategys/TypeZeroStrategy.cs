/*
 * A class implementing IFieldTypeModelStrategy, with a private SqlDataAccess field and a
 * parameterless constructor.
 */
using DataAccess.Fields.Classes.Interfaces;
using DataAccess.Fields.Model;

namespace DataAccess.Fields.Classes.Strategys
{
    public class TypeZeroStrategy : IFieldTypeModelStrategy
    {
        private readonly SqlDataAccess _db;

        public TypeZeroStrategy()
        {

        }
    }
}
