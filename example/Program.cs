// The start: plays the game's and the mod loader's part for the plugin, reading one action a line
// from standard input and printing what the player and the HUD show after each.
using Example;

var host = new Host(args.Contains("--elads-hud"), args.Contains("--frailty"));
Console.WriteLine(host.Store());
string? line;
while ((line = Console.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line)) continue;
    Console.WriteLine("> " + line.Trim());
    if (host.Act(line)) Console.Write(host.Report());
    else Console.WriteLine("unknown action or bad number, skipped: " + line.Trim());
}
