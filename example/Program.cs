// The start: does the host's part and no more. The BepInEx chainloader loads the plug-in from its
// assembly, the game runs its start-up moments once, then this prints what the plug-in did and quits.
using BepInEx.Bootstrap;
using HarmonyLib;

Chainloader.Load(typeof(Bravetix.ModLib).Assembly);
GameHost.Start();

var plugin = Bravetix.ModLib.Instance;
Console.WriteLine($"Config file: {plugin.Config.ConfigFilePath}");
foreach (var line in File.ReadLines(plugin.Config.ConfigFilePath).Where(line => line.StartsWith('[') || line.Contains(" = "))) {
  Console.WriteLine($"  {line}");
}

Console.WriteLine("Patched methods:");
foreach (var method in Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Bravetix.ModLib.GUID))) {
  Console.WriteLine($"  {method.DeclaringType}.{method.Name}");
}

Console.WriteLine("Registered buttons:");
foreach (var (name, button) in ZInput.instance.m_buttons) Console.WriteLine($"  {name} = {button.GetActionPath()}");

Chainloader.Shutdown();
