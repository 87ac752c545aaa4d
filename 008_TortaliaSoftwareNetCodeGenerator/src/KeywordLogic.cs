/*
 * Keeps the keyword-to-type list used to guess column types, backed by a CSV file in a subfolder
 * of local application data. The list loads lazily on the first GetKeywordList call, and the file
 * is seeded from an embedded resource when it is absent. New keywords are appended in memory and
 * written back on a background task.
 */
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TortaliaSoftware.NetCodeGenerator.Logic
{
	public class KeywordLogic
	{

		List<KeywordItem> _keywordList;
		private string _folder;
		private string _keywordFile;


		public KeywordLogic()
		{
			var desktop = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			var tortaliaSoftware = Path.Combine(desktop, "TortaliaSoftware");
			_folder = Path.Combine(tortaliaSoftware, "EasyDatabaseCreator");

			_keywordFile = Path.Combine(_folder, "Keywords.csv");
		}

		public List<KeywordItem> GetKeywordList()
		{
			if (_keywordList == null)
			{
				LoadKeywords();
			}

			return _keywordList;
		}

		public void SaveFieldAsKeyword(CodeGenProp prop)
		{
			if (prop == null || prop.Name == null)
			{
				return;
			}

			var columnName = prop.Name.ToLower();

			// Duplicates are judged case-insensitively, so an existing 'Email' blocks 'EMAIL'.
			if (GetKeywordList().Any(o => o.Keyword.ToLower() == columnName))
			{
				return;
			}

			var item = new KeywordItem();
			item.Keyword = prop.Name;
			item.Type = prop.DataTypeString;


			// Length is stored only when it is positive; a zero or null length leaves it empty.
			if (prop.Length.HasValue)
			{
				if (prop.Length.Value > 0)
				{
					item.Length = prop.Length.Value.ToString();
				}

			}

			_keywordList.Add(item);

			Task.Factory.StartNew(SaveKeywordList);


		}

		public void SaveKeywordList(List<KeywordItem> keywords)
		{
			// The replacement list is written as given and is not re-sorted until the next
			// LoadKeywords.
			_keywordList = keywords;
			SaveKeywordList();
		}

		/// <summary>
		/// The lock is static, so writes from every instance and from background tasks are
		/// serialized on one lock.
		/// </summary>
		static object _locker = new object();
		void SaveKeywordList()
		{
			lock (_locker)
			{
				var writer = LibraryFactory.GetCsvWriter();
				writer.ClassListToCsvFile(_keywordList, _keywordFile);
			}


		}

		public void LoadKeywords()
		{
			if (!Directory.Exists(_folder))
			{
				Directory.CreateDirectory(_folder);
			}

			if (!File.Exists(_keywordFile))
			{
				File.WriteAllText(_keywordFile, Properties.Resources.Keywords);
			}

			var text = File.ReadAllText(_keywordFile);
			var reader = LibraryFactory.GetCsvReader();
			_keywordList = reader.CsvStringToObjectList<KeywordItem>(text);
			// Sorting longest keywords first lets callers that stop at the first match prefer
			// 'CreatedDate' over 'Date'.
			_keywordList = _keywordList.OrderByDescending(o => o.Keyword.Length).ToList();
		}

	}
}
