using System.Buffers.Binary;
using System.IO;

namespace DataFlexOpener.Services;

/// <summary>
/// Reads the file version of a .DR report: its first four bytes, an unsigned little-endian number.
/// </summary>
public static class DrFileVersionService
{
    /// <summary>
    /// Returns null for a file shorter than four bytes.
    /// </summary>
    public static uint? ReadVersion(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        var header = new byte[4];
        if (stream.ReadAtLeast(header, header.Length, throwOnEndOfStream: false) < header.Length)
            return null;
        return BinaryPrimitives.ReadUInt32LittleEndian(header);
    }
}
