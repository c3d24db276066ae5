/*
 * Drops an RPC handler keyed by the name's stable hash and logs only when one existed.
 */
namespace Bravetix.Lib;

public static class ZRoutedRpcExt {

  public static void Unregister(this ZRoutedRpc zrpc, string name) {
    if (zrpc is null || !zrpc.m_functions.Remove(name.GetStableHashCode())) {
      return;
    }

    Info($"Unregistered RPC: {name}");
  }
}
