// The phone stand-in's console: starts the app, then takes one command a line from standard input
// (see the README; '#' starts a comment); what the app does on the phone (sounds, vibrations, ads, mail, ...) is printed as it
// happens.
using System;
using System.IO;
using System.Linq;
using AndroidDevice;
using Xamarin.Forms;

var data = Path.Combine(AppContext.BaseDirectory, "data");
for (var i = 0; i < args.Length - 1; i++)
    if (args[i] == "--data")
        data = args[i + 1];

var phone = Phone.Start(data);
Console.WriteLine("ready");
string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Split('#')[0].Trim();
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    double N(int index) => double.Parse(words[index], System.Globalization.CultureInfo.InvariantCulture);
    try
    {
        switch (words[0])
        {
            case "show": Console.Write(phone.Show()); break;
            case "shot": phone.Shot(words[1]); Console.WriteLine($"saved {words[1]}"); break;
            case "tap": phone.Tap(N(1), N(2)); break;
            case "drag": phone.Drag(Enumerable.Range(0, (words.Length - 1) / 2).Select(i => new Point(N(1 + 2 * i), N(2 + 2 * i))).ToArray()); break;
            case "type": phone.Type(words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1) : ""); break;
            case "scroll": phone.Scroll(N(1), N(2), N(3)); break;
            case "back": phone.Back(); break;
            case "sleep": phone.Sleep(); break;
            case "resume": phone.Resume(); break;
            case "wait": phone.Wait((int)N(1)); break;
            case "quit": phone.Quit(); Console.WriteLine("the activity is destroyed"); return;
            default: Console.WriteLine($"unknown command: {words[0]}"); break;
        }
    }
    catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
    {
        Console.WriteLine($"bad command: {line}");
    }
    if (phone.Activity.IsDestroyed)
    {
        Console.WriteLine("the activity finished");
        return;
    }
}
phone.Quit();
