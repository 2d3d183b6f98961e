/*
 * One dashboard: Name and Icon id are saved, IconClass comes only from the icon join, and Rows is
 * loaded separately.
 */
using System.Collections.Generic;

namespace DataAccess.Dashboards.Model
{
    public class Dashboard
    {
        public int Id { get; set; }
        public int Icon { get; set; }

        public string Name { get; set; } = "";
        public string IconClass { get; set; } = "";
        public List<DashboardRow> Rows { get; set; } = new List<DashboardRow>();
    }
}
