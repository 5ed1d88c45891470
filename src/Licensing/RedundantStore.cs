namespace LocalPDFKit.Licensing;

/// <summary>
/// Keeps copies of a small file as ".&lt;name&gt;" in the LocalPDFKit folder under both
/// LocalApplicationData and ApplicationData.
/// </summary>
internal static class RedundantStore
{
    private static IEnumerable<string> Paths(string name)
    {
        yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LocalPDFKit", "." + name);
        yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LocalPDFKit", "." + name);
    }

    /// <summary>The bytes of each copy that exists and can be read.</summary>
    public static IReadOnlyList<byte[]> ReadAll(string name)
    {
        var copies = new List<byte[]>();
        foreach (string path in Paths(name))
        {
            try
            {
                if (File.Exists(path)) copies.Add(File.ReadAllBytes(path));
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        }
        return copies;
    }

    /// <summary>Writes every copy; a location that cannot be written is skipped.</summary>
    public static void WriteAll(string name, byte[] bytes)
    {
        foreach (string path in Paths(name))
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllBytes(path, bytes);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        }
    }
}
