/*
 * Holds a single decimal total, exposed as the property SUM.
 */
namespace DataAccess.Fields.Model;

public class DecimalModel
{
    public decimal SUM { get; set; }
}
