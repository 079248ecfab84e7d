/*
 * A named workspace folder path; its text form is Name.
 */
namespace DataFlexOpener.Models;

public class Workspace
{
    public string Name { get; set; } = "";
    public string Path { get; set; } = "";

    public override string ToString() => Name;
}
