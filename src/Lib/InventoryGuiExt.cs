/*
 * Extensions on InventoryGui for the stack-all button and the multicraft input. Hiding the button
 * starts a coroutine that shows it again after the inventory closes, and the static flag stops a
 * second coroutine from starting while one is still waiting.
 */
using System.Collections;
using UnityEngine;

namespace Bravetix.Lib
{
    public static class InventoryGuiExt
    {
        private static bool _isRestoringStackAllButton;

        public static void ShowStackAllButton(this InventoryGui self, bool show)
        {
            ModLib.Info($"Show StackAll button: {show}");
            var btnGameObject = self.m_stackAllButton.gameObject;

            btnGameObject.SetActive(show);

            if (!show && !_isRestoringStackAllButton)
            {
                // The coroutine runs on the InventoryGui instance, so it is tied to that
                // component's lifetime.
                self.StartCoroutine(SetActiveAfterDeactivate(btnGameObject));
            }
        }

        /*
         * Waits to restore the StackAll/Sort button visibility when the player closes the INV.
         */
        internal static IEnumerator SetActiveAfterDeactivate(GameObject btn)
        {
            _isRestoringStackAllButton = true;
            // Waits until the inventory is hidden, then half a second more, and shows the button
            // only if the inventory is still closed. If the inventory reopened within that half
            // second, the loop waits again.
            while (!btn.activeSelf)
            {
                ModLib.Info("Coroutine set to restore StackAll button visibility when inventory is closed.");
                yield return new WaitWhile(InventoryGui.IsVisible);
                yield return new WaitForSeconds(0.5f);

                if (!InventoryGui.IsVisible())
                {
                    btn.SetActive(true);
                }
            }

            _isRestoringStackAllButton = false;
            ModLib.Info("StackAll button visibility restored.");
        }

        public static bool IsMulticraftPressed(this InventoryGui inventoryGui)
        {
            // Multicraft reads "JoyLStick" only while the inventory is open with a gamepad active,
            // and "AltPlace" in every other case.
            return !InventoryGui.IsVisible() || !ZInput.IsGamepadActive() ? ZInput.GetButton("AltPlace") : ZInput.GetButton("JoyLStick");
        }
    }
}
