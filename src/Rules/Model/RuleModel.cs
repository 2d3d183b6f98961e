/*
 * Describes a transaction categorization rule with its target subcategory and the field/value
 * conditions that RuleService matches against transactions. Dapper builds both classes through
 * their constructors, matching the selected columns to the parameter names.
 */
using DataAccess.Category.Model;

namespace DataAccess.Rules.Model
{
    public class RuleModel
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public bool IsManual { get; set; }
        /// <summary>
        /// GetAllRules replaces this with the joined subcategory.
        /// </summary>
        public SubCategory Category { get; set; } = new SubCategory();
        public List<RuleFieldModel> Fields { get; set; } = new List<RuleFieldModel>();

        public RuleModel(int id, string description, bool isManual)
        {
            Id = id;
            Description = description;
            IsManual = isManual;
        }
    }

    public class RuleFieldModel
    {
        public int Id { get; set; }
        public string Field { get; set; }
        public string Value { get; set; }

        public RuleFieldModel(int id, string field, string value)
        {
            Id = id;
            Field = field;
            Value = value;
        }
    }
}
