/*
 * Describes one discovered DataFlex Reports executable and its folder; its text form is Name only.
 */
namespace DataFlexOpener.Models;

public class DataFlexReports
{
    public string Name { get; set; } = "";
    public string ExecutablePath { get; set; } = "";
    public string InstallPath { get; set; } = "";
    public string RegistryKeyName { get; set; } = "";

    public override string ToString() => Name;
}
