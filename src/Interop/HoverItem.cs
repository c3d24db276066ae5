/*
 * Sends icon updates through Message.Send to the plugin whose ID is ModID, under the message name
 * "UpdateIcons". The single-icon overloads wrap a sprite or prefab name with a label in a tuple.
 * The others pass their sequence or params array on as is. IsLoaded asks the BepInEx chainloader
 * whether that plugin is present, but no overload checks it before sending.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bravetix.Interop
{
	public static class HoverItem
	{
		private const string ModID = "RenvoTro.BravetixHoverItem";
		/// <summary>
		/// nameof yields "UpdateIcons", so renaming these methods changes the message name a
		/// receiver must match.
		/// </summary>
		public static string Message_UpdateIcons => nameof(UpdateIcons);
		public static bool IsLoaded => BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(ModID);

		private static void SendUpdateIcons(object arg) =>
			Message.Send(ModID, Message_UpdateIcons, arg);

		public static void UpdateIcons(
			Sprite sprite,
			string label) =>
			SendUpdateIcons((sprite, label));
		public static void UpdateIcons(
			string prefabName,
			string label) =>
			SendUpdateIcons((prefabName, label));

		public static void UpdateIcons(IEnumerable<Sprite> sprites) =>
			SendUpdateIcons(sprites);
		public static void UpdateIcons(IEnumerable<string> sprites) =>
			SendUpdateIcons(sprites);
		public static void UpdateIcons(IEnumerable<(Sprite sprite, string label)> sprites) =>
			SendUpdateIcons(sprites);
		public static void UpdateIcons(IEnumerable<(string prefabName, string label)> sprites) =>
			SendUpdateIcons(sprites);


		public static void UpdateIcons(params (Sprite sprite, string label)[] elements) =>
			SendUpdateIcons(elements);
		public static void UpdateIcons(params (string prefabName, string label)[] elements) =>
			SendUpdateIcons(elements);

		public static void UpdateIcons(params Sprite[] sprites) =>
			SendUpdateIcons(sprites);
		public static void UpdateIcons(params string[] prefabNames) =>
			SendUpdateIcons(prefabNames);


	}
}
