/*
 * Models a three-level category tree of industry segments, their main categories and those
 * categories' subcategories. Each tree class extends a flat entity with a child list.
 */
using System.Collections.Generic;

namespace DataAccess.Category.Model
{
    public class CategoryTreeModel
    {
        /// <summary>
        /// Starts as an empty list, so callers can add segments without a null check.
        /// </summary>
        public List<IndustrySegmentTreeModel> IndustrySegments { get; set; } = new List<IndustrySegmentTreeModel>();
    }

    public class IndustrySegmentTreeModel : IndustrySegment
    {
        public List<MainCategoryTreeModel> MainCategories { get; set; } = new List<MainCategoryTreeModel>();
    }

    public class MainCategoryTreeModel : MainCategory
    {
        public List<SubCategoryTreeModel> SubCategories { get; set; } = new List<SubCategoryTreeModel>();
    }

    /// <summary>
    /// Leaf level of the tree, so unlike the other tree classes it adds no child list.
    /// </summary>
    public class SubCategoryTreeModel : SubCategory
    {
    }

    public class IndustrySegment
    {
        public int Id { get; set; }
        public int BzId { get; set; }
        public string IndustrySegmentName { get; set; } = "";
    }

    public class MainCategory
    {
        public int Id { get; set; }
        public int BhId { get; set; }
        public string HkId { get; set; } = "";
        public string MainCategoryName { get; set; } = "";
    }

    public class SubCategory
    {
        public int Id { get; set; }        
        public string SubCategoryName { get; set; } = ""; 
        /// <summary>
        /// Stored as a string, unlike the integer Id above.
        /// </summary>
        public string CategoryId { get; set; } = "";
    }
}
