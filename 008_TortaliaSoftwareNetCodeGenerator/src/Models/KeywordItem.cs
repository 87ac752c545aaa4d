/*
 * Serializable record that pairs a keyword with a type and a length, both held as text.
 */
using System;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Models;

[Serializable]
public class KeywordItem
{
    public string Keyword { get; set; }

    public string Type { get; set; }

    public string Length { get; set; }
}
