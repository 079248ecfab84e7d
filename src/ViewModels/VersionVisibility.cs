using DataFlexOpener.Models;

namespace DataFlexOpener.ViewModels;

/// <summary>
/// One row of the settings window's version list; IsHidden is bound to its hide check box.
/// </summary>
public class VersionVisibility(DataFlexVersion version, bool isHidden)
{
    public DataFlexVersion Version { get; } = version;
    public bool IsHidden { get; set; } = isHidden;
}
