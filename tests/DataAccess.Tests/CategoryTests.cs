/*
 * Tests the category tree and its lookups on a fixture that each constructor run writes: two
 * branches, two main categories joined to them through three link rows, and five subcategories
 * hung on those links. Shape flattens a tree into "Branch[Main(Sub,…)]" strings, so every
 * assertion on it also checks the order at each level. The last test turns the categories into
 * fields through FieldFunctions and checks which fields are created, how they are named, and that
 * a second run adds nothing.
 */
using DataAccess.Category.Classes;
using DataAccess.Category.Model;
using DataAccess.Fields.Classes;
using Xunit;

namespace DataAccess.Tests;

/// <summary>
/// Ackerbau: Erlöse (Weizen K1, Gerste K2). Forst: Erlöse (Holz K4), Kosten (Dünger K3, Benzin K5).
/// Erlöse is shared by both branches.
/// </summary>
public class CategoryTests : DatabaseTest
{
    private readonly FieldFunctions _fields;
    private readonly CategoryFunctions _categories;
    /// <summary>
    /// Row ids from the fixture; _field, _forest, _revenue and _costs are branch and main-category
    /// ids, the three link ids follow, and _wheat and _fertiliser are subcategory ids.
    /// </summary>
    private readonly int _field, _forest, _revenue, _costs, _fieldRevenue, _forestRevenue, _forestCosts, _wheat, _fertiliser;

    public CategoryTests()
    {
        _fields = new FieldFunctions(Db);
        // CategoryFunctions gets the same FieldFunctions that the tests query, since
        // CategoriesToFields creates fields through it.
        _categories = new CategoryFunctions(Db, _fields);
        // BZ_ID, 10 or 20, is a code kept apart from the row id Insert returns; the tests read it
        // back as BzId.
        _field = Insert("INSERT INTO betriebszweige(BZ_ID, Betriebszweig) VALUES (10, 'Ackerbau')");
        _forest = Insert("INSERT INTO betriebszweige(BZ_ID, Betriebszweig) VALUES (20, 'Forst')");
        _revenue = Insert("INSERT INTO hauptkategorien(HK_ID, hauptkategorie) VALUES ('H1', 'Erlöse')");
        _costs = Insert("INSERT INTO hauptkategorien(HK_ID, hauptkategorie) VALUES ('H2', 'Kosten')");
        // Erlöse is linked to both branches, so the link id, not the main-category id, tells which
        // branch a main category appears under.
        const string link = "INSERT INTO betriebszweige_hauptkategorien(id_betriebszweige, id_hauptkategorien) VALUES (@branch, @main)";
        _fieldRevenue = Insert(link, new { branch = _field, main = _revenue });
        _forestRevenue = Insert(link, new { branch = _forest, main = _revenue });
        _forestCosts = Insert(link, new { branch = _forest, main = _costs });
        // Subcategories hang on a link id, which keeps Weizen and Gerste under Ackerbau's Erlöse
        // and Holz under Forst's Erlöse.
        const string sub = "INSERT INTO unterkategorien(unterkategorie, kategorie_ID, id_betriebszweige_hauptkategorien) VALUES (@name, @category, @link)";
        _wheat = Insert(sub, new { name = "Weizen", category = "K1", link = _fieldRevenue });
        Insert(sub, new { name = "Gerste", category = "K2", link = _fieldRevenue });
        _fertiliser = Insert(sub, new { name = "Dünger", category = "K3", link = _forestCosts });
        Insert(sub, new { name = "Holz", category = "K4", link = _forestRevenue });
        Insert(sub, new { name = "Benzin", category = "K5", link = _forestCosts });
    }

    private static string[] Shape(CategoryTreeModel tree) => tree.IndustrySegments.Select(i =>
        i.IndustrySegmentName + "[" + string.Join(",", i.MainCategories.Select(m =>
            m.MainCategoryName + "(" + string.Join(",", m.SubCategories.Select(s => s.SubCategoryName)) + ")")) + "]").ToArray();

    [Fact]
    public async Task GetFullCategoryTree_NestsBranchesMainAndSubcategoriesByName()
    {
        var tree = await _categories.GetFullCategoryTree();

        // Without a chosen node, branches, main categories and subcategories all come sorted by
        // name.
        Assert.Equal(["Ackerbau[Erlöse(Gerste,Weizen)]", "Forst[Erlöse(Holz),Kosten(Benzin,Dünger)]"], Shape(tree));
        // The three ids differ in kind: BzId is the branch code, BhId the link row id, and HkId
        // the main-category code.
        Assert.Equal((20, _forestCosts, "H2"), (tree.IndustrySegments[1].BzId, tree.IndustrySegments[1].MainCategories[1].BhId, tree.IndustrySegments[1].MainCategories[1].HkId));
        Assert.Equal("K3", tree.IndustrySegments[1].MainCategories[1].SubCategories[1].CategoryId);
    }

    [Fact]
    public async Task SortedTrees_MoveTheChosenNodesFirst_AndRefuseUnknownIds()
    {
        // Choosing Dünger moves its branch, its main category and Dünger itself to the front,
        // while everything else stays sorted by name.
        Assert.Equal(["Forst[Kosten(Dünger,Benzin),Erlöse(Holz)]", "Ackerbau[Erlöse(Gerste,Weizen)]"],
            Shape(await _categories.GetCategoryTreeSortedBySubCategoryIdSearch(_fertiliser)));
        // Choosing a link moves Forst and Kosten first but leaves the subcategories sorted by
        // name.
        Assert.Equal(["Forst[Kosten(Benzin,Dünger),Erlöse(Holz)]", "Ackerbau[Erlöse(Gerste,Weizen)]"],
            Shape(await _categories.GetCategoryTreeSortedByMainCategoryIdSearch(_forestCosts)));
        Assert.Equal(["Forst[Erlöse(Holz),Kosten(Benzin,Dünger)]", "Ackerbau[Erlöse(Gerste,Weizen)]"],
            Shape(await _categories.GetCategoryTreeSortedByIndustrySegmentIdSearch(_forest)));

        // Each sorted variant throws exactly Exception for an id that matches no row.
        await Assert.ThrowsAsync<Exception>(() => _categories.GetCategoryTreeSortedBySubCategoryIdSearch(999));
        await Assert.ThrowsAsync<Exception>(() => _categories.GetCategoryTreeSortedByMainCategoryIdSearch(999));
        await Assert.ThrowsAsync<Exception>(() => _categories.GetCategoryTreeSortedByIndustrySegmentIdSearch(999));
    }

    [Fact]
    public async Task SortedTrees_ForAMainCategorySharedByTwoBranches_FollowTheLinksBranch()
    {
        Assert.Equal(["Ackerbau[Erlöse(Weizen,Gerste)]", "Forst[Erlöse(Holz),Kosten(Benzin,Dünger)]"],
            Shape(await _categories.GetCategoryTreeSortedBySubCategoryIdSearch(_wheat)));
        // _forestRevenue is Forst's link to Erlöse, so Forst comes first even though Erlöse is
        // also under Ackerbau.
        Assert.Equal(["Forst[Erlöse(Holz),Kosten(Benzin,Dünger)]", "Ackerbau[Erlöse(Gerste,Weizen)]"],
            Shape(await _categories.GetCategoryTreeSortedByMainCategoryIdSearch(_forestRevenue)));
    }

    [Fact]
    public async Task Lookups_ReturnBranchesMainAndSubcategories()
    {
        Assert.Equal([("Ackerbau", 10), ("Forst", 20)], (await _categories.GetIndustrySegments()).Select(i => (i.IndustrySegmentName, i.BzId)));
        Assert.Equal("Forst", (await _categories.GetIndustrySegmentById(_forest)).IndustrySegmentName);
        // This lookup takes a main-category id; Kosten is linked only to Forst, so the answer is
        // unique.
        Assert.Equal(_forest, (await _categories.GetIndustrySegmentByMainCategoryId(_costs)).Id);
        // A main category shared by two branches names no single branch.
        await Assert.ThrowsAsync<Exception>(() => _categories.GetIndustrySegmentByMainCategoryId(_revenue));

        // One entry is returned per link, three in all, and they are sorted here because their
        // order is not asserted.
        Assert.Equal([_fieldRevenue, _forestRevenue, _forestCosts], (await _categories.GetAllMainCategories()).Select(m => m.BhId).Order());
        Assert.Equal([("Erlöse", _forestRevenue), ("Kosten", _forestCosts)], (await _categories.GetMainCategories("Forst")).Select(m => (m.MainCategoryName, m.BhId)));
        // Looked up by link id, the result's Id is the main-category row id, _costs.
        Assert.Equal(("Kosten", _costs), ((await _categories.GetMainCategoryByBhId(_forestCosts)).MainCategoryName, (await _categories.GetMainCategoryByBhId(_forestCosts)).Id));
        Assert.Equal(_fieldRevenue, (await _categories.GetMainCategoryBySubCategoryId(_wheat)).BhId);

        Assert.Equal([("Benzin", "K5"), ("Dünger", "K3"), ("Gerste", "K2"), ("Holz", "K4"), ("Weizen", "K1")], (await _categories.GetAllSubCategories()).Select(s => (s.SubCategoryName, s.CategoryId)));
        Assert.Equal([("Benzin", "K5"), ("Dünger", "K3")], (await _categories.GetSubCategories("Forst", "Kosten")).Select(s => (s.SubCategoryName, s.CategoryId)));
        Assert.Equal(("Weizen", "K1"), ((await _categories.GetSubCategoryById(_wheat)).SubCategoryName, (await _categories.GetSubCategoryById(_wheat)).CategoryId));
        await Assert.ThrowsAsync<Exception>(() => _categories.GetSubCategoryById(999));
    }

    [Fact]
    public async Task CategoriesToFields_CreatesMissingFieldsOnce_WithASuffixForTakenNames()
    {
        // These two fields exist beforehand: a field named like the Ackerbau branch, and a
        // type-two field already tied to Holz's subcategory row.
        await _fields.CreateFieldTypeOne("Ackerbau", "", "", false, 1);
        await _fields.CreateFieldTypeTwo("Forst Holz", "", "", false, Rows<int>("SELECT ID FROM unterkategorien WHERE unterkategorie = 'Holz'")[0]);

        var created = await _categories.CategoriesToFields();

        // 2 type-4 fields for the branches, 3 type-3 for the links and 4 type-2 for the
        // subcategories, since Holz already has one.
        Assert.Equal(2, created.Count(f => f.Id_tbl_fieldTypes == 4));
        Assert.Equal(3, created.Count(f => f.Id_tbl_fieldTypes == 3));
        Assert.Equal(4, created.Count(f => f.Id_tbl_fieldTypes == 2));
        // The taken name Ackerbau gets an underscore and 14 digits appended.
        Assert.Matches("^Ackerbau_[0-9]{14}$", created.First(f => f.Id_tbl_fieldTypes == 4).Name);
        Assert.Contains("Forst Kosten", created.Select(f => f.Name));
        Assert.Contains("Forst Dünger", created.Select(f => f.Name));
        // Type-3 fields are named from the branch and main category and point at their link row.
        Assert.Equal(_forestCosts, (await _fields.GetAllFieldTypeThree()).Single(f => f.Name == "Forst Kosten").Id_betriebszweige_hauptkategorien);

        // A second run finds every category covered and creates nothing, leaving 2 existing plus 9
        // created fields.
        Assert.Empty(await _categories.CategoriesToFields());
        Assert.Equal(11, (await _fields.GetFields()).Count);
    }
}
