/*
 * Loads, creates, replaces and deletes dashboards that are stored as a four-level tree: a
 * dashboard, its rows, their cells and the cells' field links, each level in its own table and
 * linked to its parent by id. Reading runs top-down, with one query for the dashboards and then
 * DashboardSelectionHandler issuing one query per row and per cell to fill the nested lists.
 * Writing runs inside a transaction on the shared SqlDataAccess. Create inserts the dashboard
 * first so its new id can parent the rows, cells and fields. Update and delete first load the
 * stored tree, then remove it child-first. Every method except the constructor logs a caught
 * exception to the console and throws a new Exception carrying a German prefix plus only the
 * caught message.
 */
using DataAccess.Dashboards.Model;

namespace DataAccess.Dashboards
{
    public class DashboardFunctions
    {
        /// <summary>
        /// Shared by every query in this class; CreateDashboard, UpdateDashboardData and
        /// DeleteDashboardById call BeginTransaction, Commit and Rollback on this same object
        /// around their queries.
        /// </summary>
        private readonly SqlDataAccess _db;

        /// <summary>
        /// Initializes a new instance of the DashboardFunctions class with the specified SQL data access layer.
        /// </summary>
        /// <param name="db">The SQL data access layer to use.</param>
        public DashboardFunctions(SqlDataAccess db)
        {
            _db = db;
        }

        /// <summary>
        /// Gets a list of all dashboards
        /// </summary>
        /// <returns>List of all dashboards</returns>
        public async Task<List<Dashboard>> GetDashboards()
        {
            try
            {
                // Each dashboard comes back with Rows still the empty list from the model
                // initializer; the loop below fills them.
                var dashboards = await SelectDashboards();

                foreach (Dashboard dashboard in dashboards)
                {
                    // Trees are filled one after another, and each costs 1 row query plus 1 cell
                    // query per row plus 1 field query per cell. For example, 2 dashboards with 3
                    // rows of 2 cells each cost 1 + 2 × (1 + 3 + 6) = 21 queries.
                    await DashboardSelectionHandler(dashboard);
                }

                return dashboards;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Because nested methods wrap in the same way, a failure deep down reaches the
                // caller with one German prefix per level stacked in front of the first message.
                throw new Exception("Fehler beim Laden der Dashboards: " + ex.Message);
            }
        }

        /// <summary>
        /// Gets a dashboard by id
        /// </summary>
        /// <param name="dashboardId">The ID of the dashboard to retrieve.</param>
        /// <returns>dashboard with id</returns>
        public async Task<Dashboard> GetDashboardById(int dashboardId)
        {
            try
            {
                // An unknown id makes the [0] index in SelectDashboardById throw, which is wrapped
                // there and again here.
                var dashboard = await SelectDashboardById(dashboardId);
 
                await DashboardSelectionHandler(dashboard);

                return dashboard;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception("Fehler beim Laden der Dashboards: " + ex.Message);
            }
        }

        /// <summary>
        /// Handle the selection data for one dashboard
        /// </summary>
        /// <param name="dashboard">Dashboard </param>
        private async Task DashboardSelectionHandler(Dashboard dashboard) 
        {
            try
            {
                // Rows and cells are ordered by their stored index column; field links have no
                // order clause and come back in the database's order.
                dashboard.Rows = await SelectDashboardRows(dashboard.Id);

                foreach (DashboardRow row in dashboard.Rows)
                {
                    row.Cells = await SelectDashboardRowCell(row.Id);

                    foreach (DashboardRowCell cell in row.Cells)
                    {
                        cell.Fields = await SelectDashboardCellField(cell.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception("Fehler beim Laden der Dashboards: " + ex.Message);
            }
        }


        /// <summary>
        /// Creates a new dashboard with the specified information and adds it to the database.
        /// </summary>
        /// <param name="dashboard">Dashboard</param>
        public async Task<int> CreateDashboard(Dashboard dashboard)
        {
            // Opened before the try block, so a failure of BeginTransaction itself is not followed
            // by Rollback.
            _db.BeginTransaction();

            try
            {
                Console.WriteLine("1 " + dashboard.Name);
                // The id must be set before CreateDashboardData, which uses dashboard.Id as the
                // parent of every inserted row.
                dashboard.Id = await InsertDashboard(dashboard.Name, dashboard.Icon);

                await CreateDashboardData(dashboard);

                // Reached only when every insert succeeded; otherwise the catch calls Rollback
                // instead.
                _db.Commit();

                return dashboard.Id;
            }
            catch (Exception ex)
            {
                _db.Rollback();

                Console.WriteLine(ex);
                throw new Exception("Fehler beim Erstellen des Dashboards: " + ex.Message);
            }
        }

        /// <summary>
        /// Inserts the rows, cells and field links of an already stored dashboard and writes the
        /// new ids back into row.Id and cell.Id in place. It opens no transaction itself and relies
        /// on its caller for one. The stored index is the list position, not the Index property, so
        /// rows at positions 0, 1, 2 are saved as 0, 1, 2 whatever their Index values were.
        /// </summary>
        private async Task CreateDashboardData(Dashboard dashboard)
        {
            int rowIndex = 0;

            try
            {
                foreach (var row in dashboard.Rows)
                {
                    row.Id = await InsertDashboardRow(dashboard.Id, rowIndex);

                    // Resets for each row, so the cell indexes are per row: rows with 3 and 2
                    // cells get 0, 1, 2 and 0, 1.
                    int cellIndex = 0;
                    foreach (var cell in row.Cells)
                    {
                        cell.Id = await InsertDashboardRowCell(row.Id, cellIndex, cell.id_tbl_reports, cell.Title, cell.Scaling, cell.TimespanType, cell.DefaultTimespan, cell.FixedStartdate, cell.FixedEnddate, cell.Type, cell.CustomRow);

                        foreach (var field in cell.Fields)
                        {
                            // The id returned for the new link is discarded, so field.Id keeps its
                            // old value.
                            await InsertDashboardCellField(cell.Id, field.Id_Tbl_Fields, field.Color);
                        }

                        cellIndex++;
                    }

                    rowIndex++;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception("Fehler beim Erstellen des Dashboards: " + ex.Message);
            }
        }

        /// <summary>
        /// Updates an existing dashboard and replaces its rows, cells and fields with the specified ones.
        /// </summary>
        /// <param name="dashboard">Dashboard</param>
        public async Task UpdateDashboardData(Dashboard dashboard)
        {
            _db.BeginTransaction();

            try
            {
                // The stored tree is loaded before anything changes, because the ids to delete
                // come from the database and not from the incoming object.
                Dashboard currentDashboard = await GetDashboardById(dashboard.Id);

                await UpdateDashboard(dashboard.Id, dashboard.Name, dashboard.Icon);

                // Deletion is child-first: a cell's field links, then the cell, and each row only
                // after all of its cells.
                foreach (var row in currentDashboard.Rows)
                {
                    foreach (var cell in row.Cells)
                    {
                        await DeleteDashboardCellField(cell.Id);

                        await DeleteDashboardRowCell(cell.Id);
                    }

                    await DeleteDashboardRow(row.Id);
                }

                // The dashboard row itself was updated, not deleted, so its id stays the same.
                // Every row and cell is inserted anew with fresh ids that overwrite any ids on the
                // incoming objects.
                await CreateDashboardData(dashboard); 

                _db.Commit();
            }
            catch (Exception ex)
            {
                _db.Rollback();
                Console.WriteLine(ex);
                throw new Exception("Fehler beim Löschen des Dashboards: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes a dashboard from the database based on the provided dashboard ID.
        /// </summary>
        /// <param name="dashboardId">The ID of the dashboard to be removed.</param>
        /// <exception cref="Exception"></exception>
        public async Task DeleteDashboardById(int dashboardId)
        {
            _db.BeginTransaction();

            try
            {
                Dashboard dashboard = await GetDashboardById(dashboardId);

                foreach (var row in dashboard.Rows)
                {
                    foreach (var cell in row.Cells)
                    {
                        await DeleteDashboardCellField(cell.Id);

                        await DeleteDashboardRowCell(cell.Id);
                    }

                    await DeleteDashboardRow(row.Id);
                }

                // The dashboard row goes last, after all rows that reference it have been deleted.
                await DeleteDashboard(dashboard.Id);

                _db.Commit();
            }
            catch (Exception ex)
            {
                _db.Rollback();
                Console.WriteLine(ex);
                throw new Exception("Fehler beim Löschen des Dashboards: " + ex.Message);
            }
        }

        private async Task<List<Dashboard>> SelectDashboards()
        {
            try
            {
                // The inner join leaves out any dashboard whose icon has no matching tbl_icons
                // row. The alias iconClass matches the model's IconClass property.
                string sqlGetDashboards = @"select d.*, i.class as iconClass 
                             from tbl_dashboards d 
                             join tbl_icons i on d.icon = i.ID ";

                // The query takes no parameters, hence the empty object.
                return await _db.LoadData<Dashboard, dynamic>(sqlGetDashboards, new { });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception("Fehler beim Laden der Dashboards aus der Dashboard Tabelle: " + ex.Message);
            }
        }

        private async Task<Dashboard> SelectDashboardById(int dashboardId)
        {
            try
            {
                string sqlGetDashboard = @"select d.*, i.class as iconClass 
                             from tbl_dashboards d 
                             join tbl_icons i on d.icon = i.ID where d.ID = @dashboardId";

                // Throws when no row matches, including a dashboard that exists but whose icon is
                // missing from tbl_icons.
                return(await _db.LoadData<Dashboard, dynamic>(sqlGetDashboard, new { dashboardId }))[0];
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception("Fehler beim Laden des Dashboards aus der Dashboard Tabelle: " + ex.Message);
            }
        }

        private async Task<List<DashboardRow>> SelectDashboardRows(int dashboardId)
        {

            try
            {
                // index is backquoted because it is a reserved word in MySQL.
                string sqlGetDashboardRows = @"select * from tbl_dashboardRows 
                       where id_tbl_dashboard = @dashboardId order by `index`";

                return await _db.LoadData<DashboardRow, dynamic>(sqlGetDashboardRows, new { dashboardId });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception($"Fehler beim Laden der Dashboard Zeilen von Dashboard {dashboardId}: {ex.Message}");
            }
        }

        private async Task<List<DashboardRowCell>> SelectDashboardRowCell(int rowId)
        {

            try
            {
                string sqlGetDashboardCell = @"select * from tbl_dashboardCells 
                        where id_tbl_dashboardRows = @rowId order by `index`";

                return await _db.LoadData<DashboardRowCell, dynamic>(sqlGetDashboardCell, new { rowId });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception($"Fehler beim Laden der Dashboard Zelle von Dashboard Zeile {rowId}: {ex.Message}");
            }
        }


        private async Task<List<DashboardCellField>> SelectDashboardCellField(int cellId)
        {

            try
            {
                // The join adds tf.name for the model's Name; a link whose field row no longer
                // exists in tbl_fields is not returned.
                string sqlGetDashboardCellField = @"select c.*, tf.name from tbl_dashbaordCells_fields c join tbl_fields tf on c.id_tbl_fields = tf.ID where c.id_tbl_dashboardCells = @cellId";

                return await _db.LoadData<DashboardCellField, dynamic>(sqlGetDashboardCellField, new { cellId });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception($"Fehler beim Laden der Dashboard Zelle von Dashboard Zeile {cellId}: {ex.Message}");
            }
        }

        private async Task<int> InsertDashboard(string name, int iconId)
        {
            try
            {
                string sqlInsertNewDashboard = "insert into tbl_dashboards (name, icon) values (@name, @iconId)";

                // The id returned here becomes dashboard.Id in CreateDashboard.
                return await _db.SaveDataAndGetId(sqlInsertNewDashboard, new { name, iconId });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception($"Fehler beim Erstellen des neuen Dashboard eintrags: " + ex.Message);
            }
        }

        private async Task<int> InsertDashboardRow(int dashboardId, int index)
        {
            try
            {
                string sqlInsertNewDashboardRow = "insert into tbl_dashboardRows (id_tbl_dashboard, `index`) values (@dashboardId, @index)";

                return await _db.SaveDataAndGetId(sqlInsertNewDashboardRow, new { dashboardId, index });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception($"Fehler beim Erstellen der neuen Dashboard Zeile: " + ex.Message);
            }
        }

        private async Task<int> InsertDashboardRowCell(int dashboardRowId, int index, int reportId, string title, string scaling, string timespanType, int defaultTimespan, DateTime? fixedStartdate, DateTime? fixedEnddate, string type, int customRow)
        {
            try
            {
                // Dates travel as text: C# formats them as dd.MM.yyyy and STR_TO_DATE parses them
                // back with '%d.%m.%Y', so both formats must change together. A null date gives a
                // null string, and STR_TO_DATE of NULL yields NULL, leaving the column empty.
                string sqlInsertNewDashboardCell = @"insert into tbl_dashboardCells (
                                id_tbl_dashboardRows, `index`, id_tbl_reports, title, scaling, timespanType, defaultTimespan, fixedStartdate, fixedEnddate, type, customRow) 
                values (@dashboardRowId, @index, @reportId, @title, @scaling, @timespanType, @defaultTimespan, STR_TO_DATE(@fixedStartdateString, '%d.%m.%Y'), 
                        STR_TO_DATE(@fixedEnddateString, '%d.%m.%Y'), @type, @customRow)";

                // Only day, month and year are formatted, so any time of day is dropped on save.
                string? fixedStartdateString = fixedStartdate?.ToString("dd.MM.yyyy");
                string? fixedEnddateString = fixedEnddate?.ToString("dd.MM.yyyy");

                return await _db.SaveDataAndGetId(sqlInsertNewDashboardCell, new { dashboardRowId, index, reportId, title, scaling, timespanType, defaultTimespan, fixedStartdateString, fixedEnddateString, type, customRow });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception($"Fehler beim Erstellen der neuen Dashboard Zelle: " + ex.Message);
            }
        }

        private async Task<int> InsertDashboardCellField(int cellId, int fieldId, string color)
        {
            try
            {
                string sqlInsertNewCellField = @"insert into tbl_dashbaordCells_fields (id_tbl_dashboardCells, id_tbl_fields, color) values(@cellId, @fieldId, @color)";

                return await _db.SaveDataAndGetId(sqlInsertNewCellField, new { cellId, fieldId, color });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception($"Fehler beim Erstellen der neuen Dashboard Zelle: " + ex.Message);
            }
        }

        private async Task UpdateDashboard(int dashboardId, string name, int iconId)
        {
            try
            {
                // The ID is kept, so the rows reinserted by CreateDashboardData attach to the same
                // dashboard.
                string sqlUpdateDashboard = "update tbl_dashboards set name = @name, icon = @iconId where ID = @dashboardId";

                await _db.SaveData(sqlUpdateDashboard, new { dashboardId, name, iconId });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception($"Fehler beim Bearbeiten des Dashboard eintrags: " + ex.Message);
            }
        }

        private async Task DeleteDashboard(int dashboardId)
        {
            try
            {
                string sqlDeleteDashboard = "delete from tbl_dashboards where ID = @dashboardId";

                await _db.SaveData(sqlDeleteDashboard, new { dashboardId });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception("Fehler beim Löschen des Dashboards: " + ex.Message);
            }
        }

        private async Task DeleteDashboardRow(int rowId)
        {
            try
            {
                string sqlDeleteDashboardRow = "delete from tbl_dashboardRows where ID = @rowId";

                await _db.SaveData(sqlDeleteDashboardRow, new { rowId });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception("Fehler beim Löschen der Dashboard Zeile: " + ex.Message);
            }
        }


        private async Task DeleteDashboardRowCell(int cellId)
        {
            try
            {
                string sqlDeleteDashboardCell = "delete from tbl_dashboardCells where ID = @cellId";

                await _db.SaveData(sqlDeleteDashboardCell, new { cellId });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception("Fehler beim Löschen der Dashboard Zelle: " + ex.Message);
            }
        }

        private async Task DeleteDashboardCellField(int cellId)
        {
            try
            {
                // Removes all field links of one cell in a single statement, which is why callers
                // invoke it once per cell rather than once per field.
                string sqlDeleteDashboardCellField = "delete from tbl_dashbaordCells_fields where id_tbl_dashboardCells = @cellId";

                await _db.SaveData(sqlDeleteDashboardCellField, new { cellId });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw new Exception("Fehler beim Löschen des Dashboard Zellen Feldes: " + ex.Message);
            }
        }
    }

}
