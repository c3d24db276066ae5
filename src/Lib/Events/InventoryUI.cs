using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine.UI;

namespace Bravetix.Lib.Events;

/// <summary>
///   Utility class that raises events on some common actions related to the Inventory UI grids
/// </summary>
[HarmonyPatch]
public static class InventoryUI
{
    /// <summary>
    ///   Event fired when the UI element in a grid is updated. The event fires after the default Valheim code.
    ///   For items we don't own, the ItemData instance will be empty and technically returns a "Void" item
    /// </summary>
    public static event Action<InventoryGrid, InventoryElement, ItemDrop.ItemData> UpdateGridElement;

    /// <summary>
    ///   Event fired when the inventory grid's elements have been cleared, before they are rebuilt
    /// </summary>
    public static event Action<InventoryGrid> ClearGridElements;

    /// <summary>
    ///   Patch the InventoryGrid.UpdateGui method, just after its element list is cleared, to fire the ClearGridElements event
    /// </summary>
    /// <param name="codes">IL instructions</param>
    /// <param name="gen">IL generator</param>
    /// <returns>Patched IL instructions</returns>
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction>
        InventoryGrid_UpdateGui_ClearElements(IEnumerable<CodeInstruction> codes, ILGenerator gen)
    {
        // A local function is used so the delegate's Method can be emitted as a static call taking
        // the grid from Ldarg_0.
        void ClearElements(InventoryGrid grid)
        {
            ClearGridElements?.Invoke(grid);
        }

        // The match ends on the List.Clear call, so Advance(1) places the hook just after the list
        // is emptied; the grid still holds its old element objects until UpdateGui rebuilds them.
        var matches = new[]
        {
            new CodeMatch(OpCodes.Ldfld, AccessTools.DeclaredField(typeof(InventoryGrid), nameof(InventoryGrid.m_elements))),
            new CodeMatch(OpCodes.Callvirt, AccessTools.DeclaredMethod(typeof(List<InventoryElement>), "Clear")),
        };
        var add = new[]
        {
            new CodeInstruction(OpCodes.Ldarg_0),
            new CodeInstruction(OpCodes.Call, new Action<InventoryGrid>(ClearElements).Method),
        };
        // If the IL sequence is not found, patching throws rather than silently skipping the
        // event.
        return new CodeMatcher(codes, gen)
            .MatchEndForward(matches).ThrowIfInvalid("Unable to match IL sequence: clear grid elements")
            .Advance(1)
            .Insert(add).InstructionEnumeration();
    }

    /// <summary>
    ///   Patch the InventoryGrid.UpdateGui method, at the end of the loop through the available items,
    ///   to fire the UpdateGridElement event to allow overriding the display of the element.
    /// </summary>
    /// <param name="codes">IL instructions</param>
    /// <param name="gen">IL generator</param>
    /// <returns>Patched IL instructions</returns>
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction>
        InventoryGrid_UpdateGui_LoopItems(IEnumerable<CodeInstruction> codes, ILGenerator gen)
    {
        // The MoveNext matched is the one for the List of item data enumerator, which tells this
        // loop apart from the element loop handled in the other transpiler.
        var enumList = AccessTools.DeclaredMethod(typeof(List<ItemDrop.ItemData>), nameof(List<ItemDrop.ItemData>.GetEnumerator));
        var match = new[]
        {
            new CodeMatch(OpCodes.Call, AccessTools.EnumeratorMoveNext(enumList)),
            new CodeMatch(OpCodes.Brtrue),
            new CodeMatch(OpCodes.Leave),
        };

        // Grid, Element, ItemDrop
        var add = new[]
        {
            new CodeInstruction(OpCodes.Ldarg_0),            // Grid
            new CodeInstruction(OpCodes.Ldloc_S, (byte)17),  // Element
            new CodeInstruction(OpCodes.Ldloc_S, (byte)16),  // ItemDrop
            new CodeInstruction(OpCodes.Call, new Action<InventoryGrid, InventoryElement, ItemDrop.ItemData>(OnInventorySlotUpdated).Method),
        };

        // Searching backwards from the end finds the last matching loop tail; the hook is inserted
        // before MoveNext, so it runs once per item at the end of each iteration.
        return new CodeMatcher(codes, gen)
            .End()
            .MatchStartBackwards(match).ThrowIfInvalid("Unable to match IL sequence: end of loop ItemDrop.ItemData")
            .Insert(add)
            .InstructionEnumeration();
    }

    /// <summary>
    ///   Patch the InventoryGrid.UpdateGui method, at the end of the loop through the grid slots
    ///   to fire the UpdateGridElement event for unowned items to reset display state.
    /// </summary>
    /// <param name="codes">IL instructions</param>
    /// <param name="gen">IL generator</param>
    /// <returns>Patched IL instructions</returns>
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction>
        InventoryGrid_UpdateGui_LoopElements(IEnumerable<CodeInstruction> codes, ILGenerator gen)
    {
        // Same pattern as the item loop, but bound to the List of InventoryElement enumerator so
        // it hooks the slot loop.
        var enumList = AccessTools.DeclaredMethod(typeof(List<InventoryElement>), nameof(List<InventoryElement>.GetEnumerator));
        var match = new[]
        {
            new CodeMatch(OpCodes.Call, AccessTools.EnumeratorMoveNext(enumList)),
            new CodeMatch(OpCodes.Brtrue),
            new CodeMatch(OpCodes.Leave),
        };

        // Grid, Element
        var add = new[]
        {
            new CodeInstruction(OpCodes.Ldarg_0),            // Grid
            new CodeInstruction(OpCodes.Ldloc_S, (byte)19),  // Element
            new CodeInstruction(OpCodes.Call, new Action<InventoryGrid, InventoryElement>(OnInventorySlotCleared).Method),
        };

        // The hardcoded local slots 16, 17 and 19 must match the locals of UpdateGui; if the game
        // method changes, the match may still succeed while loading the wrong values.
        return new CodeMatcher(codes, gen)
            .End()
            .MatchStartBackwards(match).ThrowIfInvalid("Unable to match IL sequence: end of loop InventoryGrid.Element")
            .Insert(add)
            .InstructionEnumeration();
    }

    internal static void OnInventorySlotUpdated(InventoryGrid grid, InventoryElement element, ItemDrop.ItemData itemData)
    {
        // Null element or item data means the slot lookup failed, so no event is raised.
        if (element != null && itemData != null)
        {
            UpdateGridElement?.Invoke(grid, element, itemData);
        }
    }

    internal static void OnInventorySlotCleared(InventoryGrid grid, InventoryElement element)
    {
        // Only slots left unused after the item loop are reported, with null item data so handlers
        // can reset their display.
        if (element is not null && !element.m_used)
        {
            UpdateGridElement?.Invoke(grid, element, null);
        }
    }
}
