/*
 * Describes one DataFlex version: key, install folder and executable; its text form is Name.
 */
namespace DataFlexOpener.Models;

public class DataFlexVersion
{
    public string Name { get; set; } = "";
    public string VersionKey { get; set; } = "";
    public string InstallPath { get; set; } = "";
    public string ExecutablePath { get; set; } = "";

    public override string ToString() => Name;
}
