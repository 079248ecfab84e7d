// Stand-in for Windows' registry: an in-memory tree of keys and values, one per process, with only
// the members DataFlexOpener calls, under the framework's names and signatures.
namespace Microsoft.Win32;

public static class Registry
{
    public static readonly RegistryKey CurrentUser = new();
    public static readonly RegistryKey LocalMachine = new();
    public static readonly RegistryKey ClassesRoot = new();
}

public sealed class RegistryKey : MarshalByRefObject, IDisposable
{
    private readonly Dictionary<string, RegistryKey> _subKeys = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, object> _values = new(StringComparer.OrdinalIgnoreCase);

    internal RegistryKey() { }

    public RegistryKey? OpenSubKey(string name) => Find(name, create: false);

    public RegistryKey CreateSubKey(string subkey) => Find(subkey, create: true)!;

    public string[] GetSubKeyNames() => [.. _subKeys.Keys];

    // "" and null both name the key's default value.
    public object? GetValue(string? name) => _values.GetValueOrDefault(name ?? "");

    public void SetValue(string? name, object value) => _values[name ?? ""] = value;

    public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey)
    {
        var separator = subkey.LastIndexOf('\\');
        var parent = separator < 0 ? this : Find(subkey[..separator], create: false);
        if (parent?._subKeys.Remove(subkey[(separator + 1)..]) != true && throwOnMissingSubKey)
            throw new ArgumentException("The subkey does not exist.", nameof(subkey));
    }

    /// <summary>
    /// Does nothing in this stub, so a key stays usable after disposal. A real RegistryKey closes
    /// its handle on Dispose, and later calls on it throw ObjectDisposedException.
    /// </summary>
    public void Dispose() { }

    private RegistryKey? Find(string path, bool create)
    {
        var key = this;
        foreach (var part in path.Split('\\', StringSplitOptions.RemoveEmptyEntries))
        {
            if (!key._subKeys.TryGetValue(part, out var next))
            {
                if (!create) return null;
                key._subKeys[part] = next = new RegistryKey();
            }
            key = next;
        }
        return key;
    }
}
