/*
 * Applies the stored categorization rules to the transaktionen table. EnforceRules first sets
 * missing Manuell flags to 0 and clears Regel and Unterkateg on every non-manual transaction. It
 * then loads all rules with their subcategory and fields, orders them and runs one UPDATE per rule
 * through EnforceRule. Later updates overwrite earlier ones, so the order decides which rule a
 * transaction keeps.
 */
using Dapper;
using DataAccess.Category.Model;
using DataAccess.Rules.Model;
using System.Text;
using System.Threading.Tasks;

namespace DataAccess.Rules.Services
{
    public class RuleService
    {
        private SqlDataAccess _connection;

        public RuleService (SqlDataAccess sqlDataAccess)
        {
            _connection = sqlDataAccess;
        }

        private async Task FixManualIsNull()
        {
            await _connection.SaveData("update transaktionen set Manuell = 0 where Manuell is null;", new { });
        }

        private async Task ResetRules()
        {
            await _connection.SaveData("update transaktionen set Regel = null, Unterkateg = null where Manuell = 0;", new { });
        }

        /// <summary>
        /// The inner join drops rules whose Kategorie has no subcategory row. splitOn "ID" starts
        /// the SubCategory at the second ID column (u.ID). Fields are then loaded with one extra
        /// query per rule.
        /// </summary>
        public async Task<List<RuleModel>> GetAllRules()
        {
            var rules = await _connection.LoadData<RuleModel, SubCategory, dynamic>(
                @"select 
    r.ID,
    Beschreibung as description,
    Manuell as isManual,
    u.ID,
    unterkategorie as subcategoryName,
    kategorie_ID as categoryId
from regeln r 
    join unterkategorien u 
        on r.Kategorie = u.ID;", new { }, map: (ruleModel, subCategory) =>
                         {
                             ruleModel.Category = subCategory;
                             return ruleModel;
                         }, splitOn: "ID");

            foreach (var rule in rules)
            {
                var fields = await GetRuleFieldsByRuleId(rule.Id);
                rule.Fields = fields;
            }

            return rules;
        }

        public async Task<List<RuleFieldModel>> GetRuleFieldsByRuleId(int ruleId)
        {
            return await _connection.LoadData<RuleFieldModel, dynamic>(
                @"select 
    ID,
    Feld as Field,
    Wert as Value
from
    regeln_felder rf
where
    rf.ID_regeln = @ruleId;",
                    new
                    {
                        ruleId
                    });
        }

        public async Task EnforceRules()
        {
            await FixManualIsNull();
            await ResetRules();
            var rules = await GetAllRules();
            // Sorts by field count ascending, then by Id, so rules with more conditions run later
            // and win. Example: rules 5 (one field), 3 (two fields) and 7 (two fields) run as 5,
            // 3, 7, and a transaction matched by all three keeps rule 7.
            rules.Sort((rule1, rule2) =>
            {
                var ruleFieldCountComparison = rule1.Fields.Count - rule2.Fields.Count;

                if (ruleFieldCountComparison == 0)
                {
                    return rule1.Id - rule2.Id;
                }

                return ruleFieldCountComparison;
            });

            try
            {
                foreach (var rule in rules)
                {
                    await EnforceRule(rule);
                }
            }
            catch (Exception e)
            {
                _connection.Rollback();
                throw new Exception("Error while enforcing bank transaction rules.", e);
            }
        }

        /// <summary>
        /// Builds one UPDATE for a rule. Non-manual transactions are always eligible, and a manual
        /// rule also overwrites manually categorized ones. Each field adds a LIKE condition: fields
        /// A='x' and B='y' update only rows whose A contains x and whose B contains y. A rule with
        /// no fields updates every eligible row.
        /// </summary>
        public async Task EnforceRule(RuleModel rule)
        {
            StringBuilder sql = new StringBuilder(@"update transaktionen set Unterkateg = @categoryId, Regel = @ruleId where (Manuell = 0 or @isManuel = true)");

            var parameters = new DynamicParameters();
            parameters.Add("categoryId", rule.Category.CategoryId);
            parameters.Add("isManuel", rule.IsManual);
            parameters.Add("ruleId", rule.Id);

            int fieldIndex = 0;
            foreach (var field in rule.Fields)
            {
                string valueParameter = $"fieldValue{fieldIndex++}";
                // The column name is wrapped in backticks with inner backticks doubled, while
                // values go through numbered parameters fieldValue0, fieldValue1 and so on. A null
                // value becomes '', which matches any non-null column.
                sql.Append($" and `{field.Field?.Replace("`", "``")}` like concat('%', @{valueParameter}, '%')");
                parameters.Add(valueParameter, field.Value ?? "");
            }

            string finalSqlString = sql.ToString();

            await _connection.SaveData(finalSqlString, parameters);
        }
    }
}
