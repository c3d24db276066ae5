/*
 * Joins the GUID and message with "::" and calls Unity's SendMessage on the library's mod instance
 * without requiring a receiver. A null or empty part sends nothing.
 */
using UnityEngine;
using Bravetix.Lib;

namespace Bravetix.Interop
{
	public static class Message
	{
		internal const string Separator = "::";
		public static void Send(string pluginGUID, string message, object arg)
		{
			if (string.IsNullOrEmpty(pluginGUID) ||
				string.IsNullOrEmpty(message))
				return;

			var fullMessage = pluginGUID + Separator + message;
			BravetixMod<ModLib>.Instance.SendMessage(fullMessage, arg, SendMessageOptions.DontRequireReceiver);
		}
		public static object Request(
			string pluginGUID, string message,
			object arg)
		{
			// The result stays null unless a receiver writes slot 1.
			var reply = new object[] { arg, null };
			Send(pluginGUID, message, reply);
			return reply[1];
		}

	}
}
