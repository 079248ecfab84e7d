using DataFlexOpener.Models;

namespace DataFlexOpener.ViewModels;

/// <summary>
/// One row of the settings window's Reports list; IsHidden is bound to its hide check box.
/// </summary>
public class ReportsVisibility(DataFlexReports reports, bool isHidden)
{
    public DataFlexReports Reports { get; } = reports;
    public bool IsHidden { get; set; } = isHidden;
}
