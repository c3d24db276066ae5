namespace Bravetix.Lib;

/// <summary>
/// The key hint bars; Bow shares the combat bar.
/// </summary>
public enum HintType {
  None,
  Build,
  Combat,
  Bow,
  Inventory,
  Container,
  Barber,
  Fishing,
  Radial,
}

/// <summary>
/// The game's own key hints.
/// </summary>
public enum HintName {
  Place,
  CloseBuildMenu,
  Remove,
  BuildMenu,
  AltPlace,
  Snap,
  Copy,
  PrimaryAttack,
  BowDraw,
  SecondaryAttack,
  Block,
  Dodge,
  Move,
  ExitMenu,
  Use,
  Split,
  Drop,
  Multicraft,
  Transfer,
  Look,
}
