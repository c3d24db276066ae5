namespace Bravetix.Aliases;

/// <summary>
/// Short name for ModLib's own log lines.
/// </summary>
internal class ModLogger : Logging<ModLib> { }
