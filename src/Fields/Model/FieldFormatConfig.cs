/*
 * Display formatting for a field; its defaults are grey text on a white background, no bold,
 * cursive or underline, and index zero.
 */
namespace DataAccess.Fields.Model;

public class FieldFormatConfig
{
    public string Color { get; set; } = "#686868";
    public string BgColor { get; set; } = "#FFFFFF";
    public bool Bold { get; set; } = false;
    public bool Cursive { get; set; } = false;
    public bool Underlined { get; set; } = false;
    public int Index { get; set; } = 0;
}
