/*
 * Holds a report page's id, name, icon id and icon text together with the list of reports on the
 * page, which starts empty.
 */
using DataAccess.Reports.Model;

namespace DataAccess.ReportPage.Model
{
    public class ReportPageModel
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public int IconId { get; set; }
        public string Icon { get; set; } = string.Empty;
        public List<ReportModel> Reports { get; set; } = new List<ReportModel>();
    }
}
