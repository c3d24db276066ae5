/*
 * Shows a HUD message on one peer by sending the routed "ShowMessage" RPC with the type as an int
 * plus the text; the msgHud instance is not used.
 */
namespace Bravetix.Lib
{
    public static class MessageHudExt
    {
        public static void ShowMessage(this MessageHud msgHud, long targetPeerID, MessageHud.MessageType type, string text)
        {
            ZRoutedRpc.instance.InvokeRoutedRPC(
                targetPeerID,
                "ShowMessage",
                new object[] { (int)type, text }
            );
        }
    }
}
