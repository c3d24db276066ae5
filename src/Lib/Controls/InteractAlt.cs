using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Text;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Bravetix.Lib;

namespace Bravetix.Lib.Controls
{
	[HarmonyPatch]
	internal static class InteractAlt
	{
		/// <summary>
		/// Keeps the registered action name fixed so it does not depend on the localization token
		/// passed beside it.
		/// </summary>
		const string ExplicitName = "Bravetix_ModLib_InteractAlt";

		internal static readonly ActionString InputAction = ControlInputs.Create("$input_interact_alt", ExplicitName);

		/// <summary>
		/// KeyCode.None in config disables the whole feature: every interception below checks this
		/// first and falls back to vanilla input.
		/// </summary>
		internal static bool IsDefinedKey => ModLib.Configs.InteractAltKey.Value != KeyCode.None;

		private static string _interactPrimaryPatternCache;
		private static string _interactSecondaryPatternCache;
		/// <summary>
		/// The device the patterns were built for: keys show as sprites on a gamepad, so a change
		/// of device clears them.
		/// </summary>
		private static bool _isGamepadCache;

		/// <summary>
		/// Localized once and reused every frame; ClearCache resets it to null so the next read
		/// rebuilds it after a key, layout or device change.
		/// </summary>
		private static string InteractPrimaryPattern =>
			_interactPrimaryPatternCache ??= UI.PromptInteract.Localize().GlyphFix();
		private static string InteractSecondaryPattern =>
			_interactSecondaryPatternCache ??= UI.PromptInteractAlt.Localize().GlyphFix();

		private static readonly string[] InteractAltPrompts = [
			"[<color=yellow><b>$KEY_AltKeys + $KEY_Use</b></color>]",
			"[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>]"
		];
		/// <summary>
		/// Filled lazily in ReplaceInteractAltPrompt, one slot per entry of InteractAltPrompts, so
		/// both arrays must keep the same length and order.
		/// </summary>
		private static readonly string[] InteractAltPromptsCache = new string[InteractAltPrompts.Length];

		/// <summary>
		/// Changing the key changes the localized glyph text, so cached patterns would stop
		/// matching hover text.
		/// </summary>
		static InteractAlt() =>
			ModLib.Configs.InteractAltKey.SettingChanged += (_, _) => ClearCache();

		internal static void ClearCache()
		{
			_interactPrimaryPatternCache = null;
			_interactSecondaryPatternCache = null;
			Array.Clear(InteractAltPromptsCache, 0, InteractAltPromptsCache.Length);
			_isGamepadCache = ZInput.IsGamepadActive();
		}

		private static bool _isRegistered = false;

		/// <summary>
		/// Guarded so repeated calls do not subscribe AddInteractAltButton to RegisterInputs more
		/// than once.
		/// </summary>
		internal static void Register()
		{
			if (_isRegistered)
			{
				Logging<ModLib>.Info("Already registered InteractAlt button.");
				return;
			}

			BravetixMod<ModLib>.Instance.RegisterInputs += AddInteractAltButton;

			_isRegistered = true;
		}

		private static void AddInteractAltButton()
		{
			Logging<ModLib>.Info("Register Inputs: InteractAlt", 1);
			// Clears earlier bindings first, because this handler can run again each time inputs
			// are registered.
			InputAction.RemoveButtons();
			// The Default layout binds the east button and every other layout the south button.
			GamepadInput interactAltButton = ZInput.InputLayout switch
			{
				InputLayout.Default => GamepadInput.ButtonEast,
				_ => GamepadInput.ButtonSouth,
			};
			Logging<ModLib>.Info($"Add InteractAlt Gamepad: {interactAltButton}");
			InputAction.AddButton(interactAltButton, false, true);

			KeyCode altKey = ModLib.Configs.InteractAltKey.Value;
			// Remove AutoRun conflict
			var autoRun = ZInput.instance.GetButtonDef("AutoRun");
			// If AutoRun shares the alt key, AutoRun moves to Q, or to CapsLock when the alt key
			// is Q itself, so the two never share a key.
			if (autoRun.IsMappedTo(altKey))
			{
				autoRun.RemapTo(
					altKey == KeyCode.Q ? KeyCode.CapsLock : KeyCode.Q);
				Logging<ModLib>.Warning($"> Remapped 'AutoRun' to avoid conflict with Interact Alt: {altKey}");
			}
			Logging<ModLib>.Info($"Add InteractAlt Key: {altKey}");
			InputAction.AddButton(altKey, false, false);

			// Rebuilds the prompt patterns on their next use from the new bindings.
			ClearCache();
		}

		private static bool IsValidInteractAlt(Player player)
		{
			// Avoid messing with inventory/radial
			if (UI.IsOpen)
				return false;

			// Avoid messing with inventory/radial
			if (Hud.InRadial())
				return false;

			// Alt-interact is refused while the player moves, dodges, teleports or is dead, so a
			// held key does not fire it mid-action.
			if (player.IsTeleporting() ||
				player.IsDead() ||
				player.InDodge() ||
				player.IsRunning())
				return false;

			if (player.GetMoveDir() != Vector3.zero)
				return false;

			// Only objects whose hover text already shows the secondary prompt pattern accept the
			// alt action.
			return player.IsHoveringInteractAlt();
		}

		private static bool HasHoverText(this Player player, out TMP_Text hover)
		{
			hover = Hud.instance.m_hoverName;
			// Unity's implicit bool catches a destroyed hover label as well as null.
			return player.m_hovering &&
				hover &&
				!hover.text.IsNullOrWhiteSpace();
		}
		private static bool IsHoveringInteractAlt(this Player player) =>
			player.HasHoverText(out var hover) &&
			hover.text.Contains(InteractSecondaryPattern);

		[HarmonyPostfix]
		[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateCrosshair))]
		static void Hud_UpdateCrosshair(Hud __instance, Player player)
		{
			// Runs after vanilla builds the crosshair text, so the rewrite below sees the final
			// hover string every frame.
			if (_isGamepadCache != ZInput.IsGamepadActive())
				ClearCache();
			if (IsDefinedKey && player.HasHoverText(out var hover))
				hover.ReplaceInteractAltPrompt();
		}

		private static void ReplaceInteractAltPrompt(this TMP_Text hover)
		{
			var text = hover.text;
			bool replaced = false;
			for (int i = 0; i < InteractAltPromptsCache.Length; i++)
			{
				ref var cacheEntry = ref InteractAltPromptsCache[i];
				// The ref lets the lazily built pattern be stored straight into the cache slot.
				var interactAltPattern = cacheEntry ??=
					InteractAltPrompts[i].Localize().GlyphFix();

				if (text.Contains(interactAltPattern))
				{
					text = text.Replace(interactAltPattern, InteractSecondaryPattern);

					replaced = true;
				}
			}

			if (replaced)
			{
				// The text is assigned only when something was replaced, which avoids rebuilding
				// the TMP mesh every frame.
				hover.text = RepositionInteractAltPrompt(text);
			}
		}
		/// <summary>
		/// Moves the alt prompt line to sit directly below the primary line. Only the first line
		/// starting with each pattern is used; with either missing, or already adjacent, the input
		/// is returned unchanged.
		/// </summary>
		private static string RepositionInteractAltPrompt(string hoverText)
		{
			// Ordinal prefix test limited to one line; lines shorter than the pattern never match.
			bool StartsWithAt(string text, int start, int end, string value) =>
				end - start >= value.Length &&
				string.Compare(text, start, value, 0, value.Length, StringComparison.Ordinal) == 0;

			if (hoverText.IsNullOrWhiteSpace())
				return hoverText;

			int interactLine = -1;
			int interactAltLine = -1;

			int interactStart = -1;
			int interactEnd = -1;

			int interactAltStart = -1;
			int interactAltEnd = -1;

			int lineStart = 0;
			int currentLine = 0;

			// Locate positions and line indices
			while (lineStart < hoverText.Length)
			{
				int lineEnd = hoverText.IndexOf('\n', lineStart);
				if (lineEnd == -1)
				{
					lineEnd = hoverText.Length;
				}

				// The last line has no '\n', so the next start stays at Length and ends the loop.
				int nextLineStart = lineEnd < hoverText.Length
					? lineEnd + 1
					: lineEnd;

				if (interactLine == -1 &&
					StartsWithAt(hoverText, lineStart, lineEnd, InteractPrimaryPattern))
				{
					interactLine = currentLine;
					// interactStart marks the line after the primary one, not the primary line
					// itself.
					interactStart = nextLineStart;
				}
				else if (
					interactAltLine == -1 &&
					StartsWithAt(hoverText, lineStart, lineEnd, InteractSecondaryPattern))
				{
					interactAltLine = currentLine;
					interactAltStart = lineStart;
					interactAltEnd = lineEnd;
					// interactEnd marks the line after the alt one.
					interactEnd = nextLineStart;
				}

				if (interactLine != -1 && interactAltLine != -1)
				{
					break;
				}

				lineStart = nextLineStart;
				currentLine++;
			}

			// one or none is missing?
			if (interactLine == -1 ||
				interactAltLine == -1)
			{
				return hoverText;
			}

			// Is in the right place?
			if (interactAltLine == interactLine + 1)
			{
				return hoverText;
			}

			// Allocate a StringBuilder and copy with the lines swapped/moved
			var sb = new StringBuilder(hoverText.Length);

			// Alt was found below primary, with other lines between them.
			if (interactLine < interactAltLine)
			{
				// Move Alt up above Use
				// Copy prefix up to start of Use
				sb.Append(hoverText, 0, interactStart);

				// End of the lines between Use and Alt; drop their trailing newline if Alt is the final line.
				int interactAltEndNoNewline = (interactAltEnd >= hoverText.Length &&
					interactAltStart > interactStart &&
					hoverText[interactAltStart - 1] == '\n')
					? interactAltStart - 1
					: interactAltStart;
				sb.Append(hoverText, interactAltStart, interactAltEnd - interactAltStart);

				// add a line separator, if not final line
				if (interactStart < interactAltEndNoNewline || interactEnd < hoverText.Length)
				{
					sb.Append('\n');
				}

				// Interact
				sb.Append(hoverText, interactStart, interactAltEndNoNewline - interactStart);

				if (interactEnd < hoverText.Length)
				{
					sb.Append(hoverText, interactEnd, hoverText.Length - interactEnd);
				}
			}
			else
			{
				// Move Use (and AltUse) down below Alt
				// Copy prefix up to start of Alt
				sb.Append(hoverText, 0, interactAltStart);

				// Append tail of Alt
				if (interactEnd < hoverText.Length)
				{
					sb.Append(hoverText, interactEnd, interactStart - interactEnd);
				}

				// Append new line if this is last line
				if (interactStart == hoverText.Length)
				{
					sb.Append('\n');
				}

				// Append Alt
				sb.Append(hoverText, interactAltStart, interactAltEnd - interactAltStart);

				// only add newline if not final line
				if (interactStart < hoverText.Length)
				{
					sb.Append('\n');
				}

				// Append tail of Interact
				sb.Append(hoverText, interactStart, hoverText.Length - interactStart);
			}

			return sb.ToString();
		}

		[HarmonyPatch]
		private static class DetectInteractAltPress
		{
			private static bool _isInteractAltPressed;

			[HarmonyTranspiler]
			[HarmonyPatch(typeof(Player), nameof(Player.Update))]
			[HarmonyPriority(Priority.VeryLow)]
			private static IEnumerable<CodeInstruction> Player_Update(IEnumerable<CodeInstruction> codes)
			{
				// Intercept 'Use' input calls, store a flag of the custom input state, use the vanilla one otherwise.
				var instructionUse = new CodeInstruction(OpCodes.Call, new Func<string, string>(InterceptAction).Method);


				// Pass through ZInput 'Use' codes
				var matchUse = new CodeMatch(c =>
					c.opcode == OpCodes.Ldstr &&
					c.operand is string s &&
					s is "Use" or "JoyUse");
				// Only the first AltPlace and the last JoyAltPlace load are redirected; each
				// ThrowIfInvalid aborts patching when its pattern is absent.
				var matchAltPlace = new CodeMatch(
					OpCodes.Ldstr, "AltPlace");
				var instructionAltPlace = new CodeInstruction(OpCodes.Call, new Func<string, string>(InterceptAltPlaceKeyboard).Method);
				var matchJoyAltPlace = new CodeMatch(
					OpCodes.Ldstr, "JoyAltPlace");
				var instructionJoyAltPlace = new CodeInstruction(OpCodes.Call, new Func<string, string>(InterceptJoyAltPlaceGamepad).Method);

				var matchDoodadController = new CodeMatch(
					OpCodes.Ldfld, AccessTools.DeclaredField(typeof(Player), "m_doodadController"));
				// Replaces the null test on m_doodadController, so with a key set, gamepad input
				// no longer counts as having a doodad controller.
				var instructionDoodadController = new CodeInstruction(OpCodes.Call, new Func<IDoodadController, bool>(OverrideDoodadController).Method);

				static bool OverrideDoodadController(IDoodadController doodadController)
				{
					if (!IsDefinedKey)
						return doodadController != null;

					return !ZInput.IsGamepadActive() && doodadController != null;
				}
				// Replace all plain 'Use' inputs, everything else is unrelated.
				return new CodeMatcher(codes)
					.MatchStartForward(
						matchUse)
					.ThrowIfInvalid(
						"Unable to match IL sequence: Use or JoyUse")
					.Repeat(match => match
						.Advance(1)
						.InsertAndAdvance(
							instructionUse)
					)
					// Mute keyboard interference from alternatePlacement
					.Start()
					.MatchStartForward(
						matchAltPlace)
					.ThrowIfInvalid(
						"Unable to match IL sequence: AltPlace")
					.Advance(1)
					.Insert(
						instructionAltPlace)
					.End()
					// Mute gamepad interference from alternatePlacement
					.MatchStartBackwards(
						matchJoyAltPlace)
					.ThrowIfInvalid(
						"Unable to match IL sequence: JoyAltPlace")
					.Advance(1)
					.Insert(
						instructionJoyAltPlace)
					.End()
					// Reconfirm Gamepad check before E interact on gamepad.
					.MatchStartBackwards(
						matchDoodadController)
					.ThrowIfInvalid(
						"Unable to match IL sequence: DoodadController")
					.Advance(1)
					.Insert(
						instructionDoodadController)

					.InstructionEnumeration();

				// Inserted after every "Use"/"JoyUse" load. While alt is held, the check reads the
				// alt action instead, and the press state is kept for Player_Interact.
				string InterceptAction(string vanilla)
				{
					if (!IsDefinedKey)
						return vanilla;

					string interactAlt = InputAction.ToString();

					_isInteractAltPressed = ZInput.GetButton(interactAlt);

					if (!_isInteractAltPressed)
						return vanilla;

					return interactAlt;
				}

				// Renaming the button to an unbound name mutes shift+E placement, unless the
				// config keeps it enabled.
				string InterceptAltPlaceKeyboard(string vanilla)
					=> (ModLib.Configs.InteractAltUseShiftE.Value == false && IsDefinedKey) ?
					"AltPlace_DISABLED_Bravetix.ModLib" :
					vanilla;

				string InterceptJoyAltPlaceGamepad(string vanilla)
				{
					if (!IsDefinedKey)
						return vanilla;

					return (ZInput.IsGamepadActive() &&
						ZInput.InputLayout == InputLayout.Default) ?
						"JoyAltPlace_DISABLED_Bravetix.ModLib" :
						vanilla;
				}
			}

			/// <summary>
			/// Last priority lets this see alt after other prefixes have run. Returning false
			/// swallows the press when alt is held but not valid, so the plain interact does not
			/// fire.
			/// </summary>
			[HarmonyPrefix]
			[HarmonyPatch(typeof(Player), nameof(Player.Interact))]
			[HarmonyPriority(Priority.Last)]
			private static bool Player_Interact(Player __instance, ref bool alt)
			{
				if (!IsDefinedKey)
					return true;

				// Only adjusts calls where alt is held and vanilla did not already ask for alt.
				if (!(_isInteractAltPressed && alt == false))
					return true;

				if (!IsValidInteractAlt(__instance))
					return false;

				Logging<ModLib>.Debug("InteractAlt pressed");
				alt = true;

				return true;
			}
		}
	}
}
