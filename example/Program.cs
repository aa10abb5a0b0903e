// The host's part of a phone, and no more: it creates the app and starts its launcher activity on the Android
// stand-in, then turns each typed command into what Android would deliver, and prints the screen after each.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace ObbeRio.Example
{
    /// <summary>
    /// Main reads one command per line from standard input, Execute carries it out, and Show
    /// settles the app and prints the screen. A failing command only prints a line starting with "!
    /// ", so a script keeps going.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The help command prints this as it stands. Quit is handled in Main and every other
        /// command listed here has a case in Execute, so the text and the switch must change
        /// together.
        /// </summary>
        private const string Help = @"commands:
  tap ID | longtap ID               tap (or long-tap) the view with that id name
  type ID TEXT                      type TEXT into the view
  check ID | uncheck ID             check or uncheck a box
  menu ID                           pick an item of the popup, options, toolbar or navigation menu (home = up)
  item LIST N [ID]                  tap item N of the list LIST (or the view ID inside it); longitem LIST N [ID]
  button positive|negative|neutral  press a button of the dialog
  pick N                            pick item N of the dialog's list
  touch ID down|move|up [X Y]       touch the view (at X Y, in screen pixels)
  drop ID [X Y]                     drop what is being dragged on the view (at X Y inside it)
  slide ID N                        drag the seek bar's thumb to N
  action                            press the action of the snackbar
  speak PHRASE                      hand back a speech result
  back                              press Back
  wait [MS]                         let the app run (default until idle)
  screen | help | quit";

        public static int Main(string[] args)
        {
            AndroidHost.ThrowOnUnhandledException = false;
            AndroidHost.Start(typeof(ObbeRio.Droid.HsMobileApp).Assembly);
            // The first screen is printed before any command is read.
            Show();
            Console.WriteLine("(type help for the commands)");
            string line;
            // ReadLine gives null at the end of input, so a piped script of commands ends the loop
            // and Main returns 0.
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped with no echo and no new
                // screen, so a script can carry comments.
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                // quit leaves the loop before Show, so no last screen is printed.
                if (line == "quit")
                {
                    break;
                }
                try
                {
                    // A line splits into at most three words and the third keeps the rest of the
                    // line, so "type name Ann Lee" types "Ann Lee". Repeated spaces give no empty
                    // words.
                    Execute(line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
                Show();
            }
            return 0;
        }

        private static void Execute(string[] words)
        {
            // This is everything after the command word: "item list 2 name" gives "list 2 name".
            // The item, touch and drop commands split it again because they take more than two
            // arguments.
            string rest = words.Length > 1 ? string.Join(" ", words.Skip(1)) : "";
            switch (words[0])
            {
                case "tap":
                    // View is called inside the lambda, so the lookup and the click happen in the
                    // same Run call.
                    AndroidHost.Run(() => View(words[1]).PerformClick());
                    break;
                case "longtap":
                    AndroidHost.Run(() => View(words[1]).PerformLongClick());
                    break;
                case "type":
                    // With no text the field is set to "", so "type name" clears it.
                    AndroidHost.Run(() => ((TextView)View(words[1])).Text = words.Length > 2 ? words[2] : "");
                    break;
                case "check":
                case "uncheck":
                    // One case serves both words, and Checked becomes true only for check.
                    AndroidHost.Run(() => ((CompoundButton)View(words[1])).Checked = words[0] == "check");
                    break;
                case "menu":
                    Expect(AndroidHost.SelectMenuItem(words[1]), "no menu item " + words[1]);
                    break;
                case "item":
                case "longitem":
                    var parts = rest.Split(' ');
                    AndroidHost.Run(() =>
                    {
                        var list = (ViewGroup)View(parts[0]);
                        // N counts the list's child views from 0, so "item list 0" taps the first
                        // one. A word that is not a number makes int.Parse throw.
                        var item = list.GetChildAt(int.Parse(parts[1]));
                        Expect(item != null, "no item " + parts[1]);
                        // A third word looks for a view with that id inside the item, so "item
                        // list 2 delete" taps the delete view of the third child. Without it the
                        // item itself is tapped.
                        var target = parts.Length > 2 ? item.FindViewById(ResourceCatalog.GetId("Id", parts[2])) : item;
                        Expect(target != null, "no view " + rest);
                        if (words[0] == "item")
                        {
                            target.PerformClick();
                        }
                        else
                        {
                            target.PerformLongClick();
                        }
                    });
                    break;
                case "button":
                    // Enum.Parse ignores case and also takes the numeric values, so "button
                    // Positive" and "button -1" press the same button. An unknown name throws and
                    // Main prints it.
                    Expect(AndroidHost.PressDialogButton(Enum.Parse<DialogButtonType>(words[1], true)), "no such dialog button");
                    break;
                case "pick":
                    Expect(AndroidHost.PickDialogItem(int.Parse(words[1])), "no such dialog item");
                    break;
                case "touch":
                    var touch = rest.Split(' ');
                    // Any word other than down or move sends Up.
                    var action = touch[1] == "down" ? MotionEventActions.Down : touch[1] == "move" ? MotionEventActions.Move : MotionEventActions.Up;
                    // Coordinates count only when both are given, so "touch pad down 10" touches
                    // at 0,0.
                    AndroidHost.Touch(View(touch[0]), action, touch.Length > 3 ? float.Parse(touch[2]) : 0, touch.Length > 3 ? float.Parse(touch[3]) : 0);
                    break;
                case "drop":
                    var point = rest.Split(' ');
                    // Here too both X and Y are needed; with one or none the drop is at 0,0.
                    Expect(AndroidHost.DropOn(View(point[0]), point.Length > 2 ? float.Parse(point[1]) : 0, point.Length > 2 ? float.Parse(point[2]) : 0), "nothing is dragged");
                    break;
                case "slide":
                    AndroidHost.Run(() => ((SeekBar)View(words[1])).SlideTo(int.Parse(words[2])));
                    break;
                case "action":
                    Expect(AndroidHost.PressMessageAction(), "no snackbar action");
                    break;
                case "speak":
                    // The whole phrase after speak is handed back, so "speak hello there" gives
                    // "hello there".
                    Expect(AndroidHost.DeliverSpeechResult(rest), "nobody is listening");
                    break;
                case "back":
                    AndroidHost.PressBack();
                    break;
                case "wait":
                    // Without a number 300 is passed, the same value Show uses after every
                    // command, and Show runs again after this one.
                    AndroidHost.RunUntilIdle(words.Length > 1 ? int.Parse(words[1]) : 300);
                    break;
                case "screen":
                    // Nothing to do here, because Main prints the screen after every command.
                    break;
                case "help":
                    Console.WriteLine(Help);
                    break;
                default:
                    // An unknown word prints its own line rather than throwing, and the screen is
                    // still printed after it.
                    Console.WriteLine("! unknown command; type help");
                    break;
            }
        }

        // The view with that id the user can see (a list holds one per item), else the first one
        private static View View(string idName)
        {
            var id = ResourceCatalog.GetId("Id", idName);
            // A shown dialog's content is searched before the activity's, so an id used in both
            // finds the dialog's view.
            var root = AndroidHost.CurrentDialog?.ContentView ?? AndroidHost.CurrentActivity?.ContentView;
            // The first search skips views whose IsShown is false. AndroidHost.FindView decides
            // only when that search finds nothing.
            var view = AndroidHost.AllViews(root).FirstOrDefault(shown => shown.Id == id && shown.IsShown) ?? AndroidHost.FindView(idName);
            Expect(view != null, "no view " + idName + " on this screen");
            return view;
        }

        /// <summary>
        /// Main catches the InvalidOperationException this throws and prints it after "! ", which
        /// ends only the current command.
        /// </summary>
        private static void Expect(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Counts how many of AndroidHost.UnhandledExceptions have been printed. Skip uses it so
        /// each one is printed once, as long as the host only appends to that list.
        /// </summary>
        private static int exceptionsShown;

        private static void Show()
        {
            // Queued work runs first, such as the dismiss and cancel listeners that Dialog posts,
            // so the printed screen shows their effects.
            AndroidHost.RunUntilIdle(300);
            foreach (var exception in AndroidHost.UnhandledExceptions.Skip(exceptionsShown))
            {
                exceptionsShown++;
                Console.WriteLine("! the app threw " + exception.GetType().Name + ": " + exception.Message);
            }
            Console.Write(AndroidHost.DescribeScreen());
            var intent = AndroidHost.LastOutsideIntent;
            // This line is printed after every command for as long as the host keeps the intent
            // set, not just once.
            if (intent != null)
            {
                Console.WriteLine("-- last intent to another app: " + intent);
            }
        }
    }
}
