/*
 * Row shape for one main-menu entry read from tbl_mainMenu and sorted by Index; the strings start
 * empty rather than null.
 */
namespace DataAccess.Menu.Model
{
    public class MenuItem
    {
        public int Id { get; set; }
        public int Index { get; set; }
        public string Icon { get; set; } = "";
        public string Name { get; set; } = "";
        public string Path { get; set; } = "";
        public string Role { get; set; } = "";
    }
}
