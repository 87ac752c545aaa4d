/*
 * Detects joint names such as "John and Mary Smith". SetMarried turns the first conjunction,
 * earlier taken as a company identifier, into the married marker. ParseSpouseName later reads the
 * parts after that marker into the spouse fields of the result. SetMarried must run first, since
 * ParseSpouseName finds the marker only through IsMarried.
 */
namespace KellermanSoftware.NameParser
{
    using System.Linq;

    /// <summary>
    /// Joint names like "John and Mary Smith"
    /// </summary>
    internal sealed class MarriedLogic
    {
        private readonly HonorificLogic _honorificLogic = new HonorificLogic();

        /// <summary>
        /// Set the IsMarried flag if this is a joint name
        /// </summary>
        public void SetMarried(ParserParameters parms)
        {
            // Without any first name or honorific part, conjunctions stay company identifiers.
            if (parms.ParsedNameParts.Any(x => x.IsFirstName || x.IsHonorific))
            {
                for (int x = 0; x < parms.ParsedNameParts.Count; x++)
                {
                    if (parms.ParsedNameParts[x].IsCompanyIdentifier && NameLists.Conjunctions.Contains(parms.ParsedNameParts[x].ToString().ToUpper()))
                    {
                        parms.ParsedNameParts[x].IsCompanyIdentifier = false;
                        parms.ParsedNameParts[x].IsMarried = true;
                        // A trailing conjunction has no next part to check, so only its flags
                        // change.
                        if (x >= parms.ParsedNameParts.Count - 1) break;
                        //Mr and Mrs Smith
                        _honorificLogic.CheckHonorific(parms, parms.ParsedNameParts[x + 1]);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the spouse name if it exists
        /// </summary>
        public void ParseSpouseName(ParserParameters parms)
        {
            ParsedNamePart andPart = parms.ParsedNameParts.FirstOrDefault(part => part.IsMarried);
            if (andPart != null)
            {
                parms.ParseResult.IsMarried = true;

                // An honorific after the marker, as in "Mr and Mrs Smith", decides only the
                // spouse's sex; no spouse first name is taken in that case.
                ParsedNamePart honourificAfterNamePart = parms.ParsedNameParts.Where(x => !x.IsLastNamePrefix).Where(x => x.IsHonorific).Where(x => x.Index > andPart.Index)
                    .FirstOrDefault();

                if (honourificAfterNamePart != null)
                {
                    parms.ParseResult.SpouseIsMale = honourificAfterNamePart.IsMaleName;
                }
                else
                {
                    ParsedNamePart spouseFirstNamePart = parms.ParsedNameParts.Where(x => !x.IsLastNamePrefix).Where(x => x.IsFirstName).Where(x => !x.IsHonorific).Where(x => x.Index > andPart.Index)
                        .FirstOrDefault();

                    if (spouseFirstNamePart != null)
                    {
                        parms.ParseResult.SpouseIsMale = spouseFirstNamePart.IsMaleName;
                        parms.ParseResult.SpouseFirstName = spouseFirstNamePart.ToString();

                        // The middle name is the first later part that is a first name or a single
                        // letter, so "John and Mary K Smith" gives Mary with middle name K when
                        // Mary is flagged as a first name.
                        ParsedNamePart spouseMiddleNamePart = parms.ParsedNameParts.Where(x => x.Index > spouseFirstNamePart.Index).Where(x => x.IsFirstName || x.ToString().Length == 1).FirstOrDefault();
                        if (spouseMiddleNamePart != null)
                        {
                            parms.ParseResult.SpouseMiddleName = spouseMiddleNamePart.ToString();
                        }
                    }
                }
            }
        }
    }
}
