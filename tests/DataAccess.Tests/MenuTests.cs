/*
 * Exercises MenuFunctions against the test database: items are written, read back sorted by their
 * Index, replaced as a whole, deleted, and a failing insert is checked for its nested error
 * message.
 */
using DataAccess.Menu;
using DataAccess.Menu.Model;
using Xunit;

namespace DataAccess.Tests;

public class MenuTests : DatabaseTest
{
    private readonly MenuFunctions _menu;

    public MenuTests() => _menu = new MenuFunctions(Db);

    /// <summary>
    /// Icon and Path are derived from the name, so "b" yields Icon "i-b" and Path "/b".
    /// </summary>
    private static MenuItem Item(string name, int index) => new() { Name = name, Index = index, Icon = "i-" + name, Path = "/" + name, Role = "user" };

    [Fact]
    public async Task CreateMenu_GetMenu_ReturnsItemsInIndexOrder()
    {
        await _menu.CreateMenu([Item("c", 2), Item("a", 0), Item("b", 1)]);

        var menu = await _menu.GetMenu();

        Assert.Equal(["a", "b", "c"], menu.Select(m => m.Name));
        Assert.Equal("/b", menu[1].Path);
        Assert.Equal("i-b", menu[1].Icon);
    }

    [Fact]
    public async Task UpdateMenu_ReplacesItems_DeleteCompleteMenu_EmptiesIt()
    {
        await _menu.CreateMenu([Item("a", 0), Item("b", 1)]);

        // The old items a and b are gone afterwards, and y (index 0) precedes x (index 1) although
        // it was passed second.
        await _menu.UpdateMenu([Item("x", 1), Item("y", 0)]);
        Assert.Equal(["y", "x"], (await _menu.GetMenu()).Select(m => m.Name));

        await _menu.DeleteCompleteMenu();
        Assert.Empty(await _menu.GetMenu());
    }

    [Fact]
    public async Task CreateMenu_ReportsAFailedInsertAsCreating()
    {
        // The 300-character name is expected to make the insert fail; the message carries the item
        // error wrapped inside the outer creation error.
        var error = await Assert.ThrowsAsync<Exception>(() => _menu.CreateMenu([Item(new string('x', 300), 0)]));

        Assert.StartsWith("Fehler beim Erstellen des Menu: Fehler beim Erstellen der Menüpunkte", error.Message);
    }
}
