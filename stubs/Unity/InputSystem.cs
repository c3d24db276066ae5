// Stand-in for Unity's input system package (UnityEngine.InputSystem): the key and mouse-button names
// that the game turns into control paths.
namespace UnityEngine.InputSystem {
  public enum Key {
    None, Space, Enter, Tab, Comma, Period,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, CapsLock,
  }
}

namespace UnityEngine.InputSystem.LowLevel {
  public enum MouseButton { Left, Right, Middle, Forward, Back }
}
