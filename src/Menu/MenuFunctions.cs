/*
 * Reads and writes the main menu stored in tbl_mainMenu through the shared SqlDataAccess. Reading
 * returns every row ordered by the `index` column. Writing inserts one row per item, and replacing
 * the menu deletes all rows before inserting the new list. Each private query method logs its
 * exception to the console and throws a new Exception whose message prefixes the original one. The
 * public methods wrap that again, so a failure message carries two or three prefixes in front of
 * the database error. These methods open no transaction of their own.
 */
using DataAccess.Menu.Model;
using MySql.Data.MySqlClient;

namespace DataAccess.Menu
{
    public class MenuFunctions
    {
        readonly SqlDataAccess _db;


        public MenuFunctions(SqlDataAccess db)
        {
            _db = db;
        }

        public async Task<List<MenuItem>> GetMenu()
        {
            try
            {
                return await SelectMenuItems();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw new Exception("Fehler beim Laden des Menüs: " + e.Message);
            }
        }

        public async Task CreateMenu(List<MenuItem> menuItems)
        {
            try
            {
                // Items are inserted one at a time in list order, and an empty list inserts
                // nothing. Each item's Id is not passed to the insert.
                foreach (var menuItem in menuItems)
                    await CreateMenuItem(menuItem.Name, menuItem.Icon, menuItem.Index, menuItem.Path, menuItem.Role);
            }

            catch (Exception e)
            {
                Console.WriteLine(e);
                throw new Exception("Fehler beim Erstellen des Menu: " + e.Message);
            }
        }

        public async Task UpdateMenu(List<MenuItem> menuItems)
        {
            try
            {
                // The old rows are deleted before the new list is inserted so that the table ends
                // up holding only the given items. An empty list therefore leaves the menu empty.
                await DeleteAllMenuItems();

                await CreateMenu(menuItems);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw new Exception("Fehler beim Löschen des Menu: " + e.Message);
            }
        }

        public async Task DeleteCompleteMenu()
        {
            try
            {
                await DeleteAllMenuItems();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw new Exception("Fehler beim Löschen des Menu: " + e.Message);
            }
        }

        private async Task<List<MenuItem>> SelectMenuItems()
        {
            try
            {
                // select * depends on the column names matching MenuItem's properties so the
                // mapper can fill them. `index` is quoted with backticks because INDEX is a
                // reserved word in MySQL.
                const string query = "select * from tbl_mainMenu order by `index`;";
                return await _db.LoadData<MenuItem, object>(query, new { });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw new Exception("Fehler beim Laden der Menüpunkte aus der Tabelle: " + e.Message);
            }
        }

        private async Task CreateMenuItem(string name, string icon, int index, string path, string role)
        {
            try
            {
                const string query = "insert into tbl_mainMenu(name, icon, `index`, path, role) values(@name, @icon, @index, @path, @role);";
                // The anonymous object's member names must match the @ placeholders in the
                // statement, since that is how the values are bound.
                await _db.SaveData(query, new { name, icon, index, path, role });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw new Exception("Fehler beim Erstellen der Menüpunkte in der Tabelle: " + e.Message);
            }
        }

        /// <summary>
        /// Löscht alle Menüpunkte aus der Tabelle tbl_mainMenu
        /// </summary>
        /// <exception cref="Exception"></exception>
        private async Task DeleteAllMenuItems()
        {
            try
            {
                const string query = "delete from tbl_mainMenu;";
                // The statement has no WHERE clause, so every menu row is removed; the empty
                // object supplies no parameters.
                await _db.SaveData(query, new { });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw new Exception("Fehler beim Löschen der Menüpunkte aus der Tabelle: " + e.Message);
            }
        }
    }
}
