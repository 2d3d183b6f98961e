/*
 * Row shape for one entry of tbl_periods, tied to its group through Id_Betriebszweige and spanning
 * Startdate to Enddate.
 */
namespace DataAccess.Periods.Model
{
    public class PeriodModel
    {
        public int Id { get; set; }
        public int Id_Betriebszweige { get; set; }
        public DateTime Startdate { get; set; }
        public DateTime Enddate { get; set; }
        public string Notes { get; set; } = "";
    }
}
