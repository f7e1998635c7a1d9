// The host's part: starts the app through the Android stand-in as Android does, on the replacement server, prints its screen and hands it the user's commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Host;
using IxreTix.Droid;
using IxreTix.Droid.Services;
using IxreTix.Droid.Widget;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

// A missing or empty IXRETIX_SERVER stops the run with exit code 1 and a hint, before the app or
// its storage is touched.
if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("IXRETIX_SERVER")))
{
    Console.Error.WriteLine("IXRETIX_SERVER is not set: start the replacement server (dotnet run --project stubs/Server -- 5080) and set IXRETIX_SERVER=http://127.0.0.1:5080.");
    return 1;
}
const string help = "tap TEXT | type FIELD=TEXT | switch TEXT | scroll | zoom in|out | back | widget small|large|dark|old | widget N (tap #N) | time | token TOKEN | quit | help";
var widgets = new Dictionary<string, Type> { ["small"] = typeof(SmallWidget), ["large"] = typeof(LargeWidget), ["dark"] = typeof(DarkLargeWidget), ["old"] = typeof(OldLargeWidget) };
// The app's own storage, as Android gives each app (delete bin/.../device for a first run).
var device = Path.Combine(AppContext.BaseDirectory, "device");
Directory.CreateDirectory(Path.Combine(device, "Documents"));
// HOME is set after the folder exists and before the app starts, so the app's home-based storage
// lands in device and persists between runs.
Environment.SetEnvironmentVariable("HOME", device);

// The application's OnCreate runs before the activity is launched, in the same order as on a
// device.
AndroidSystem.StartApplication(typeof(MainApplication));
AndroidSystem.Launch(typeof(MainActivity));
// Screen poller: a text is printed only when it is the same on two polls 300 ms apart and differs
// from the last text printed, so screens still being built are not shown half-way.
new Thread(() =>
{
    string shown = null, last = null;
    for (;; Thread.Sleep(300))
    {
        var text = Screen.Text();
        if (text == last && text != shown)
            Console.WriteLine($"----{Environment.NewLine}{shown = text}");
        last = text;
    }
}) { IsBackground = true }.Start();

Console.WriteLine(help);
for (string line; (line = Console.ReadLine()?.Trim()) != null && line != "quit";)
{
    // Splits at the first space, so "tap Settings" gives ("tap", "Settings"); a line without a
    // space is all command with an empty arg.
    var (command, arg) = line.IndexOf(' ') is var i && i > 0 ? (line[..i], line[(i + 1)..].Trim()) : (line, "");
    try
    {
        switch (command)
        {
            case "tap": Screen.Tap(arg); break;
            // Splits at the first '=', so TEXT may itself contain '='; with no '=' the range
            // throws and the catch below prints the error.
            case "type": Screen.Enter(arg[..arg.IndexOf('=')], arg[(arg.IndexOf('=') + 1)..]); break;
            case "switch": Screen.Flip(arg); break;
            case "scroll": Screen.Scroll(); break;
            case "zoom" when arg is "in" or "out":
                AndroidSystem.Run(() => ((MapRenderer)Platform.GetRenderer(Screen.Find<Map>().FirstOrDefault() ?? throw new InvalidOperationException("No map on the screen"))).Control.Pinch(arg == "in" ? 0.5 : 2));
                break;
            case "back": AndroidSystem.Back(); break;
            // A numeric arg taps widget #N; any other arg is looked up by name, and an unknown
            // name throws KeyNotFoundException, which the catch prints.
            case "widget" when int.TryParse(arg, out var id): AndroidSystem.TapWidget(id); break;
            case "widget": AndroidSystem.PlaceWidget(widgets[arg]); break;
            case "time": AndroidSystem.FireAlarms(); break;
            case "token": AndroidSystem.Run(() => new MyFirebaseMessagingService().OnNewToken(arg)); break;
            default: Console.WriteLine(help); break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine($"! {e.Message}");
    }
}
return 0;
