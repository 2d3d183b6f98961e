using DataAccess.Menu;
using DataAccess.Menu.Model;
using Xunit;

namespace DataAccess.Tests;

public class MenuTests : DatabaseTest
{
    private readonly MenuFunctions _menu;

    public MenuTests() => _menu = new MenuFunctions(Db);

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
}
