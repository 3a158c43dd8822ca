// Stand-in for SelfPatcher.exe, which the launcher starts to replace itself (LauncherSelfUpdateService):
// SelfPatcher "<instructions>" "<completed instructions>" "<running launcher>". It waits for the launcher to
// exit, then carries out the instructions "buildId><_#DELETE#_><path><_#MOVE#_><source><destination><"
// and writes the ones it carried out to the completed file.
using System.Diagnostics;

if (args.Length < 3) { Console.Error.WriteLine("usage: SelfPatcher <instructions> <completed> <launcher>"); return 2; }
string launcher = Path.GetFullPath(args[2]);
for (int i = 0; i < 60 && Process.GetProcesses().Any(p => Is(p, launcher)); i++) Thread.Sleep(500);

var fields = File.ReadAllText(args[0]).Split("><").Where(f => f.Length > 0).ToList();
var done = new List<string> { fields[0] };
for (int i = 1; i < fields.Count; i++)
{
    if (fields[i] == "_#DELETE#_") { File.Delete(fields[++i]); done.Add($"_#DELETE#_><{fields[i]}"); }
    else if (fields[i] == "_#MOVE#_")
    {
        string from = fields[++i], to = fields[++i];
        Directory.CreateDirectory(Path.GetDirectoryName(to)!);
        File.Move(from, to, true);
        done.Add($"_#MOVE#_><{from}><{to}");
    }
    else { Console.Error.WriteLine($"unknown instruction '{fields[i]}'"); return 1; }
}
File.WriteAllText(args[1], string.Join("><", done) + "><");
Console.WriteLine($"SelfPatcher: build {fields[0]} applied ({done.Count - 1} steps)");
return 0;

static bool Is(Process p, string exe)
{
    try { return p.Id != Environment.ProcessId && p.MainModule?.FileName is { } f && Path.GetFullPath(f) == exe; }
    catch { return false; }
}
