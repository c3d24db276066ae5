using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Bravetix.Compatibility;
using Bravetix.Lib.Extension;

namespace Bravetix.Lib.Config
{
	// Custom list type for BepInEx Configuration parsing
	public class StringList : List<string>
	{
		/// <summary>
		/// Elements are comma-separated in the config string; fields inside one element use ':'.
		/// </summary>
		private const char ElementSeparator = ',';
		private const char FieldSeparator = ':';
		/// <summary>
		/// Counts conversions per raw string, to spot configs parsed over and over.
		/// </summary>
		internal static readonly Tally AccessCount = new Tally();

		// Cache of Split list
		List<string[]> _listCache;
		HashSet<string> _hashCache;

		// Cache of only the first field in Split
		Dictionary<string, string> _dictCache;

		/// <summary>
		/// The list is not watched for changes, so call this after mutating it or the lookups
		/// return stale results.
		/// </summary>
		public void ClearCache()
		{
			_dictCache = null;
			_listCache = null;
			_hashCache = null;
		}

		public StringList() { }
		public StringList(IEnumerable<string> collection) : base(collection) { }
		public StringList(IDictionary<string, string> dictionary)
			: this(FromDictionary(dictionary)) { }

		public static StringList Empty => [];

		public static StringList Parse(string str)
		{
			// Null gives an empty list. Pieces are trimmed before blank ones are dropped, so "a, ,b"
			// gives two elements.
			if (str == null)
				return Empty;
			var seq = str
				.Split([ElementSeparator],
					StringSplitOptions.RemoveEmptyEntries)
				.Select(s => s.Trim())
				.Where(s => s.Length > 0);
			return new StringList(seq);
		}


		public static StringList FromDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
		{
			// {"a":"1"} becomes "a:1".
			var src = dictionary.Select((kvp) => $"{kvp.Key}{FieldSeparator}{kvp.Value}");
			return new StringList(src);
		}

		// Setup TypeConverter for Configuration processing.
		static StringList() => AddToTomlTypeConverter();
		private static void AddToTomlTypeConverter()
		{
			// The static constructor may run in more than one load context, so the converter is
			// only added once.
			if (TomlTypeConverter.CanConvert(typeof(StringList)))
				return;
			var convert = new TypeConverter
			{
				ConvertToString = (obj, _) => obj.ToString(),
				ConvertToObject = (str, _) =>
				{
					CheckPerformance(str);
					// If done improperly, this can cause a performance issue.
					return Parse(str);
				},
			};
			TomlTypeConverter.AddConverter(typeof(StringList), convert);
			Logging<ModLib>.Info($"StringList added to TomlTypeConverter");
		}
		private static void CheckPerformance(string s)
		{
			var limit = ModLib.Configs.ConfigThrashWarningLimit.Value;

			// Feature disabled?
			if (limit <= 0) return;
			if (string.IsNullOrEmpty(s))
				return;

			// Count the access of this string with the current value
			if (!ConfigurationManager.IsDisplayingWindow())  // Ignore the F1 config menu
				AccessCount[s]++;

			if (AccessCount[s] > limit)
				Logging<ModLib>.Warning("Possible performance issue. (ConfigWatcher maybe?) " +
					$"ConvertToObject access count {AccessCount[s]} > {limit}: \"{s}\"");
		}

		private IEnumerable<string[]> Split(char splitChar, bool trim = true)
		{
			// The cache ignores splitChar and trim, so the first call's arguments decide every
			// later result.
			if (_listCache != null)
				return _listCache;
			_listCache = new List<string[]>();
			foreach (string e in this)
			{
				string[] elements = e.Split(splitChar);
				if (trim)
					elements = elements.Select(s => s.Trim()).ToArray();
				_listCache.Add(elements);
			}
			return _listCache;
		}

		/// <summary>
		/// unique=true uses a cached hash set; a false value scans the list.
		/// </summary>
		public bool Contains(string key, bool unique = true)
		{
			if (!unique)
				return base.Contains(key);
			if (_hashCache == null)
			{
				HashSet<string> temp = new HashSet<string>();
				foreach (var e in this)
					temp.Add(e);
				_hashCache = temp;
			}
			return _hashCache.Contains(key);
		}

		/// <summary> Convert a:b, c:d lists to a dictionary with a struct that's closer to the Configuration file formatting. </summary>
		/// <param name="splitChar"></param>
		/// <returns>A Dictionary of only the first two fields</returns>
		/// <remarks>Legacy support</remarks>
		public Dictionary<string, string> ToDictionary(char splitChar = FieldSeparator)
		{
			if (_dictCache != null)
				return _dictCache;
			try
			{
				var splits = Split(splitChar, trim: true);
				// Only the first two fields are used. A duplicate key, or an element without a
				// separator, throws and is logged, and the result is an empty dictionary that is
				// not cached.
				_dictCache = splits.ToDictionary(pair => pair[0], pair => pair[1]);
				return _dictCache;
			}
			catch (Exception ex)
			{
				Logging<ModLib>.Error($"Unable to parse dictionary. {ex.Message} {this}");
			}
			return [];
		}

		public Piece.Requirement[] ToRequirements(char splitChar = FieldSeparator)
		{
			// An unknown item name is logged like a parse error and gives an empty array.
			var configs = this.ToRequirementConfigs(splitChar);
			if (configs.FirstOrDefault(config => !ObjectDB.instance.GetItemPrefab(config.Item)) is { } bad)
			{
				Logging<ModLib>.Error($"Unable to parse requirements. Unknown item {bad.Item} {this}");
				return [];
			}
			return configs.Select(config => new Piece.Requirement()
			{
				m_resItem = ObjectDB.instance.GetItemPrefab(config.Item).GetComponent<ItemDrop>(),
				m_amount = config.Amount,
				m_amountPerLevel = config.AmountPerLevel,
				m_recover = config.Recover,
			}).ToArray();
		}

		public Jotunn.Configs.RequirementConfig[] ToRequirementConfigs(char splitChar = FieldSeparator)
		{
			try
			{
				var splits = this.Split(splitChar, trim: true);
				// Format is item:amount[:perLevel[:recover]]; perLevel defaults to 0 and recover
				// to true. Any parse error returns an empty array.
				return splits.Select(element => new Jotunn.Configs.RequirementConfig(
					item: element[0],
					amount: int.Parse(element[1]),
					amountPerLevel: element.Length > 2 ? int.Parse(element[2]) : 0,
					recover: element.Length > 3 ? bool.Parse(element[3]) : true)).ToArray();
			}
			catch (Exception ex)
			{
				Logging<ModLib>.Error($"Unable to parse requirements. {ex.Message} {this}");
			}
			return [];
		}

		public override string ToString()
		{
			// Trim each element, and join with ", " delimiter
			return this
				.Select(s => s.Trim()).Join(delimiter: $"{ElementSeparator} ");
		}
	}


}
