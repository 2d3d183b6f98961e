/*
 * One dashboard cell with a report id, display settings, optional fixed dates and its field links.
 * On save, the cell's list position replaces Index, and the fixed dates are stored as dates only,
 * so any time of day is lost.
 */
using System;
using System.Collections.Generic;

namespace DataAccess.Dashboards.Model
{
    public class DashboardRowCell
    {
        public int Id { get; set; }
        public int id_tbl_dashboardRows { get; set; }

        public int Index { get; set; }
        public int id_tbl_reports { get; set; }

        public string Title { get; set; } = "";
        public string Scaling { get; set; } = "";

        public string TimespanType { get; set; } = "";
        public string Type { get; set; } = "";

        public int DefaultTimespan { get; set; }
        public DateTime? FixedStartdate { get; set; }
        public DateTime? FixedEnddate { get; set; }

        public int CustomRow { get; set; }

        public List<DashboardCellField> Fields { get; set; } = new List<DashboardCellField>();
    }
}
