// The host's part (a phone's launcher and screen, for the phone stand-in of stubs/Android): starts the app's launcher
// activity, then reads one user action a line from standard input and, after each, prints the screen as text: the
// activity's title, its views in layout order (id name, text, state; list rows numbered from 1), the dialogs shown
// and the notifications posted (numbered from 1). What the phone records (browser, clipboard, analytics) is printed
// by the phone as it happens. End of input quits. Type "help" for the commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace NordeRex.PhoneHost
{
    /// <summary>
    /// Main reads one command a line, Execute turns it into a call on Phone, and Run prints the
    /// screen after each; Find and Screen walk the same front windows, reading views only through
    /// Phone.Run.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Printed by "help"; the command words listed here must stay in step with the cases in
        /// Execute and the checks for quit and help in Main.
        /// </summary>
        const string Help =
            "tap <id or text> [row]   tap a view (in list row n; a list's own id with n taps that row)\n" +
            "toggle <id> [row]        toggle a switch or check box\n" +
            "button <ok|cancel|text>  press a button of the dialog in front\n" +
            "back                     the Back key\n" +
            "up                       the action bar's up arrow\n" +
            "open <uri>               open a link from outside the app, e.g. open examplesupplies://open\n" +
            "push <file.json>         deliver a push data message (a JSON object of strings), e.g. push ink.json\n" +
            "notification <n>         tap notification n\n" +
            "wifi on|off              turn Wi-Fi on or off\n" +
            "launch                   tap the app's icon (after Back closed it)\n" +
            "wait <seconds>           let background work run, then show the screen again\n" +
            "help, quit";

        static int Main()
        {
            // With input redirected, no prompt is written and each command is echoed instead, so a
            // transcript from a file shows each command beside its output.
            bool echo = Console.IsInputRedirected;
            // The launch goes through Run like every later command, so the first screen is printed
            // before any input is read.
            Run(() => Phone.Launch());
            string line;
            while ((line = Prompt(echo)) != null)
            {
                // A "#" at the start or after a space begins a comment.
                var words = (" " + line).Split(" #")[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // The leading space lets a "#" at the very start match " #"; e.g. "tap Save #done"
                // gives ["tap","Save"], and "#note" gives no words, which is skipped here without
                // redrawing the screen.
                if (words.Length == 0)
                {
                    continue;
                }
                if (echo)
                {
                    Console.WriteLine("> " + string.Join(' ', words));
                }
                // Only the command word is lowercased; arguments keep their case, so the text
                // given to tap must match a view's text exactly.
                string command = words[0].ToLowerInvariant();
                if (command == "quit" || command == "exit")
                {
                    break;
                }
                if (command == "help")
                {
                    Console.WriteLine(Help);
                    continue;
                }
                // The command word is dropped, so Execute gets only the arguments.
                Run(() => Execute(command, words.Skip(1).ToArray()));
            }
            return 0;
        }

        /// <summary>
        /// ReadLine returns null at end of input, which ends the loop in Main and quits with 0.
        /// </summary>
        static string Prompt(bool echo)
        {
            if (!echo)
            {
                Console.Write("> ");
            }
            return Console.ReadLine();
        }

        /// <summary>
        /// Does the action, lets the app settle and prints the screen; a fault or a crash of the app is printed.
        /// </summary>
        static void Run(Action action)
        {
            try
            {
                action();
                Phone.WaitIdle(700);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
            // The two try blocks are separate: a failing command still gets the screen printed,
            // and a failure while building the screen is reported instead of ending the loop.
            try
            {
                Console.Write(Phone.Run(Screen));
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
        }

        static void Execute(string command, string[] args)
        {
            // All arguments are rejoined with single spaces, so view text holding runs of spaces
            // can never match.
            string arg = string.Join(' ', args);
            switch (command)
            {
                case "tap":
                case "toggle":
                    int row = 0;
                    // A trailing integer is taken as the row only after at least one other word;
                    // e.g. "tap Delete 3" gives arg "Delete" and row 3, while "tap 3" looks for a
                    // view named or reading "3".
                    if (args.Length > 1 && int.TryParse(args[^1], out row))
                    {
                        arg = string.Join(' ', args[..^1]);
                    }
                    var view = Phone.Run(() => Find(arg, row));
                    // The type is checked before tapping, so a toggle of anything else leaves the
                    // app untouched.
                    if (command == "toggle" && !(view is CompoundButton))
                    {
                        throw new ArgumentException(arg + " is not a switch or check box");
                    }
                    // A false from Phone.Tap becomes an exception through Report, which Run prints
                    // after "! ".
                    Report(Phone.Tap(view), "nothing took the tap (hidden, disabled or not tappable)");
                    break;
                case "button":
                    var button = Phone.Run(() =>
                    {
                        var dialog = Phone.Dialogs.LastOrDefault() as AlertDialog ?? throw new ArgumentException("no dialog is shown");
                        // -1 and -2 are the positive and negative button ids (DialogButtonType);
                        // any other argument gives 0, and the button is then matched by exact
                        // text, so "button Delete" finds whichever of the two reads "Delete".
                        int which = arg == "ok" ? -1 : arg == "cancel" ? -2 : 0;
                        return which != 0 ? dialog.GetButton(which) : new[] { -1, -2 }.Select(dialog.GetButton).FirstOrDefault(b => b?.Text == arg);
                    }) ?? throw new ArgumentException("the dialog has no such button");
                    Phone.Tap(button);
                    break;
                case "back":
                    Phone.Back();
                    break;
                case "up":
                    Report(Phone.Up(), "no up arrow on this screen");
                    break;
                case "open":
                    Phone.OpenLink(arg);
                    break;
                case "push":
                    // A path that does not exist as given is tried beside the program, so "push
                    // ink.json" finds a file copied next to the host.
                    string path = File.Exists(arg) ? arg : Path.Combine(AppContext.BaseDirectory, arg);
                    using (var json = JsonDocument.Parse(File.ReadAllText(path)))
                    {
                        // Data messages carry strings; a nested object is taken as its JSON text.
                        Phone.DeliverPush(json.RootElement.EnumerateObject().ToDictionary(p => p.Name,
                            p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText()));
                    }
                    break;
                case "notification":
                    // Screen numbers notifications from 1, so n becomes a 0-based index
                    // ("notification 1" is index 0); a non-number throws in int.Parse and is
                    // printed by Run.
                    int index = int.Parse(arg) - 1;
                    Report(index >= 0 && index < Phone.Notifications.Count, "no notification " + arg);
                    Phone.TapNotification(index);
                    break;
                case "launch":
                    Phone.Launch();
                    break;
                case "wifi":
                    // Any argument other than exactly "on" turns Wi-Fi off.
                    Phone.Run(() => Android.Net.ConnectivityManager.WifiConnected = arg == "on");
                    break;
                case "wait":
                    // Fractions are allowed, e.g. "wait 1.5"; after the sleep Run still waits for
                    // idle and prints the screen.
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg)));
                    break;
                default:
                    // The exception is printed by Run, and the screen is still printed after it.
                    throw new ArgumentException("unknown command " + command + " (type help)");
            }
        }

        static void Report(bool done, string otherwise)
        {
            if (!done)
            {
                throw new InvalidOperationException(otherwise);
            }
        }

        #region finding and printing views (on the phone's main thread)

        /// <summary>
        /// The window in front: the front dialog's view and buttons, else the current activity's content.
        /// </summary>
        static IEnumerable<View> FrontRoots()
        {
            // Only the last dialog counts as in front; while any dialog shows, the activity's
            // views beneath are not searched.
            var dialog = Phone.Dialogs.LastOrDefault();
            if (dialog == null)
            {
                var activity = Phone.CurrentActivity;
                return activity == null ? new View[0] : new[] { activity.FindViewById(Android.Resource.Id.Content) };
            }
            var alert = dialog as AlertDialog;
            // Searched in order: the custom view, then the positive and negative buttons; a dialog
            // that is not an AlertDialog yields only nulls, which are filtered out, so nothing in
            // it can be found.
            return new[] { alert?.View }.Concat(new[] { -1, -2 }.Select(b => alert?.GetButton(b))).Where(v => v != null);
        }

        /// <summary>
        /// Every view under the root, with its list row number (0 outside a list).
        /// </summary>
        static IEnumerable<(View view, int row)> Walk(View view, int row)
        {
            // Pre-order: each view comes before its children, so Find's first match is the one
            // highest and earliest in the tree.
            yield return (view, row);
            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    // A ListView's children get their 1-based position as row and pass it to all
                    // their descendants, so a button inside the second row has row 2; a nested
                    // list renumbers its own children.
                    foreach (var item in Walk(group.GetChildAt(i), view is ListView ? i + 1 : row))
                    {
                        yield return item;
                    }
                }
            }
        }

        static View Find(string name, int row)
        {
            var views = FrontRoots().SelectMany(r => Walk(r, 0)).ToList();
            // Id names win; text is compared only when no view has that id name.
            var named = views.Where(v => Phone.IdName(v.view.Id) == name).ToList();
            if (named.Count == 0)
            {
                named = views.Where(v => (v.view as TextView)?.Text == name).ToList();
            }
            if (row > 0)
            {
                // If the name matched a ListView, the row picks its child directly (row 2 is
                // GetChildAt(1)); otherwise the first match in that row is taken, and a missing
                // one is a default tuple whose null view falls through to the throw.
                var list = named.Select(v => v.view).OfType<ListView>().FirstOrDefault();
                return list?.GetChildAt(row - 1) ?? named.FirstOrDefault(v => v.row == row).view ??
                    throw new ArgumentException("no " + name + " in row " + row);
            }
            // A shown match is preferred, but a hidden one is still returned, so tapping it fails
            // in Phone.Tap with the "nothing took the tap" message.
            return named.Select(v => v.view).FirstOrDefault(v => v.IsShown) ?? named.FirstOrDefault().view ??
                throw new ArgumentException("no view " + name + (Phone.Dialogs.Count > 0 ? " in the dialog in front" : " on the screen"));
        }

        static string Screen()
        {
            var text = new StringBuilder();
            var activity = Phone.CurrentActivity;
            if (activity == null)
            {
                text.AppendLine("== (no activity: the app is closed) ==");
            }
            else
            {
                // "[up arrow]" appears only for an AppCompatActivity whose action bar has
                // DisplayHomeAsUp set.
                bool up = activity is Android.Support.V7.App.AppCompatActivity compat &&
                    (compat.SupportActionBar.DisplayOptions & Android.Support.V7.App.ActionBar.DisplayHomeAsUp) != 0;
                text.AppendLine("== " + activity.Title + " (" + activity.GetType().Name + ")" + (up ? " [up arrow]" : "") + " ==");
                PrintView(text, activity.FindViewById(Android.Resource.Id.Content), 1);
            }
            // Dialogs print in Phone.Dialogs order, so the front one, which "button" acts on, is
            // last.
            foreach (var dialog in Phone.Dialogs)
            {
                var alert = dialog as AlertDialog;
                text.AppendLine(string.IsNullOrEmpty(alert?.Title) ? "-- dialog --" : "-- dialog: " + Clip(alert.Title) + " --");
                if (!string.IsNullOrEmpty(alert?.Message))
                {
                    text.AppendLine("  " + Clip(alert.Message, 1000));
                }
                if (alert?.View != null)
                {
                    PrintView(text, alert.View, 1);
                }
                // Each button is labelled with the word the "button" command accepts, e.g. "[ok]
                // Save" can be pressed with "button ok" or "button Save".
                var buttons = new[] { (-1, "ok"), (-2, "cancel") }.Where(b => alert?.GetButton(b.Item1) != null)
                    .Select(b => "[" + b.Item2 + "] " + alert.GetButton(b.Item1).Text).ToList();
                if (buttons.Count > 0)
                {
                    text.AppendLine("  buttons: " + string.Join("  ", buttons));
                }
            }
            var notifications = Phone.Notifications;
            for (int i = 0; i < notifications.Count; i++)
            {
                var extras = notifications[i].Extras;
                // Numbered from 1 to match "notification n".
                text.AppendLine("-- notification " + (i + 1) + ": " + extras.GetString(Notification.ExtraTitle) + " | " + Clip(extras.GetString(Notification.ExtraText), 1000));
            }
            return text.ToString();
        }

        /// <summary>
        /// A line for each view with an id or text (layouts without an id add no line), children indented; a hidden
        /// view is listed without its children.
        /// </summary>
        static void PrintView(StringBuilder text, View view, int depth)
        {
            string name = Phone.IdName(view.Id);
            // A layout without an id name adds no line, and its children stay at the same depth as
            // it would have had.
            bool line = name != null || view is TextView || view is ProgressBar;
            if (line)
            {
                var states = new List<string>();
                if (view.Visibility != ViewStates.Visible)
                {
                    states.Add("hidden");
                }
                if (!view.Enabled)
                {
                    states.Add("disabled");
                }
                if (view is CompoundButton compound)
                {
                    states.Add(compound.Checked ? "checked" : "unchecked");
                }
                text.Append(new string(' ', depth * 2)).Append(name ?? "-").Append(" (").Append(view.GetType().Name).Append(')');
                if (view is TextView textView && textView.Text.Length > 0)
                {
                    text.Append(" \"").Append(Clip(textView.Text)).Append('"');
                }
                text.AppendLine(states.Count > 0 ? " [" + string.Join(", ", states) + "]" : "");
                // A hidden view's children are skipped even when they are visible themselves.
                if (view.Visibility != ViewStates.Visible)
                {
                    return;
                }
            }
            if (view is ViewGroup group)
            {
                int inner = line ? depth + 1 : depth;
                for (int i = 0; i < group.ChildCount; i++)
                {
                    if (view is ListView)
                    {
                        // The label sits at the list's child depth and the row's views one level
                        // deeper; the numbers match Walk, so "tap <id> 2" reaches what "row 2:"
                        // shows.
                        text.Append(new string(' ', inner * 2)).AppendLine("row " + (i + 1) + ":");
                    }
                    PrintView(text, group.GetChildAt(i), view is ListView ? inner + 1 : inner);
                }
            }
        }

        /// <summary>
        /// The text on one line, cut after max characters.
        /// </summary>
        static string Clip(string text, int max = 120)
        {
            // Splitting with null separators splits on any whitespace, so newlines and runs of
            // spaces become single spaces; null becomes empty.
            text = string.Join(' ', (text ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            // E.g. 150 characters with the default max of 120 give the first 120 followed by "…
            // (150 characters)".
            return text.Length <= max ? text : text.Substring(0, max) + "… (" + text.Length + " characters)";
        }

        #endregion
    }
}
