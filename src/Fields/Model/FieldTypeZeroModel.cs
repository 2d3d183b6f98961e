/*
 * Data shapes for a field model that carries a config object and a list of child fields, each
 * child paired with an operator string.
 */
using System.Collections.Generic;

namespace DataAccess.Fields.Model
{
    public class FieldTypeZeroModel : FieldModel
    {
        public FieldsTypeZeroConfigModel TypeZeroConfig { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add children without creating
        /// the list first.
        /// </summary>
        public List<TypeZeroChild> Childs { get; set; } = new();
    }
    public class TypeZeroChild
    {
        public string Operator { get; set; }
        public FieldModel Field { get; set; } = new();
    }

    public class ChildModel : FieldModel
    {
        public string Operator { get; set; }
    }

}
