// Stand-in for the Android device: it launches the app's MainLauncher activity and plays the
// page's part on stdin/stdout. Each input line is a bridge call, `Method {json}` (or `Method` for
// the methods that take no argument), or a device event: `back`, `background`, `foreground`,
// `alarms` (the alarm clock reaches the set alarms), `camera FILE` (the camera app returns that
// picture), `camera cancel`, `wait N` (seconds), `quit`.
// Everything the app shows (page scripts with their payloads decoded, alerts, intents, opened
// URIs, the web view shown or hidden) is printed. Options: --data DIR (the app's data folder,
// kept between runs), --fresh (start with an empty data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

var dataFolder = Path.Combine(Directory.GetCurrentDirectory(), ".device-data");
for (int i = 0; i < args.Length; i++)
{
	if (args[i] == "--data" && i + 1 < args.Length) dataFolder = Path.GetFullPath(args[++i]);
}
if (args.Contains("--fresh") && Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);

var output = new object();
Phone.Output = line => { lock (output) Console.WriteLine(line); };
var quit = new ManualResetEventSlim();
Phone.Quitting += quit.Set;
Phone.Launch(Path.Combine(AppContext.BaseDirectory, "Shared.dll"), dataFolder);
Phone.MainThread.WaitIdle();

var pending = new List<Task>();
string line;
while (!quit.IsSet && (line = Console.ReadLine()) != null)
{
	line = line.Trim();
	if (line.Length == 0 || line.StartsWith("#")) continue;
	var space = line.IndexOf(' ');
	var command = space < 0 ? line : line.Substring(0, space);
	var argument = space < 0 ? null : line.Substring(space + 1).Trim();
	Phone.Print("page -> " + line);
	try
	{
		switch (command)
		{
			case "back": Phone.BackKey(); break;
			case "background": Phone.Background(); break;
			case "foreground": Phone.Foreground(); break;
			case "alarms": Phone.Alarms.FireAll(); break;
			case "camera": Phone.Camera(argument == "cancel" ? null : argument); break;
			case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(argument ?? "1"))); break;
			case "quit": Phone.Quit(); break;
			default:
				var call = Phone.Call(command, argument);
				pending.Add(call.ContinueWith(t =>
				{
					if (t.IsCompletedSuccessfully && t.Result != null) Phone.Print(command + " returned " + t.Result);
				}));
				break;
		}
	}
	catch (Exception ex)
	{
		Phone.Print("error: " + ex.Message);
	}
}

// Let the app finish what the page asked for: the calls, the main thread, and what they send.
Task.WaitAll(pending.ToArray(), TimeSpan.FromSeconds(60));
var quiet = DateTime.UtcNow;
var count = Phone.Scripts.Count;
var end = DateTime.UtcNow.AddSeconds(30);
while (!quit.IsSet && DateTime.UtcNow < end && DateTime.UtcNow - quiet < TimeSpan.FromSeconds(1.5))
{
	Thread.Sleep(100);
	Phone.MainThread.WaitIdle();
	if (Phone.Scripts.Count != count) { count = Phone.Scripts.Count; quiet = DateTime.UtcNow; }
}
