/*
 * Contract for the category hierarchy: full category trees or trees keyed by a subcategory, main
 * category or industry segment id, name-based lists for each level, and a conversion of categories
 * into field models.
 */
using DataAccess.Category.Model;
using DataAccess.Fields;
using DataAccess.Fields.Model;

namespace DataAccess.Category;

public interface ICategoryFunctions
{
    Task<CategoryTreeModel> GetFullCategoryTree();
    Task<CategoryTreeModel> GetCategoryTreeSortedBySubCategoryIdSearch(int subCategoryId);
    Task<CategoryTreeModel> GetCategoryTreeSortedByMainCategoryIdSearch(int bhId);
    Task<CategoryTreeModel> GetCategoryTreeSortedByIndustrySegmentIdSearch(int id);
    Task<List<IndustrySegment>> GetIndustrySegments();
    Task<List<MainCategory>> GetMainCategories(string industrySegmentName);
    Task<List<SubCategory>> GetSubCategories(string industrySegmentName, string mainCategoryName);
    Task<List<FieldModel>> CategoriesToFields();
}
