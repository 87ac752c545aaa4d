/*
 * GetTemplate turns a TemplateName into a full HTML page by looking up that name's colour array
 * and substituting its entries into the one static layout. The colour table and layout are
 * read-only statics that no method changes, so every call builds a fresh string and concurrent
 * calls share nothing mutable. An unknown name fails with HtmlReportsException rather than
 * returning partial text, and only the compact template changes sizes as well as colours.
 */
using System.Collections.Generic;

namespace KellermanSoftware.HTMLReports
{
    /// <summary>
    /// The built-in templates: one page layout holding every tag TemplateSettings reads, coloured
    /// for each TemplateName
    /// </summary>
    public static class TemplateFactory
    {
        /// <summary>
        /// Colours of each template: page, text, heading, header row, header text, alternate row,
        /// group row, links, lines
        /// </summary>
        private static readonly Dictionary<TemplateName, string[]> _colors = new Dictionary<TemplateName, string[]>
        {
            { TemplateName.BlackAndBlue, new[] { "#ffffff", "#000000", "#1f3f8f", "#000000", "#ffffff", "#dde6fa", "#9db3ea", "#1f3f8f", "#1f3f8f" } },
            { TemplateName.BlackAndWhite, new[] { "#ffffff", "#000000", "#000000", "#000000", "#ffffff", "#eeeeee", "#cccccc", "#000000", "#000000" } },
            { TemplateName.BlackAndWhiteCompact, new[] { "#ffffff", "#000000", "#000000", "#000000", "#ffffff", "#f2f2f2", "#d0d0d0", "#000000", "#000000" } },
            { TemplateName.BlueSteel, new[] { "#f4f6f8", "#22303c", "#46627f", "#46627f", "#ffffff", "#dfe6ed", "#b0c0d0", "#2a4a6a", "#8da2b8" } },
            { TemplateName.Dark, new[] { "#222222", "#e0e0e0", "#ffffff", "#000000", "#ffffff", "#333333", "#444444", "#8ab4f8", "#555555" } },
            { TemplateName.Dazzler, new[] { "#fff8fc", "#2b0030", "#c2185b", "#6a1b9a", "#ffffff", "#fce4ec", "#f8bbd0", "#c2185b", "#ce93d8" } },
            { TemplateName.Forrest, new[] { "#f5faf2", "#1b2e12", "#2e5e1e", "#2e5e1e", "#ffffff", "#e1efd8", "#b5d3a2", "#2e5e1e", "#7fa66a" } },
            { TemplateName.GoldAndBrown, new[] { "#fffaf0", "#3e2723", "#6d4c41", "#6d4c41", "#ffd54f", "#fff3d6", "#e8c98a", "#6d4c41", "#bfa16a" } },
            { TemplateName.GreenMachine, new[] { "#ffffff", "#0b2e13", "#00873c", "#00873c", "#ffffff", "#ddf5e5", "#a5e1bd", "#00662d", "#5cb882" } },
            { TemplateName.GreyCouncil, new[] { "#fafafa", "#303030", "#505050", "#606060", "#ffffff", "#ececec", "#c8c8c8", "#404040", "#a0a0a0" } },
            { TemplateName.InTheNavy, new[] { "#ffffff", "#0a1a33", "#001f5b", "#001f5b", "#ffffff", "#e2e8f4", "#b3c2e0", "#001f5b", "#6b7fa8" } },
            { TemplateName.ItCameFromTheDesert, new[] { "#fdf6e3", "#4a3520", "#a0522d", "#c2915e", "#ffffff", "#f5e6c8", "#e3c89a", "#8b4513", "#c8a878" } },
            { TemplateName.LemonLimeSoda, new[] { "#fffff0", "#2f3a00", "#6b8e00", "#9acd32", "#1f2600", "#fafac8", "#e0f0a0", "#4f6b00", "#b8d060" } },
            { TemplateName.MaterialGirl, new[] { "#fafafa", "#212121", "#e91e63", "#3f51b5", "#ffffff", "#e8eaf6", "#c5cae9", "#3f51b5", "#9fa8da" } },
            { TemplateName.Ocean, new[] { "#f0fbff", "#04293a", "#006994", "#006994", "#ffffff", "#d6f1fb", "#9edcf2", "#00557a", "#5fb3d3" } },
            { TemplateName.Orangesicle, new[] { "#fffaf5", "#3a1f00", "#e66a00", "#ff8c1a", "#ffffff", "#fff0e0", "#ffd1a3", "#b35200", "#ffb366" } },
            { TemplateName.OrangeSoda, new[] { "#ffffff", "#331a00", "#cc5200", "#cc5200", "#ffffff", "#ffe8d6", "#ffc199", "#993d00", "#e69966" } },
            { TemplateName.Plum, new[] { "#fbf7fb", "#2e1a2e", "#673367", "#673367", "#ffffff", "#f0e1f0", "#d8b5d8", "#673367", "#a680a6" } },
            { TemplateName.RealTeal, new[] { "#f4fbfb", "#0d2b2b", "#007070", "#007070", "#ffffff", "#d9f0f0", "#a3d9d9", "#005757", "#66b3b3" } },
            { TemplateName.RedAlert, new[] { "#ffffff", "#330000", "#b30000", "#b30000", "#ffffff", "#fbe0e0", "#f2aaaa", "#990000", "#e08080" } },
            { TemplateName.YellowAndBlackAttack, new[] { "#fffde7", "#000000", "#000000", "#000000", "#ffeb3b", "#fff9c4", "#ffeb3b", "#000000", "#c0b000" } },
        };

        /// <summary>
        /// The $NAME$ placeholders are the only variable parts. Some of them occur more than once:
        /// $H1$ colours both the h1 and the table heading, $PAD$ both th and td, and $LINK$ both
        /// sample links. One Replace call therefore sets every use at once. The element ids in the
        /// body must stay as they are, because the report reads its row and heading patterns
        /// through them.
        /// </summary>
        private const string _layout =
@"<!DOCTYPE html>
<html>
<head>
    <meta charset=""utf-8"" />
    <title>HTML Reports</title>
    <style>
        body { font-family: Arial, Helvetica, sans-serif; font-size: $SIZE$; background-color: $PAGE$; color: $TEXT$; }
        h1 { color: $H1$; }
        div.tableHeading { color: $H1$; font-size: 1.2em; font-weight: bold; margin: 12px 0 4px 0; }
        table { border-collapse: collapse; }
        th { background-color: $HEADER$; color: $HEADERTEXT$; padding: $PAD$; text-align: left; }
        td { padding: $PAD$; border-bottom: 1px solid $LINE$; }
        td.alt { background-color: $ALT$; }
        td.group { background-color: $GROUP$; font-weight: bold; }
    </style>
</head>
<body>
    <h1>HTML Reports</h1>
    <div id=""tableHeading"" class=""tableHeading"">
        <span id=""tableHeadingField"">Report Table</span>
    </div>
    <table class=""report"">
        <tr id=""tableHeaderRow"">
            <th>Column</th>
        </tr>
        <tr id=""groupRow"">
            <td class=""group"" colspan=""1"">Group</td>
        </tr>
        <tr id=""normalRow"">
            <td class=""normal""><a style=""color: $LINK$"" href=""https://example.org"">Link</a></td>
        </tr>
        <tr id=""altRow"">
            <td class=""alt""><a style=""color: $LINK$"" href=""https://example.org"">Link</a></td>
        </tr>
    </table>
</body>
</html>
";

        /// <summary>
        /// The HTML text of a built-in template
        /// </summary>
        public static string GetTemplate(TemplateName templateName)
        {
            // The colour array's position decides the role: 0 page, 1 text, 2 heading, 3 header
            // row, 4 header text, 5 alternate row, 6 group row, 7 links, 8 lines. Each array needs
            // all nine entries, or the substitution below throws IndexOutOfRangeException.
            string[] c;
            // TryGetValue is used so that a value outside the table, such as an integer cast to
            // TemplateName, gets this library's own exception rather than a KeyNotFoundException.
            if (!_colors.TryGetValue(templateName, out c))
            {
                // The message carries the enum's ToString. For an undefined cast value, that is
                // the number itself.
                throw new HtmlReportsException("Unknown template " + templateName);
            }

            // Only BlackAndWhiteCompact gets the smaller sizes: 0.8em text and 1px 4px cell
            // padding instead of 1em and 4px 8px. Its colours still come from the table like every
            // other template's.
            bool compact = templateName == TemplateName.BlackAndWhiteCompact;
            // Each String.Replace replaces every occurrence of its placeholder and returns a new
            // string, so the chain fills the layout in one pass per placeholder. $HEADERTEXT$ and
            // $HEADER$ do not overlap, because "$HEADER$" ends in a dollar sign where
            // "$HEADERTEXT$" continues with TEXT, so their order here does not change the result.
            return _layout
                .Replace("$SIZE$", compact ? "0.8em" : "1em")
                .Replace("$PAD$", compact ? "1px 4px" : "4px 8px")
                .Replace("$PAGE$", c[0])
                .Replace("$TEXT$", c[1])
                .Replace("$H1$", c[2])
                .Replace("$HEADERTEXT$", c[4])
                .Replace("$HEADER$", c[3])
                .Replace("$ALT$", c[5])
                .Replace("$GROUP$", c[6])
                .Replace("$LINK$", c[7])
                .Replace("$LINE$", c[8]);
        }
    }
}
