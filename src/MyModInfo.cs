/*
 * Fixed identifying strings for the mod: author, display name, version.
 */
namespace GBRTX;

internal static class MyModInfo
{
    public const string Author = "ZenneRel";
    public const string Name = "GB RTX";
    public const string Version = "1.0.0";
}
