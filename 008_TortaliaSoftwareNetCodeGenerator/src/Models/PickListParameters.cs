/*
 * Options for a pick list: a caption, the string items, whether several may be chosen, and a note.
 */
using System.Collections.Generic;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Models;

public class PickListParameters
{
    public string Caption { get; set; }

    public List<string> List { get; set; }

    public bool MultiSelect { get; set; }

    public string Note { get; set; }
}
