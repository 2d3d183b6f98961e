namespace DataAccess.Fields.Classes.Interfaces;

/// <summary>
/// Marks a strategy for one field type; TypeZeroStrategy implements it.
/// </summary>
public interface IFieldTypeModelStrategy
{
}
