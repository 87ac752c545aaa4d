/*
 * Casing styles for file names: Pascal, camel, or lower-case kebab.
 */
namespace TortaliaSoftware.NetCodeGenerator.Logic.Models
{
    public enum FileNameOption
    {
        PascalCase,
        CamelCase,
        KebabLower
    }

}
