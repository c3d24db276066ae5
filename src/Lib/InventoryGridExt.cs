/*
 * Extensions for an InventoryGrid UI: toggling the stack amount label of one element or of all
 * elements, blanking an element's visuals, and finding the hovered item or focused element. Hover
 * and focus follow the gamepad selection while the grid's UI group is active with a gamepad, and
 * the mouse pointer otherwise. The amount toggle checks its index at once but applies the change
 * on the next frame through Timing.NextFrame, after checking again that the grid still exists.
 */
using System;
using UnityEngine;
using Bravetix.Timer;

namespace Bravetix.Lib
{
    public static class InventoryGridExt
    {
        public static void ShowAmountText(this InventoryGrid grid, bool isVisible, Vector2i pos)
        {
            // Grid positions are row-major, so with a width of 8 the position (3, 2) becomes index
            // 2 * 8 + 3 = 19.
            grid.ShowAmountText(isVisible, pos.y * grid.m_width + pos.x);
        }

        /// <summary>
        /// Index -1 means every element. An empty element list returns before the range check, so
        /// nothing is thrown then, whatever the index.
        /// </summary>
        public static void ShowAmountText(this InventoryGrid grid, bool isVisible, int index = -1)
        {
            if (grid.m_elements.Count == 0)
            {
                return;
            }

            // An index past the elements, or a negative one other than -1, is rejected here rather
            // than in the deferred indexer.
            if (grid.m_elements.Count <= index || index < -1)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            // Timers might run into a frame where elements don't exist and the game errors out
            Timing.NextFrame(() =>
            {
                // The Unity bool check also catches a grid destroyed before the deferred frame, in
                // which case the change is dropped.
                if (!grid || grid.m_elements is null)
                {
                    return;
                }

                ModLib.Info($"Show grid element amount: {isVisible} at index: {index}");

                // -1 case is for modifying the entire grid, otherwise a single element
                if (index == -1)
                {
                    foreach (var element in grid.m_elements)
                    {
                        element.m_amount.gameObject.SetActive(isVisible);
                    }
                }
                else
                {
                    grid.m_elements[index].m_amount.gameObject.SetActive(isVisible);
                }
            });
        }

        /// <summary>
        /// Marks the element unused and hides each visual part it has. Every part is checked first
        /// because an element need not have all of them. The amount text is disabled as a component
        /// here, while ShowAmountText toggles its GameObject, so the two switches are separate.
        /// </summary>
        public static void DisableElement(this InventoryGrid grid, InventoryElement element)
        {
            element.m_used = false;
            if (element.m_durability)
            {
                element.m_durability.gameObject.SetActive(false);
            }
            if (element.m_icon)
            {
                element.m_icon.enabled = false;
            }
            if (element.m_amount)
            {
                element.m_amount.enabled = false;
            }
            if (element.m_quality)
            {
                element.m_quality.enabled = false;
            }
            if (element.m_equiped)
            {
                element.m_equiped.enabled = false;
            }
            if (element.m_queued)
            {
                element.m_queued.enabled = false;
            }
            if (element.m_noteleport)
            {
                element.m_noteleport.enabled = false;
            }
            if (element.m_food)
            {
                element.m_food.enabled = false;
            }
            if (element.m_tooltip)
            {
                element.m_tooltip.m_text = string.Empty;
                element.m_tooltip.m_topic = string.Empty;
            }
        }

        /// <summary>
        /// Returns the gamepad-selected item, or else the item in the slot under the mouse. The
        /// result is null when no element is hovered and is otherwise whatever GetItemAt returns
        /// for that slot.
        /// </summary>
        public static ItemDrop.ItemData GetHoveredItem(this InventoryGrid grid)
        {
            if (grid.m_uiGroup.IsActive && ZInput.GamepadActive)
            {
                return grid.GetGamepadSelectedItem();
            }
            else
            {
                var element = grid.GetHoveredElement();
                if (element != null)
                {
                    return grid.m_inventory.GetItemAt(element.Position.x, element.Position.y);
                }
            }

            return null;
        }

        public static bool IsFocusedElement(this InventoryGrid grid, InventoryElement element)
        {
            if (grid.m_uiGroup.IsActive && ZInput.IsGamepadActive())
            {
                // The focused element is the one at the grid's selected coordinates, found by
                // row-major index with the grid width.
                return element == grid.GetElement(grid.m_selected.x, grid.m_selected.y, grid.m_width);
            }

            var rectTransform = (RectTransform)element.transform;
            // Converts the pointer into the element's local space and tests it against the
            // element's rect, so the result is true only while the pointer is inside that element.
            return rectTransform.rect.Contains(rectTransform.InverseTransformPoint(ZInput.pointerPosition));
        }
    }
}
