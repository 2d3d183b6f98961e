/*
 * One dashboard row; only its parent dashboard id and list position are saved, and Cells is filled
 * by a separate query.
 */
using System;
using System.Collections.Generic;

namespace DataAccess.Dashboards.Model
{
    public class DashboardRow
    {
        public int Id { get; set; }
        public int id_tbl_dashboard { get; set; }
        public int Index { get; set; }

        public List<DashboardRowCell> Cells { get; set; } = new List<DashboardRowCell>();
    }
}
