/*
 * Fills in missing data types and control types on generated properties, based on their names.
 * EnhanceProperties walks every property of every entity. For each property it first guesses the
 * data type from the keyword list, falling back to String. It then picks the control type from
 * that data type or, failing that, from fragments of the name. Values that are already set are
 * left alone in both steps.
 */
using System.Linq;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using System.Collections.Generic;
using System;

namespace TortaliaSoftware.NetCodeGenerator.Logic
{
	public class EnhancePropertiesLogic
	{
		private readonly KeywordLogic _keywordLogic = new KeywordLogic();

		public void EnhanceProperty(CodeGenProp prop)
		{
			// This must run before SetControlType. Once a keyword supplies a type such as
			// DateTime, the control becomes DateInput instead of falling through to the name
			// rules.
			SetDatabaseTypeBasedOnPropertyName(prop);
			SetControlType(prop);
		}

		public void EnhanceProperties(CodeGenProject result)
		{

			foreach (var entity in result.Entities)
			{
				foreach (var property in entity.Properties)
				{
					EnhanceProperty(property);
				}
			}
		}


		private void SetControlType(CodeGenProp prop)
		{
			var actionButtons =
				new HashSet<string>(new[] { "ok", "submit", "save", "delete", "cancel", "update", "create", "yes", "no" })
				;

			if (prop.ControlType != null) return;
			if (prop.DataType == Models.DataType.Int16 || prop.DataType == Models.DataType.Int32 ||
				prop.DataType == Models.DataType.Int64)
			{
				prop.ControlType = ControlType.IntegerInput;
				return;
			}

			if (prop.DataType == Models.DataType.DateTime)
			{
				prop.ControlType = ControlType.DateInput;
				return;
			}


			if (prop.DataType == Models.DataType.Boolean)
			{
				prop.ControlType = ControlType.CheckBox;
				return;
			}

			if (prop.DataType == Models.DataType.Currency)
			{
				prop.ControlType = ControlType.CurrencyInput;
				return;
			}

			// This is a whole-name match only: 'save' becomes a Button but 'savenote' does not.
			if (actionButtons.Contains(prop.NameLower))
			{
				prop.ControlType = ControlType.Button;
				return;
			}



			if (prop.NameLower == "form")
			{
				prop.ControlType = ControlType.Form;
				return;
			}

			if (prop.NameLower.Contains("groupbox"))
			{
				prop.ControlType = ControlType.GroupBox;
				return;
			}

			// The remaining checks are substring tests run in this order, and the first hit wins.
			// For example, 'emailurl' contains both 'url' and 'email' and gets UrlInput.
			if (prop.NameLower.Contains("url") || prop.NameLower.Contains("website"))
			{
				prop.ControlType = ControlType.UrlInput;
				return;
			}

			if (prop.NameLower.Contains("phone") || prop.NameLower.Contains("mobile") || prop.NameLower.Contains("cell"))
			{
				prop.ControlType = ControlType.PhoneInput;
				return;
			}

			if (prop.NameLower.Contains("zip") || prop.NameLower.Contains("postal"))
			{
				prop.ControlType = ControlType.PostalCodeInput;
				return;
			}

			if (prop.NameLower.Contains("email"))
			{
				prop.ControlType = ControlType.EmailInput;
				return;
			}

			if (prop.NameLower.Contains("note") || prop.NameLower.Contains("description"))
			{
				prop.ControlType = ControlType.TextAreaInput;
				return;
			}

			prop.ControlType = ControlType.TextInput;

		}

		private void SetDatabaseTypeBasedOnPropertyName(CodeGenProp prop)
		{
			//If it has a DB type or is not set we are done
			if (string.IsNullOrEmpty(prop.Name) || prop.DataType.HasValue)
			{
				return;
			}

			// The list arrives sorted longest keyword first, so the break on the first match keeps
			// the most specific keyword. A name matches if it ends with the keyword, ends with '_'
			// plus the lowercased keyword, or starts with it. With keyword 'Date', the names
			// 'StartDate', 'start_date' and 'DateOpened' all match.
			foreach (var keyword in _keywordLogic.GetKeywordList().ToList())
			{
				if (prop.Name.EndsWith(keyword.Keyword) || prop.Name.EndsWith("_" + keyword.Keyword.ToLower()) ||
					prop.Name.StartsWith(keyword.Keyword))
				{
					// A keyword whose Type is not a DataType member is skipped, and the scan moves
					// on to the next keyword.
					if (Enum.TryParse(keyword.Type, out Models.DataType dbType))
					{
						prop.DataType = dbType;

						if (!string.IsNullOrEmpty(keyword.Length))
						{
							prop.Length = Convert.ToInt32(keyword.Length);
						}


						break;
					}
				}
			}

			if (!prop.DataType.HasValue)
			{
				prop.DataType = Models.DataType.String;
			}

		}
	}
}
