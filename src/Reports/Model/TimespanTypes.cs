/*
 * Two timespan kinds, variable or fixed, where @ lets the keyword fixed serve as a member name.
 */
namespace DataAccess.Reports.Model;

public enum TimespanTypes
{
    variable,
    @fixed
}
