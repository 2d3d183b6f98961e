/*
 * Reads a three-level hierarchy from the database and builds a CategoryTreeModel from it. The top
 * level is betriebszweige, the middle level is main categories reached through
 * betriebszweige_hauptkategorien link rows, and the bottom level is subcategories hanging off
 * those link rows. Three search methods build the full tree and then move the selected nodes to
 * the front of their lists. CategoriesToFields walks the same tree inside one transaction on the
 * shared SqlDataAccess and asks IFieldFunctions to create a field for each node that has none.
 * Every query method prints exceptions to the console and rethrows them.
 */
using Dapper;
using DataAccess.Category.Model;
using DataAccess.Fields;
using DataAccess.Fields.Model;
using Microsoft.Extensions.Configuration;

namespace DataAccess.Category.Classes;

public class CategoryFunctions : ICategoryFunctions
{
    /// <summary>
    /// Shared by all queries; CategoriesToFields also begins, commits and rolls back a transaction
    /// on it.
    /// </summary>
    private readonly SqlDataAccess _db;
    /// <summary>
    /// Used only by CategoriesToFields, to read existing fields, check names and create new ones.
    /// </summary>
    private readonly IFieldFunctions _fieldFunctions;

    public CategoryFunctions(SqlDataAccess db, IFieldFunctions fieldFunctions)
    {
        _db = db;
        _fieldFunctions = fieldFunctions;
    }

    /// <summary>
    /// Builds the tree with one query for the segments, one per segment for its main categories and
    /// one per main category for its subcategories. Example: 3 segments with 10 main categories in
    /// all take 1 + 3 + 10 = 14 queries. Children are looked up by segment and main category name,
    /// not by id, so these names must match the stored values.
    /// </summary>
    public async Task<CategoryTreeModel> GetFullCategoryTree()
    {
        try
        {
            // Segments come back ordered by name, so the top level of the tree is alphabetical.
            // The aliases rename the columns to IndustrySegmentName, BzId and Id.
            string sql = "SELECT b.Betriebszweig as IndustrySegmentName, b.BZ_ID as BzId, b.ID as Id FROM betriebszweige AS b order by IndustrySegmentName";

            var industrySegments =
                await _db.LoadData<IndustrySegment, dynamic>(sql, new { });

            var categoryTree = new CategoryTreeModel();

            foreach (var industrySegment in industrySegments)
            {
                var industrySegmentTreeModel = new IndustrySegmentTreeModel()
                {
                    Id = industrySegment.Id,
                    BzId = industrySegment.BzId,
                    IndustrySegmentName = industrySegment.IndustrySegmentName
                };

                var mainCategories = await GetMainCategories(industrySegment.IndustrySegmentName);

                foreach (var mainCategory in mainCategories)
                {
                    var mainCategoryTreeModel = new MainCategoryTreeModel()
                    {
                        Id = mainCategory.Id,
                        BhId = mainCategory.BhId,
                        HkId = mainCategory.HkId,
                        MainCategoryName = mainCategory.MainCategoryName
                    };

                    var subCategories = await GetSubCategories(industrySegment.IndustrySegmentName,
                        mainCategory.MainCategoryName);

                    // Copies each SubCategory into a tree node and assigns the finished list to
                    // the node, keeping the query's name order.
                    mainCategoryTreeModel.SubCategories = subCategories.Select(s => new SubCategoryTreeModel()
                    {
                        Id = s.Id,
                        SubCategoryName = s.SubCategoryName,
                        CategoryId = s.CategoryId
                    }).ToList();

                    industrySegmentTreeModel.MainCategories.Add(mainCategoryTreeModel);
                }

                categoryTree.IndustrySegments.Add(industrySegmentTreeModel);
            }

            return categoryTree;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Returns the full tree with the path to one subcategory moved to the front: its segment
    /// first, then its main category within that segment, then the subcategory within that main
    /// category. Example: for a subcategory under link row BhId 7, the first segment holding a main
    /// category with BhId 7 moves to index 0. Both lookups throw if the id does not match exactly
    /// one row, and that exception propagates.
    /// </summary>
    public async Task<CategoryTreeModel> GetCategoryTreeSortedBySubCategoryIdSearch(int subCategoryId)
    {
        try
        {
            var tree = await GetFullCategoryTree();
            // Throws unless exactly one subcategory with this id survives the joins.
            var subCategory = await GetSubCategoryById(subCategoryId);
            // Supplies the BhId that locates both the segment and the main category in the tree.
            var mainCategory = await GetMainCategoryBySubCategoryId(subCategoryId);

            // The branch and the main category are the ones holding the link BhId; the
            // subcategory is matched by Id. If a node is not in the tree, moving stops at that
            // level and the tree is returned with the levels above it already reordered.
            var topItemIndustrySegment = tree.IndustrySegments.FirstOrDefault(iSTree => iSTree.MainCategories.Any(mc => mc.BhId == mainCategory.BhId));
            if (topItemIndustrySegment != null)
            {
                // Removing the node and inserting it at index 0 brings it to the front and leaves
                // the other nodes in their alphabetical order.
                tree.IndustrySegments.Remove(topItemIndustrySegment);
                tree.IndustrySegments.Insert(0, topItemIndustrySegment);

                var topItemMainCategory =
                    topItemIndustrySegment.MainCategories.FirstOrDefault(mc => mc.BhId == mainCategory.BhId);

                if (topItemMainCategory != null)
                {
                    topItemIndustrySegment.MainCategories.Remove(topItemMainCategory);
                    topItemIndustrySegment.MainCategories.Insert(0, topItemMainCategory);

                    var topItemSubCategory =
                        topItemMainCategory.SubCategories.FirstOrDefault(sc => sc.Id == subCategory.Id);

                    if (topItemSubCategory != null)
                    {
                        topItemMainCategory.SubCategories.Remove(topItemSubCategory);
                        topItemMainCategory.SubCategories.Insert(0, topItemSubCategory);
                    }
                }
            }

            return tree;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Reorders the tree like the subcategory search, but only two levels deep. The parameter is a
    /// link row id, not a hauptkategorien ID.
    /// </summary>
    public async Task<CategoryTreeModel> GetCategoryTreeSortedByMainCategoryIdSearch(int bhId)
    {
        try
        {
            var tree = await GetFullCategoryTree();
            // Throws unless exactly one link row has this id. The result's BhId equals bhId, so
            // this call mainly checks that the id exists.
            var mainCategory = await GetMainCategoryByBhId(bhId);

            var topItemIndustrySegment = tree.IndustrySegments.FirstOrDefault(iSTree => iSTree.MainCategories.Any(mc => mc.BhId == mainCategory.BhId));
            if (topItemIndustrySegment != null)
            {
                tree.IndustrySegments.Remove(topItemIndustrySegment);
                tree.IndustrySegments.Insert(0, topItemIndustrySegment);

                var topItemMainCategory =
                    topItemIndustrySegment.MainCategories.FirstOrDefault(mc => mc.BhId == mainCategory.BhId);

                if (topItemMainCategory != null)
                {
                    topItemIndustrySegment.MainCategories.Remove(topItemMainCategory);
                    topItemIndustrySegment.MainCategories.Insert(0, topItemMainCategory);
                }
            }

            return tree;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Moves only the segment with this ID to the front; its main categories and subcategories keep
    /// their name order.
    /// </summary>
    public async Task<CategoryTreeModel> GetCategoryTreeSortedByIndustrySegmentIdSearch(int id)
    {
        try
        {
            var tree = await GetFullCategoryTree();
            // Throws unless exactly one segment has this id. The tree reads the same table without
            // a filter, so a segment found here is in the tree unless the table changed between
            // the two reads.
            var selectedIndustrySegment = await GetIndustrySegmentById(id);

            var topItemIndustrySegment = tree.IndustrySegments.FirstOrDefault(iSTree => iSTree.Id == selectedIndustrySegment.Id);
            if (topItemIndustrySegment != null)
            {
                tree.IndustrySegments.Remove(topItemIndustrySegment);
                tree.IndustrySegments.Insert(0, topItemIndustrySegment);
            }

            return tree;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Creates the missing fields for the whole tree inside one transaction. A segment gets a
    /// type-four field if none matches its Id on Id_betriebszweige. A link row gets a type-three
    /// field if none matches its BhId on Id_betriebszweige_hauptkategorien. A subcategory gets a
    /// type-two field if none matches its Id on Id_unterkategorien. Only the newly created fields
    /// are returned, so a tree that already has every field yields an empty list. Any exception
    /// rolls back the transaction and is rethrown.
    /// </summary>
    public async Task<List<FieldModel>> CategoriesToFields()
    {
        // Called before the try, so an exception raised here skips the rollback handler.
        _db.BeginTransaction();

        try
        {
            var createdFields = new List<FieldModel>();

            // Existing fields are read once, before any are created. Fields created during this
            // run are not added to these lists, so the checks below only see the fields that
            // existed at the start.
            var listOfTypeFourFields = await _fieldFunctions.GetAllFieldTypeFour();
            var listOfTypeThreeFields = await _fieldFunctions.GetAllFieldTypeThree();
            var listOfTypeTwoFields = await _fieldFunctions.GetAllFieldTypeTwo();
            var tree = await GetFullCategoryTree();

            foreach (var industrySegment in tree.IndustrySegments)
            {
                if (!listOfTypeFourFields.Any(field => field.Id_betriebszweige.Equals(industrySegment.Id)))
                {
                    // If the trimmed name is already used, the code appends an underscore and the
                    // current local time as yyyyMMddHHmmss (14 digits). The suffixed name is not
                    // checked again.
                    var fieldName = industrySegment.IndustrySegmentName.Trim();
                    if(await _fieldFunctions.CheckIfFieldNameIsUsed(fieldName))
                        fieldName += "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    
                    // The literal arguments "", "Gesamt" and false are the same for all three
                    // field types; the last argument links the field to the segment Id.
                    var fieldTypeFour =
                        await _fieldFunctions.CreateFieldTypeFour(fieldName, "", "Gesamt", false,
                            industrySegment.Id);
                    Console.WriteLine("Feld erstellt für Betriebszweig => Id:" + fieldTypeFour.Id + ", Name:" +
                                      fieldTypeFour.Name);
                    createdFields.Add(fieldTypeFour);
                }

                foreach (var mainCategory in industrySegment.MainCategories)
                {
                    if (!listOfTypeThreeFields.Any(field =>
                            field.Id_betriebszweige_hauptkategorien.Equals(mainCategory.BhId)))
                    {
                        // Joins the trimmed segment name and the trimmed main category name with
                        // one space; for example "A" and " B " give "A B".
                        var fieldName = industrySegment.IndustrySegmentName.Trim() + " " + mainCategory.MainCategoryName.Trim();
                        if(await _fieldFunctions.CheckIfFieldNameIsUsed(fieldName))
                            fieldName += "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                        
                        var fieldTypeThree =
                            await _fieldFunctions.CreateFieldTypeThree(
                                fieldName.Trim(),
                                "", "Gesamt", false,
                                mainCategory.BhId);
                        Console.WriteLine("Feld erstellt für Hauptkategorie => Id:" + fieldTypeThree.Id + ", Name:" +
                                          fieldTypeThree.Name);
                        createdFields.Add(fieldTypeThree);
                    }

                    foreach (var subcategory in mainCategory.SubCategories)
                    {
                        if (!listOfTypeTwoFields.Any(field => field.Id_unterkategorien.Equals(subcategory.Id)))
                        {
                            // Subcategory fields are named after the segment and the subcategory;
                            // the main category name is left out.
                            var fieldName = industrySegment.IndustrySegmentName.Trim() + " " + subcategory.SubCategoryName.Trim();
                            if (await _fieldFunctions.CheckIfFieldNameIsUsed(fieldName))
                            {
                                fieldName += "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                            }

                            Console.WriteLine("Erstellt jetzt \"" + fieldName + "\" subcategoryID = " +
                                              subcategory.Id);
                            var fieldTypeTwo = await _fieldFunctions.CreateFieldTypeTwo(fieldName, "",
                                "Gesamt", false, subcategory.Id);
                            Console.WriteLine("Feld erstellt für Unterkategorie => Id:" + fieldTypeTwo.Id +
                                              ", Name:" + fieldTypeTwo.Name);
                            createdFields.Add(fieldTypeTwo);
                        }
                    }
                }
            }

            // Commits only after every node has been processed, so the list is returned only after
            // a successful commit.
            _db.Commit();

            return createdFields;
        }
        catch (Exception e)
        {
            // Rolls back before printing and rethrowing, so the caller gets the original
            // exception.
            _db.Rollback();
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Runs the same query as the first step of GetFullCategoryTree: all segments ordered by name,
    /// without children.
    /// </summary>
    public async Task<List<IndustrySegment>> GetIndustrySegments()
    {
        try
        {
            string sql = "SELECT b.Betriebszweig as IndustrySegmentName, b.BZ_ID as BzId, b.ID as Id FROM betriebszweige AS b order by IndustrySegmentName";

            var industrySegments =
                await _db.LoadData<IndustrySegment, dynamic>(sql, new { });

            return industrySegments;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Finds the segment for a hauptkategorien ID through the link table. It throws when the main
    /// category is linked to no segment or to more than one, so it suits only main categories used
    /// by exactly one segment.
    /// </summary>
    public async Task<IndustrySegment> GetIndustrySegmentByMainCategoryId(int mainCategoryId)
    {
        try
        {
            string sql = @"SELECT b.Betriebszweig as IndustrySegmentName, b.BZ_ID as BzId, b.ID as Id 
FROM betriebszweige AS b 
JOIN betriebszweige_hauptkategorien AS bh ON b.ID = bh.id_betriebszweige 
JOIN hauptkategorien AS h ON bh.id_hauptkategorien = h.ID 
WHERE h.ID = @mainCategoryId 
ORDER BY IndustrySegmentName;";

            var industrySegments =
                await _db.LoadData<IndustrySegment, dynamic>(sql, new { mainCategoryId });

            // This exception is caught by the method's own handler, printed and rethrown, as are
            // the count checks in the other single-row lookups.
            if (industrySegments.Count != 1)
                throw new Exception("Der Betriebszweig konnte nicht anhand der Hauptkategorie ID " + mainCategoryId +
                                    " ermittelt werden.");

            return industrySegments.First();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    public async Task<IndustrySegment> GetIndustrySegmentById(int id)
    {
        try
        {
            string sql = @"SELECT b.Betriebszweig as IndustrySegmentName, b.BZ_ID as BzId, b.ID as Id 
FROM betriebszweige AS b where b.ID = @id order by IndustrySegmentName";

            var industrySegments =
                await _db.LoadData<IndustrySegment, dynamic>(sql, new { id });

            if (industrySegments.Count != 1)
                throw new Exception("Der Betriebszweig konnte nicht anhand der ID " + id +
                                    " ermittelt werden.");

            return industrySegments.First();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Returns one row per link row, not per main category. A main category linked to two segments
    /// appears twice, with a different BhId each time.
    /// </summary>
    public async Task<List<MainCategory>> GetAllMainCategories()
    {
        try
        {
            string sql =
                @"SELECT h.hauptkategorie AS MainCategoryName, h.HK_ID as HkId, h.ID as Id, bh.ID as BhId 
FROM hauptkategorien AS h 
JOIN betriebszweige_hauptkategorien AS bh ON h.ID = bh.id_hauptkategorien 
JOIN betriebszweige AS b ON bh.id_betriebszweige = b.ID 
order by MainCategoryName";

            var mainCategories =
                await _db.LoadData<MainCategory, dynamic>(sql, new { });

            return mainCategories;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Filters by segment name, and BhId in each row identifies the link row that GetSubCategories
    /// and the search methods rely on.
    /// </summary>
    public async Task<List<MainCategory>> GetMainCategories(string industrySegmentName)
    {
        try
        {
            string sql =
                @"SELECT h.hauptkategorie AS MainCategoryName, h.HK_ID as HkId, h.ID as Id, bh.ID as BhId 
FROM hauptkategorien AS h 
JOIN betriebszweige_hauptkategorien AS bh ON h.ID = bh.id_hauptkategorien 
JOIN betriebszweige AS b ON bh.id_betriebszweige = b.ID 
WHERE b.Betriebszweig = @industrySegmentName 
order by MainCategoryName";

            var mainCategories =
                await _db.LoadData<MainCategory, dynamic>(sql, new { industrySegmentName });

            return mainCategories;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    public async Task<MainCategory> GetMainCategoryByBhId(int bhId)
    {
        try
        {
            string sql = @"SELECT h.hauptkategorie AS MainCategoryName, h.HK_ID as HkId, h.ID as Id, bh.ID as BhId 
FROM hauptkategorien AS h 
JOIN betriebszweige_hauptkategorien AS bh ON h.ID = bh.id_hauptkategorien 
WHERE bh.ID = @bhId 
order by MainCategoryName;";

            var mainCategories =
                await _db.LoadData<MainCategory, dynamic>(sql, new { bhId });

            if (mainCategories.Count != 1)
                throw new Exception("Die Hauptkategorie konnte nicht anhand der ID " + bhId +
                                    " ermittelt werden.");

            return mainCategories.First();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Follows the subcategory's link row to its main category. The returned BhId is that link row
    /// id, which the subcategory search uses to find the segment and the main category in the tree.
    /// </summary>
    public async Task<MainCategory> GetMainCategoryBySubCategoryId(int subCategoryId)
    {
        try
        {
            string sql = @"SELECT h.hauptkategorie AS MainCategoryName, h.HK_ID as HkId, h.ID as Id, bh.ID as BhId 
FROM unterkategorien AS u 
JOIN betriebszweige_hauptkategorien AS bh ON u.id_betriebszweige_hauptkategorien = bh.ID 
JOIN hauptkategorien AS h ON bh.id_hauptkategorien = h.ID 
JOIN betriebszweige AS b ON bh.id_betriebszweige = b.ID 
WHERE u.ID = @subCategoryId 
order by MainCategoryName;";

            var mainCategories =
                await _db.LoadData<MainCategory, dynamic>(sql, new { subCategoryId });

            if (mainCategories.Count != 1)
                throw new Exception("Die Hauptkategorie konnte nicht anhand der Unterkategorie ID " + subCategoryId +
                                    " ermittelt werden.");

            return mainCategories.First();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Inner joins keep only subcategories whose link row, segment and main category all exist, so
    /// a subcategory with a broken link is left out.
    /// </summary>
    public async Task<List<SubCategory>> GetAllSubCategories()
    {
        try
        {
            string sql =
                @"SELECT u.unterkategorie as SubCategoryName, u.ID, u.kategorie_ID as CategoryId 
FROM unterkategorien AS u 
JOIN betriebszweige_hauptkategorien AS bh ON u.id_betriebszweige_hauptkategorien = bh.ID 
JOIN betriebszweige AS b ON bh.id_betriebszweige = b.ID 
JOIN hauptkategorien AS h ON bh.id_hauptkategorien = h.ID 
order by UNTERKATEGORIE";

            var subCategories =
                await _db.LoadData<SubCategory, dynamic>(sql, new { });

            return subCategories;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Both names must match the stored values exactly; the result holds the subcategories of every
    /// link row that pairs such a segment with such a main category.
    /// </summary>
    public async Task<List<SubCategory>> GetSubCategories(string industrySegmentName, string mainCategoryName)
    {
        try
        {
            string sql =
                @"SELECT u.unterkategorie as SubCategoryName, u.ID, u.kategorie_ID as CategoryId 
FROM unterkategorien AS u 
JOIN betriebszweige_hauptkategorien AS bh ON u.id_betriebszweige_hauptkategorien = bh.ID 
JOIN betriebszweige AS b ON bh.id_betriebszweige = b.ID 
JOIN hauptkategorien AS h ON bh.id_hauptkategorien = h.ID 
WHERE b.Betriebszweig = @industrySegmentName AND h.hauptkategorie = @mainCategoryName 
order by UNTERKATEGORIE";


            var subCategories =
                await _db.LoadData<SubCategory, dynamic>(sql,
                    new { industrySegmentName, mainCategoryName });

            return subCategories;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    public async Task<SubCategory> GetSubCategoryById(int id)
    {
        try
        {
            string sql =
                @"SELECT u.unterkategorie as SubCategoryName, u.ID, u.kategorie_ID as CategoryId 
FROM unterkategorien AS u 
JOIN betriebszweige_hauptkategorien AS bh ON u.id_betriebszweige_hauptkategorien = bh.ID 
JOIN betriebszweige AS b ON bh.id_betriebszweige = b.ID 
JOIN hauptkategorien AS h ON bh.id_hauptkategorien = h.ID 
WHERE u.ID = @id 
order by UNTERKATEGORIE";

            var subCategories =
                await _db.LoadData<SubCategory, dynamic>(sql, new { id });

            if(subCategories.Count != 1) throw new Exception("Unterkategorie mit der ID " + id + " wurde nicht gefunden.");

            return subCategories.First();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }
}
