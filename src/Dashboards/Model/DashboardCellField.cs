/*
 * A field link inside a dashboard cell: Id_Tbl_Fields and Color are saved, while Name comes only
 * from the joined field.
 */
namespace DataAccess.Dashboards.Model
{
    public class DashboardCellField
    {
        public int Id { get; set; }
        public int Id_Tbl_DashboardCells { get; set; }
        public int Id_Tbl_Fields { get; set; }

        public string Name { get; set; } = "";
        public string Color { get; set; } = "";
    }
}
