/*
 * Three choices: add a prefix, add a suffix, or neither.
 */
namespace TortaliaSoftware.NetCodeGenerator.Logic.Models
{
    public enum ControlNameOption
    {
        AddPrefix,
        AddSuffix,
        NoPrefixOrSuffix
    }
}
