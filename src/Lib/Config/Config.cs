using BepInEx.Configuration;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using Bravetix.Compatibility;

namespace Bravetix.Lib.Config
{
	public static class Config
	{
		internal static ConfigFile File;

		/// <summary>
		/// A new array on every read, so callers cannot change the shared list.
		/// </summary>
		public static IEnumerable<string> ContainersCommon =>
			new[] {
				"piece_chest_wood", // I prefer stable names over localization keys
				"piece_chest",
				"piece_chest_barrel",
				"piece_chest_blackmetal",
				"piece_chest_grausten",
				"piece_chest_warderobe",
				"piece_pot1",
				"piece_pot2",
				"piece_pot3",
				};

		/// <summary>
		/// Common containers plus the private and gift pieces.
		/// </summary>
		public static IEnumerable<string> ContainersAll =>
			ContainersCommon.Concat(
				new[] { "piece_chest_private", "piece_gift1", "piece_gift2", "piece_gift3" });

		#region Convenience Adders

		/// <summary> Define a config entry, optionally admin-only. </summary>
		/// <param name="section">Group header</param>
		/// <param name="key">Setting name</param>
		/// <param name="defaultValue">Valid values; used to deduce acceptable values as a list or by type</param>
		public static ConfigEntry<T> Define<T>(
			bool isAdmin,
			string section, string key, T defaultValue) => Define<T>(
				isAdmin,
				section, key, defaultValue,
				acceptableValues: null, string.Empty);

		/// <summary> Define a config entry, optionally admin-only. </summary>
		/// <param name="section">Group header</param>
		/// <param name="key">Setting name</param>
		/// <param name="defaultValue">Valid values; used to deduce acceptable values as a list or by type</param>
		/// <param name="description">Contextual tooltip</param>
		public static ConfigEntry<T> Define<T>(
			bool isAdmin,
			string section, string key, T defaultValue,
			string description) => Define<T>(
				isAdmin,
				section, key, defaultValue,
				acceptableValues: null, description);

		/// <summary> Define a config entry, optionally admin-only. </summary>
		/// <param name="section">Group header</param>
		/// <param name="key">Setting name</param>
		/// <param name="defaultValue">Valid values; used to deduce acceptable values as a list or by type</param>
		/// <param name="acceptableValues">Specific acceptable values</param>
		/// <param name="description">Contextual tooltip</param>
		public static ConfigEntry<T> Define<T>(
			bool isAdmin,
			string section, string key, T defaultValue,
			AcceptableValueRange<T> acceptableValues,
			string description) where T : IComparable => Define<T>(
				isAdmin,
				section, key, defaultValue,
				acceptableValues: (AcceptableValueBase)acceptableValues, description);

		/// <summary> Define a config entry, optionally admin-only. </summary>
		/// <param name="section">Group header</param>
		/// <param name="key">Setting name</param>
		/// <param name="defaultValue">Valid values; used to deduce acceptable values as a list or by type</param>
		/// <param name="acceptableValues">Specific acceptable values</param>
		/// <param name="description">Contextual tooltip</param>
		public static ConfigEntry<T> Define<T>(
			bool isAdmin,
			string section, string key, T defaultValue,
			AcceptableValueList<T> acceptableValues,
			string description) where T : IEquatable<T> => Define<T>(
				isAdmin,
				section, key, defaultValue,
				acceptableValues: (AcceptableValueBase)acceptableValues, description);

		/// <summary>
		/// Every public overload ends here. The tag carries IsAdminOnly, and admin entries get a
		/// "[Admin] " prefix on their description.
		/// </summary>
		private static ConfigEntry<T> Define<T>(
			bool isAdmin,
			string section, string key, T defaultValue,
			AcceptableValueBase acceptableValues,
			string description)
		{
			var admin = new ConfigurationManagerAttributes
			{
				IsAdminOnly = isAdmin,
			};
			// File must be assigned before any Define call; otherwise this throws rather than
			// binding to nothing.
			if (File == null)
				throw new InvalidOperationException("Config file not set");

			var configDescription = new ConfigDescription(
				description: $"{(isAdmin ? "[Admin] " : string.Empty)}{description}",
				acceptableValues: acceptableValues,
				tags: new object[] { admin });
			// Binding the same section and key again returns the existing entry, so defaultValue
			// and the description apply only on the first bind.
			return File.Bind<T>(section, key, defaultValue, configDescription);
		}

		/// <summary>
		/// A range needs ordered values, a list only equality, which the generic constraints
		/// enforce.
		/// </summary>
		public static AcceptableValueRange<T> AcceptRange<T>(T min, T max) where T : IComparable
			=> new AcceptableValueRange<T>(min, max);

		public static AcceptableValueList<T> AcceptList<T>(params T[] list) where T : IEquatable<T>
			=> new AcceptableValueList<T>(list);

		#endregion
	}
}
