// The stand-in device's console (not part of the app): boots the app in the stand-in Android, reads the user's
// touches as commands, one a line on stdin, and prints what the app shows (DESIGN.md, "Host commands").
// Usage: dotnet run --project stubs/AndroidHost -- [--data DIR]
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.Host;

string data = null;
for (int i = 0; i + 1 < args.Length; i++)
    if (args[i] == "--data")
        data = args[++i];

var lines = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
        lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

Emulator emulator = Emulator.Start(data, typeof(Tallelio.Droid.Resource).Assembly, exitOnCrash: true);
while (!emulator.Stopped && !lines.IsCompleted)
{
    if (lines.TryTake(out string command))
    {
        if (Console.IsInputRedirected)
            Console.WriteLine("> " + command);
        emulator.Run(command);
    }
    else
        emulator.Pump(50);
}
Console.Out.Flush();
Environment.Exit(0);
