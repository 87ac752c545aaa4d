using System.Collections.Generic;
using System.Linq;

namespace TortaliaSoftware.ManagedConnectionDialog
{
  /// <summary>
  /// A runtime object for holding advanced data values
  /// </summary>
  public class AdvancedData
  {
    /// <summary>
    /// List constructor - forces the type to LIST
    /// </summary>
    /// <param name="valueList"></param>
    /// <param name="data"></param>
    public AdvancedData(IEnumerable<string> valueList, string data)
    {
      // The list is sorted alphabetically and copied, so later changes to the caller's sequence do
      // not affect it; a null sequence throws.
      ValueList = valueList.OrderBy(o => o).ToList();
      Data = data;
      // The starting value doubles as the default so a reset can restore it.
      DefaultValue = data;
      this.AdvancedType = AdvancedType.List;
    }

    /// <summary>
    /// Constructs with an initial value
    /// </summary>
    public AdvancedData(string data)
    {
      // Non-list values keep an empty list rather than null so callers can enumerate it.
      ValueList = new List<string>();
      Data = data;
      DefaultValue = data;

      // Type is inferred from the initial text: yes/no words in any case give Boolean, numeric
      // text gives Int, anything else Text. A null value throws here.
      string d = data.ToLower();
      if (d == "false" || d == "true" || d == "y" || d == "n" || d == "yes" || d == "no")
        this.AdvancedType = AdvancedType.Boolean;
      else if (StringUtil.IsNumeric(data))
        this.AdvancedType = AdvancedType.Int;
      else
        this.AdvancedType = AdvancedType.Text;
    }

    /// <summary>
    /// The type of advanced data
    /// </summary>
    public AdvancedType AdvancedType { set; get; }

    /// <summary>
    /// List of values (Only if List is set)
    /// </summary>
    public List<string> ValueList { set; get; }

    /// <summary>
    /// The current value
    /// </summary>
    public string Data { set; get; }
    
    /// <summary>
    /// The default value
    /// </summary>
    public string DefaultValue { set; get; }
  }
}
