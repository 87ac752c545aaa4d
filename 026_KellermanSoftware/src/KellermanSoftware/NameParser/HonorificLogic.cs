namespace KellermanSoftware.NameParser
{
    /// <summary>
    /// Honorifics like Mr, Mrs and Dr
    /// </summary>
    internal sealed class HonorificLogic
    {
        /// <summary>
        /// Determines if someone has an honorific like Mr or Ms and sets the gender if possible
        /// </summary>
        /// <param name="parms">Parse result</param>
        /// <param name="parsedNamePart">Name part</param>
        /// <returns>True if the part is an honorific</returns>
        public bool CheckHonorific(ParserParameters parms, ParsedNamePart parsedNamePart)
        {
            string name = parsedNamePart.ToString().Trim('.').ToUpper();

            //Check for honorific names like Dr for neutral gender
            parsedNamePart.IsHonorific = NameLists.NeutralHonorifics.Contains(name);

            if (parsedNamePart.IsHonorific)
                return true;

            //Check for female honorific names
            parsedNamePart.IsHonorific = NameLists.FemaleHonorifics.Contains(name);

            if (parsedNamePart.IsHonorific)
            {
                parsedNamePart.IsMaleName = false;

                if (!parms.ParseResult.IsMale.HasValue) //No "dude honorifics"
                    parms.ParseResult.IsMale = false;

                return true;
            }

            //Check for male honorific names
            parsedNamePart.IsHonorific = NameLists.MaleHonorifics.Contains(name);

            if (parsedNamePart.IsHonorific)
            {
                parsedNamePart.IsMaleName = true;

                if (!parms.ParseResult.IsMale.HasValue)
                    parms.ParseResult.IsMale = true;

                return true;
            }

            return false;
        }
    }
}
