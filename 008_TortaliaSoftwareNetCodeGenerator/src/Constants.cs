/*
 * Shared fixed names: the fallback entity name, the templates directory name and the generation
 * input file name.
 */
namespace TortaliaSoftware.NetCodeGenerator.Logic
{
    public static class Constants
    {

        public const string DefaultEntityName = "Unknown";

        public const string TemplatesDirectoryName = "NET-Code-Generator-Templates";
        public const string GenerationInputFileName = "GenerationInput.json";
    }
}
