/*
 * Harmony patches that widen what a logged-in admin may do in hosted and server games, gated by
 * ModLib config flags and mostly switched off when a plugin keyed "server_devcommands" is loaded.
 * The shared test is IsAdminInCheatMode: the player is a synchronized admin and either
 * Terminal.m_cheat is on or the static _bypassCheat flag is raised for the span of a call. That
 * flag is raised around the automatic first-spawn commands and around ZNet.InternalCommand for
 * listed admin connections on a dedicated server. Command validity, chat slash commands, container
 * and ward access, and map teleport all consult it. God and ghost modes are mirrored into the
 * player's ZDO, so instances that see only the ZDO still report them.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using BepInEx.Bootstrap;
using HarmonyLib;
using JetBrains.Annotations;
using Jotunn.Managers;
using UnityEngine;
using static HarmonyLib.AccessTools;
using Debug = UnityEngine.Debug;

namespace Bravetix.Lib;

/// Fixes and features for servers/hosted/devlocal worlds,
/// Trying to make "Server Admin" more of a thing
/// Fixes several things in Terminal.
[HarmonyPatch]
static class ServerAdmin
{
    /// <summary>
    /// Looks the other plugin up by its BepInEx key; when it is present, most patches here return
    /// early and leave the game's behaviour as it is.
    /// </summary>
    static bool IsModServerDevCommandsInstalled => Chainloader.PluginInfos.ContainsKey("server_devcommands");
    /// <summary>
    /// Master switch for the command-related patches: the config must be on and the other plugin
    /// absent.
    /// </summary>
    static bool IsConfigsAllow => ModLib.Configs.AdminAllowServerCommands.Value && !IsModServerDevCommandsInstalled;
    static bool IsDedicatedServer => ZNet.instance && ZNet.instance.IsDedicated();
    /// <summary>
    /// Raised only for the length of a call chain so that IsAdminInCheatMode holds without the
    /// global cheat flag; each path that raises it lowers it again.
    /// </summary>
    static bool _bypassCheat;

    internal static bool IsAdminInCheatMode =>
        SynchronizationManager.Instance.PlayerIsAdmin && (Terminal.m_cheat || _bypassCheat);

    /// <summary>
    /// Runs only on a client for its own local player. Clearing m_cheat first gives the devcommands
    /// command a known starting state. The god, ghost and nocost commands then run with
    /// _bypassCheat raised, so they pass cheat checks even when the devcommands step is off in
    /// config.
    /// </summary>
    static void SetAdminDefaults(Player player)
    {
        if (ZNet.instance.IsDedicated()) return;
        if (Player.m_localPlayer != player) return;
        Terminal.m_cheat = false;

        if (ModLib.Configs.AdminLoginAutoDevCommandsMode.Value)
            Chat.instance.TryRunCommand("devcommands");

        _bypassCheat = true;
        if (ModLib.Configs.AdminLoginAutoGodMode.Value)
            Chat.instance.TryRunCommand("god on");
        if (ModLib.Configs.AdminLoginAutoGhostMode.Value)
            Chat.instance.TryRunCommand("ghost on");
        if (ModLib.Configs.AdminLoginAutoNoCostMode.Value)
            Chat.instance.TryRunCommand("nocost on");
        _bypassCheat = false;
    }

    /// <summary>
    /// A missing listkeys entry is skipped without error.
    /// </summary>
    internal static void AdjustTerminalCommands()
    {
        if (!IsConfigsAllow) return;

        // make "listkeys" non-remote, so it can be shown to remote admins
        if (Terminal.commands.TryGetValue("listkeys", out var listKeys))
            listKeys.RemoteCommand = false;
    }

    /// apply the admin defaults only on the first spawn
    [HarmonyPostfix, HarmonyPatch(typeof(Game), "SpawnPlayer")]
    static void Game_SpawnPlayer(Game __instance, Player __result)
    {
        if (!IsConfigsAllow) return;
        if (!SynchronizationManager.Instance.PlayerIsAdmin) return;
        if (__instance.m_firstSpawn) SetAdminDefaults(__result);
    }

    /// Admins in cheat mode count as having cheats enabled
    [HarmonyPostfix, HarmonyPatch(typeof(Terminal), nameof(Terminal.IsCheatsEnabled))]
    static void Terminal_IsCheatsEnabled(Terminal __instance, ref bool __result)
    {
        // Only widens the result: a true from the game is never turned into false.
        if (IsConfigsAllow) __result = __result || IsAdminInCheatMode;
    }

    /// Various things not considering `m_cheat` or admin status in host/server games
    [HarmonyTranspiler, HarmonyPatch(typeof(Terminal.ConsoleCommand), nameof(Terminal.ConsoleCommand.IsValid))]
    static IEnumerable<CodeInstruction> ConsoleCommand_IsValid(IEnumerable<CodeInstruction> codes)
    {
        // Finds the last call to ZNet.IsServer in IsValid. Right after it, the patch pushes the
        // command instance and calls IsServerOrAdmin, which consumes the bool left on the stack
        // and returns the replacement. The patch throws when it is applied if that call is not
        // found.
        return new CodeMatcher(codes).End()
            .MatchEndBackwards([
                new CodeMatch(OpCodes.Callvirt, DeclaredMethod(typeof(ZNet), "IsServer")),
            ])
            .ThrowIfInvalid("Unable to match IL sequence")
            .Advance(1)
            .Insert([
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Call,
                    ((Func<bool, Terminal.ConsoleCommand, bool>)IsServerOrAdmin).Method),
            ])
            .InstructionEnumeration();

        // Remote commands stay server-only, while local ones also pass for an admin in cheat mode.
        // Example: with config allowed, isServer false, RemoteCommand false and an admin with
        // m_cheat on, the result is true.
        static bool IsServerOrAdmin(bool isServer, Terminal.ConsoleCommand command)
        {
            if (!IsConfigsAllow) return isServer;
            if (isServer) return true;
            if (command.RemoteCommand) return false;
            return IsAdminInCheatMode;
        }
    }

    [HarmonyPrefix, HarmonyPatch(typeof(Minimap), nameof(Minimap.OnMapMiddleClick))]
    static void Minimap_OnMapMiddleClick(Minimap __instance, ref bool __runOriginal)
    {
        // Teleport takes over only while the configured key is held during the middle click;
        // otherwise the game's own handler runs.
        if (!IsAdminInCheatMode || IsModServerDevCommandsInstalled) return;
        if (!ZInput.GetKey(ModLib.Configs.AdminMapTeleportKey.Value)) return;
        __instance.HidePinTextInput(false);
        var worldPoint = __instance.ScreenToWorldPoint(ZInput.pointerPosition);
        Logging<ModLib>.Info($"Teleporting to: {worldPoint}");
        __instance.DebugTeleport(worldPoint);
        // Skipping the original keeps the middle click from also running the game's handler.
        __runOriginal = false;
    }

    [HarmonyPrefix, HarmonyPatch(typeof(Chat), nameof(Chat.isAllowedCommand))]
    static bool Chat_IsAllowedCommand(Chat __instance, Terminal.ConsoleCommand cmd, ref bool __result)
    {
        // Returning true runs the game's own check unchanged.
        if (IsModServerDevCommandsInstalled) return true;
        if (ModLib.Configs.AdminProcessChatSlash.Value && IsAdminInCheatMode)
        {
            // Any command is allowed from chat, and the original check is skipped.
            __result = true;
            return false;
        }

        return true;
    }

    [HarmonyPrefix, HarmonyPatch(typeof(Container), nameof(Container.CheckAccess))]
    static bool Container_CheckAccess(ref bool __result) => CheckAccess(ref __result);

    [HarmonyPrefix, HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.CheckAccess))]
    static bool PrivateArea_CheckAccess(ref bool __result) => CheckAccess(ref __result);

    /// <summary>
    /// Shared by the container and ward prefixes. It grants access to an admin in cheat mode
    /// without running the game's check; every other case falls through to that check.
    /// </summary>
    static bool CheckAccess(ref bool result)
    {
        if (IsModServerDevCommandsInstalled) return true;
        if (ModLib.Configs.AdminEnterPrivateAreas.Value && IsAdminInCheatMode)
        {
            result = true;
            return false;
        }

        return true;
    }

    /// [Security] TryRunCommand with devcommands isn't blocked on the server, and there's no additional Permission checks.
    [HarmonyPrefix, HarmonyPatch(typeof(Terminal), nameof(Terminal.TryRunCommand))]
    static bool Terminal_TryRunCommand(Terminal __instance, string text)
    {
        if (!IsConfigsAllow) return true;
        // Matching ignores leading whitespace and case, so "  DevCommands on" is gated too; all
        // other text passes through untouched.
        if (!text.TrimStart().ToLowerInvariant().StartsWith("devcommands")) return true;

        if (!SynchronizationManager.Instance.PlayerIsAdmin)
        {
            __instance.AddString("You are not admin");
            return false;
        }

        // Even an admin cannot enable cheat mode this way on a dedicated server.
        if (IsDedicatedServer)
        {
            Logging<ModLib>.Info(
                $"For security, blocking 'devcommands' on the dedicated server. It should never be in 'cheat' mode. Disable via config: {ModLib.Configs.AdminAllowServerCommands.Definition.Key}");
            return false;
        }

        return true;
    }

    /// Replace reads of `RemoteCommand` so that remote cheat commands also require an admin in cheat mode.
    [HarmonyTranspiler, HarmonyPatch(typeof(Terminal), nameof(Terminal.TryRunCommand)), HarmonyPriority(Priority.Last)]
    static IEnumerable<CodeInstruction> Terminal_TryRunCommand(IEnumerable<CodeInstruction> codes)
    {
        // Each ldfld of ConsoleCommand.RemoteCommand is rewritten in place into a call to
        // IsRemoteAndContextValid. The command reference already on the stack becomes its
        // argument, so the stack shape is unchanged. Priority.Last makes it run after other
        // transpilers, so it also sees reads they leave in place.
        var remoteCommand = DeclaredField(typeof(Terminal.ConsoleCommand), nameof(Terminal.ConsoleCommand.RemoteCommand));
        var remoteAndContextValid = (Func<Terminal.ConsoleCommand, bool>)IsRemoteAndContextValid;
        return codes.Manipulator(c => c.Is(OpCodes.Ldfld, remoteCommand), c =>
        {
            c.opcode = OpCodes.Call;
            c.operand = remoteAndContextValid.Method;
        });

        bool IsRemoteAndContextValid(Terminal.ConsoleCommand command)
        {
            // With the config off this returns the field value, matching the unpatched read.
            // Example: a remote cheat command from an admin outside cheat mode yields false.
            if (!IsConfigsAllow) return command.RemoteCommand;
            if (!command.RemoteCommand) return false;
            if (command.IsCheat && !IsAdminInCheatMode) return false;
            return true;
        }
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.SetGodMode))]
    static void Player_SetGodMode(Player __instance)
    {
        // The local flag is copied into the network object; nothing is written when there is no
        // ZDO.
        if (__instance.m_nview.TryGetZDO(out var zdo)) zdo.Set(ZDOVar.GodMode, __instance.m_godMode);
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.InGodMode))]
    static void Player_InGodMode(Player __instance, ref bool __result) 
    {
        // A true local flag wins; otherwise the ZDO copy decides, so an instance whose own flag is
        // false still reports the mirrored value.
        if (!__result && __instance.m_nview.TryGetZDO(out var zdo))
            __result = zdo.GetBool(ZDOVar.GodMode);
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.SetGhostMode))]
    static void Player_SetGhostMode(Player __instance)
    {
        if (__instance.m_nview.TryGetZDO(out var zdo)) zdo.Set(ZDOVar.GhostMode, __instance.m_ghostMode);
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.InGhostMode))]
    static void Player_InGhostMode(Player __instance, ref bool __result) 
    {
        if (!__result && __instance.m_nview.TryGetZDO(out var zdo))
            __result = zdo.GetBool(ZDOVar.GhostMode);
    }

    [HarmonyPrefix, HarmonyPatch(typeof(Player), nameof(Player.EdgeOfWorldKill))]
    static void Player_EdgeOfWorldKill(Player __instance, ref bool __runOriginal)
    {
        // God mode, including the ZDO-mirrored value, spares the player from the world-edge kill.
        __runOriginal = !__instance.InGodMode();
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.IsEncumbered))]
    [HarmonyPriority(Priority.Last)]
    static void Player_IsEncumbered(Player __instance, ref bool __result)
    {
        if (IsModServerDevCommandsInstalled) return;
        // Priority.Last lets this postfix run after the others and have the final say. Only a true
        // result can be cleared.
        if (__result && ModLib.Configs.AdminUnencumberedGods.Value && __instance.InGodMode())
            __result = false;
    }

    [HarmonyPatch(typeof(ZNet), "InternalCommand")]
    static class ZNetInternalCommand
    {
        [UsedImplicitly]
        static void Prefix(ZNet __instance, ZRpc rpc)
        {
            if (!IsConfigsAllow) return;

            // Reset first so that no earlier value carries into this command.
            _bypassCheat = false;
            // Remote admin connections on a dedicated server bypass the cheat check
            // `m_adminList` is matched by hostname
            if (IsDedicatedServer && rpc is not null && __instance.ListContainsId(__instance.m_adminList, rpc.GetSocket().GetHostName()))
                _bypassCheat = true;
        }

        [UsedImplicitly]
        static void Finalizer()
        {
            // A finalizer runs even if the command throws, so the bypass never outlives the call.
            _bypassCheat = false;
        }
    }

    [HarmonyPatch]
    static class ZNetRemoteCommand
    {
        /// <summary>
        /// Set only while RPC_RemoteCommand runs on a dedicated server; the finalizer clears it
        /// afterwards.
        /// </summary>
        static ZRpc? _requester;

        [HarmonyPrefix, HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_RemoteCommand))]
        static void ZNet_RPC_RemoteCommand_Prefix(ZNet __instance, ZRpc rpc)
        {
            // on a dedicated server, reroute `Terminal.AddString` output of a remote command to the requesting client
            if (__instance.IsDedicated()) _requester = rpc;
        }

        [HarmonyFinalizer, HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_RemoteCommand))]
        static void ZNet_RPC_RemoteCommand_Finalizer() => _requester = null;

        [HarmonyPrefix, HarmonyPatch(typeof(Terminal), nameof(Terminal.AddString), [typeof(string)])]
        static void Terminal_AddString(string text, ref bool __runOriginal)
        {
            // Outside a remote command, text goes to the local terminal as usual.
            if (_requester is null) return;
            ZNet.instance.RemotePrint(_requester, text);
            __runOriginal = false;
        }
    }

    static class ZDOVar
    {
        /// <summary>
        /// Stable string hashes give the same ZDO key on every peer.
        /// </summary>
        public static readonly int GodMode = "Bravetix_IsGodMode".GetStableHashCode();
        public static readonly int GhostMode = "Bravetix_IsGhostMode".GetStableHashCode();
    }
}
