// The example: plays the phone and its user on a console. It starts MainActivity, then reads one command a line
// (page, set, tap, tab, back, push, token, quit); after each it waits until the app is idle and prints what changed.
// Usage: dotnet run --project example -- [server-url] [storage-url] [data-folder]
//        (or EVDEVIO_SERVER, EVDEVIO_STORAGE, EVDEVIO_DATA; EVDEVIO_NOTIFICATIONS=off: the device does not let the app notify)
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Evdevio.Droid;
using Plugin.FirebasePushNotification;
using StandIn;
using Xamarin.Forms;

// A command-line argument at position i wins, then the environment variable, then the fallback;
// with a single argument, Arg(1, ...) reads EVDEVIO_STORAGE and falls back to the local storage
// address.
string Arg(int i, string env, string fallback) => args.Length > i ? args[i] : Environment.GetEnvironmentVariable(env) ?? fallback;

Phone.DataFolder = Arg(2, "EVDEVIO_DATA", Path.Combine(Path.GetTempPath(), "evdevio-example"));
// Notifications stay on unless the variable is exactly "off"; an unset variable or any other value
// leaves them enabled.
Phone.NotificationsEnabled = Environment.GetEnvironmentVariable("EVDEVIO_NOTIFICATIONS") != "off";
Phone.Screen = (line, asks) =>
{
    Console.WriteLine(line);
    return asks ? Console.ReadLine() : null;
};
Evdevio.Helpers.Settings.IndirizzoServer = Arg(0, "EVDEVIO_SERVER", "http://127.0.0.1:5271");
Evdevio.Helpers.Settings.IndirizzoStorage = Arg(1, "EVDEVIO_STORAGE", "http://127.0.0.1:10000/devstoreaccount1");

var activity = new MainActivity();
activity.Create();
// Startup work is run to completion first, so the first page reported is the one the app settles
// on.
Phone.RunUntilIdle();
// The last page reported, compared by reference in ShowChanges; a new instance of the same page
// type counts as a change.
Page shown = null;
ShowChanges();

string command;
// ReadLine gives null at the end of input, which ends the loop the same way quit does.
while ((command = Console.ReadLine()) != null)
{
    // At most three words: the command, a name and the rest, so a value may hold spaces; "set Nome
    // Mario Rossi" sets Nome to "Mario Rossi".
    var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    // Taken before the command runs, so set and tap act on the view model of the page shown now;
    // with no page it is null, and the reflection calls throw into the catch below.
    var viewModel = ViewModelOf();
    try
    {
        switch (words[0])
        {
            case "quit":
                return;
            case "page":
                PrintPage();
                // Nothing ran, so the idle wait and the change report are skipped; the
                // unknown-command branch does the same.
                continue;
            case "set":
                var property = viewModel.GetType().GetProperty(words[1]);
                // With no value, an empty string is converted to the property's type; a value such
                // as Items[1] is first replaced by Parameter with that element of a list property.
                property.SetValue(viewModel, Xamarin.Forms.Xaml.ValueConverter.Convert(words.Length > 2 ? Parameter(words[2]) : "", property.PropertyType, words[1]));
                break;
            case "tap":
                var target = ((ICommand)viewModel.GetType().GetProperty(words[1]).GetValue(viewModel));
                var parameter = words.Length > 2 ? Parameter(words[2]) : null;
                // A command whose CanExecute is false for this parameter is skipped without any
                // message.
                if (target.CanExecute(parameter))
                    target.Execute(parameter);
                break;
            case "back":
                activity.OnBackPressed();
                break;
            case "push":
                // Splits the whole line on single spaces, so "push a=1 b" gives {a: "1", b: ""}; a
                // repeated key makes ToDictionary throw, which the catch reports.
                CrossFirebasePushNotification.OpenNotification(command.Split(' ').Skip(1).Select(p => p.Split('=', 2))
                    .ToDictionary(p => p[0], p => (object)(p.Length > 1 ? p[1] : "")));
                break;
            case "tab":
                // This fails unless the current page's parent is a TabbedPage: another parent
                // fails the cast, and a null parent fails at Children; First also throws when no
                // tab has that class name.
                var tabs = (TabbedPage)Application.Current.CurrentPage.Parent;
                tabs.CurrentPage = tabs.Children.First(c => c.GetType().Name == words[1]);
                break;
            case "token":
                // With no token word, an empty string is sent as the new token.
                CrossFirebasePushNotification.RefreshToken(words.Length > 1 ? words[1] : "");
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                continue;
        }
    }
    catch (Exception ex)
    {
        // Exceptions thrown inside a reflected setter or getter arrive wrapped, so the inner
        // message is printed when there is one.
        Console.WriteLine("error: " + (ex.InnerException ?? ex).Message);
    }
    // Queued work triggered by the command finishes before the exit check and the change report.
    Phone.RunUntilIdle();
    // A finishing activity ends the example; back reaches the activity's own OnBackPressed when
    // the app does not handle it.
    if (activity.IsFinishing)
    {
        Console.WriteLine("exit");
        return;
    }
    ShowChanges();
}

object ViewModelOf() => Application.Current.CurrentPage?.BindingContext;

void ShowChanges()
{
    var page = Application.Current?.CurrentPage;
    // Prints only when the page changed; when no page is shown, both names print as empty.
    if (page != shown)
        Console.WriteLine("page: " + page?.GetType().Name + " " + page?.BindingContext?.GetType().Name);
    shown = page;
}

object Parameter(string text)
{
    // Matches text such as "Items[2]": a word, then a decimal index in brackets. If the word names
    // an enumerable property of the current view model, that element is returned, and an index
    // past the end throws. Any other text is returned unchanged.
    var match = Regex.Match(text, @"^(\w+)\[(\d+)\]$");
    var viewModel = ViewModelOf();
    if (match.Success && viewModel.GetType().GetProperty(match.Groups[1].Value)?.GetValue(viewModel) is IEnumerable items)
        return items.Cast<object>().ElementAt(int.Parse(match.Groups[2].Value));
    return text;
}

void PrintPage()
{
    var page = Application.Current.CurrentPage;
    var vm = page?.BindingContext;
    Console.WriteLine(page?.GetType().Name + " " + vm?.GetType().Name);
    if (vm == null)
        return;
    // Indexers are left out because GetValue without index arguments would throw for them.
    var properties = vm.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).ToList();
    foreach (var p in properties.Where(p => !typeof(ICommand).IsAssignableFrom(p.PropertyType)))
    {
        object value;
        // A getter that throws is shown as an error value instead of stopping the listing.
        try { value = p.GetValue(vm); } catch (Exception ex) { value = "error " + (ex.InnerException ?? ex).Message; }
        // Strings are enumerable too, so they are excluded here to print as one value, not as
        // characters.
        if (value is IEnumerable items && !(value is string))
        {
            var list = items.Cast<object>().ToList();
            Console.WriteLine("  " + p.Name + ": " + list.Count);
            for (var i = 0; i < list.Count; i++)
                Console.WriteLine("    [" + i + "] " + Scalars(list[i]));
        }
        else
            Console.WriteLine("  " + p.Name + " = " + value);
    }
    // Commands are listed by name only, for use with tap.
    Console.WriteLine("  commands: " + string.Join(" ", properties.Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType)).Select(p => p.Name)));
}

// A null or scalar item prints via ToString; any other item prints its scalar, non-indexed
// properties as Name=value pairs separated by spaces.
static string Scalars(object item)
{
    if (item == null || IsScalar(item.GetType()))
        return item?.ToString();
    return string.Join(" ", item.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && IsScalar(p.PropertyType))
        .Select(p => p.Name + "=" + p.GetValue(item)));
}

// Any Nullable<T> counts as scalar, whatever T is, and so does an ImageSource, which then prints
// through its ToString.
static bool IsScalar(Type type)
    => type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
       || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || Nullable.GetUnderlyingType(type) != null || typeof(ImageSource).IsAssignableFrom(type);
