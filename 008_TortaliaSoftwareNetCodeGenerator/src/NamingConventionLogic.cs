/*
 * Converts an identifier into one of the supported naming conventions. Every case first turns
 * underscores into spaces so the StringUtil helpers see separate words. It then applies casing and
 * separators, and in some cases a plural or singular form. A null name is treated as empty, and an
 * unhandled convention throws NotSupportedException.
 */
using TortaliaSoftware.Common;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using System;

namespace TortaliaSoftware.NetCodeGenerator.Logic
{
	public static class NamingConventionLogic
	{
		public static string GetName(string name, NamingConvention convention)
		{
			name = name ?? string.Empty;

			switch (convention)
			{
				case NamingConvention.KebabLower:
					name = name.Replace("_", " ");
					name = StringUtil.InsertSpaces(name);
					name = name.Replace(" ", "-");
					// Lowercasing comes after InsertSpaces, so InsertSpaces still sees the
					// original mixed casing. The lower and upper underscore cases keep the same
					// order.
					name = name.ToLower();
					return name;
				case NamingConvention.PascalCase:
					name = name.Replace("_", " ");
					name = StringUtil.PascalCase(name);
					return name;
				case NamingConvention.CamelCase:
					name = name.Replace("_", " ");
					name = StringUtil.CamelCase(name);
					return name;
				case NamingConvention.CamelCasePlural:
					name = name.Replace("_", " ");
					name = StringUtil.CamelCase(name);
					// IsPlural guards against pluralizing twice, whereas the singular cases call
					// MakeSingular unconditionally.
					if (!Pluralization.IsPlural(name))
					{
						name = Pluralization.MakePlural(name);
					}
					return name;
				case NamingConvention.CamelCaseSingular:
					name = name.Replace("_", " ");
					name = StringUtil.CamelCase(name);
					name = Pluralization.MakeSingular(name);
					return name;
				case NamingConvention.LowerUnderscore:
					name = name.Replace("_", " ");
					name = StringUtil.InsertSpaces(name);
					name = name.Replace(" ", "_");
					name = name.ToLower();
					return name;
				case NamingConvention.LowerUnderscorePlural:
					name = name.Replace("_", " ");
					name = StringUtil.InsertSpaces(name);
					name = name.Replace(" ", "_");
					name = name.ToLower();
					// Here pluralization runs on the joined, lowercased, underscored string. The
					// upper-case plural variant instead pluralizes the PascalCase form before
					// spaces are inserted.
					if (!Pluralization.IsPlural(name))
					{
						name = Pluralization.MakePlural(name);
					}
					return name;
				case NamingConvention.LowerUnderscoreSingular:
					name = name.Replace("_", " ");
					name = StringUtil.InsertSpaces(name);
					name = name.Replace(" ", "_");
					name = name.ToLower();
					name = Pluralization.MakeSingular(name);
					return name;
				case NamingConvention.UpperUnderscore:
					name = name.Replace("_", " ");
					name = StringUtil.PascalCase(name);
					name = StringUtil.InsertSpaces(name);
					name = name.ToUpper();
					name = name.Replace(" ", "_");
					return name;
				case NamingConvention.UpperUnderscoreSingular:
					name = name.Replace("_", " ");
					name = StringUtil.PascalCase(name);
					// Singularizing happens on the PascalCase form, before spaces and upper-casing
					// are applied.
					name = Pluralization.MakeSingular(name);
					name = StringUtil.InsertSpaces(name);
					name = name.ToUpper();
					name = name.Replace(" ", "_");
					return name;
				case NamingConvention.UpperUnderscorePlural:
					name = name.Replace("_", " ");
					name = StringUtil.PascalCase(name);
					if (!Pluralization.IsPlural(name))
					{
						name = Pluralization.MakePlural(name);
					}
					name = StringUtil.InsertSpaces(name);
					name = name.ToUpper();
					name = name.Replace(" ", "_");
					return name;
				case NamingConvention.PascalCaseSingular:
					name = name.Replace("_", " ");
					name = StringUtil.PascalCase(name);
					name = Pluralization.MakeSingular(name);
					return name;
				case NamingConvention.PascalCasePlural:
					name = name.Replace("_", " ");
					name = StringUtil.PascalCase(name);
					if (!Pluralization.IsPlural(name))
					{
						name = Pluralization.MakePlural(name);
					}
					return name;
				case NamingConvention.WithSpaces:
					name = name.Replace("_", " ");
					name = StringUtil.PascalCase(name);
					name = StringUtil.InsertSpaces(name);
					return name;
			}

			// This line is reached for any convention value with no case above, including integers
			// cast to the enum outside its defined members.
			throw new NotSupportedException($"NamingConvention not supported: {convention}");
		}
	}
}
