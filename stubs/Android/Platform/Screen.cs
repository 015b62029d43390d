// Stand-in for the phone's display and touch: the text screen. After each step it prints the page in front
// (the top modal, else the open menu, else the top of the detail's navigation stack) with its readable and
// usable elements numbered, then reads one command a line from standard input:
//   N          taps item N            N text     types text into item N and completes it
//   back       the back button        menu       opens or closes the flyout menu
//   offline    network off            online     network on (the Xamarin.Essentials stand-in)
//   push URL   opens a push notification carrying URL (the OneSignal stand-in)      quit
// Alerts, action sheets and prompts of Xamarin.Forms pages are shown here and the next line answers them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Android.Widget;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        static readonly object subscriber = new object();
        static readonly List<object> dialogs = new List<object>();
        static readonly List<Item> items = new List<Item>();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly Dictionary<string, MethodInfo> getters = new Dictionary<string, MethodInfo>();
        static List<Page> shown = new List<Page>();
        static Application app;
        static WatchedWriter output;
        static bool subscribed;
        static long timers;
        static bool quit;
        static int idleWorkers;

        // How long the screen waits for the app to go quiet after a step, and at most.
        public static TimeSpan QuietTime { get; set; } = TimeSpan.FromMilliseconds(150);

        public static TimeSpan SettleLimit { get; set; } = TimeSpan.FromSeconds(10);

        // The quiet time after a step that started timers (a short delay before a page updates, say).
        public static TimeSpan TimerQuietTime { get; set; } = TimeSpan.FromMilliseconds(700);

        // What FormsAppCompatActivity.LoadApplication does: shows the app on this screen and sends it Start.
        internal static void Load(Application application)
        {
            Application.Current = application;
            app = application;
            shown = new List<Page>();
            lock (dialogs)
            {
                dialogs.Clear();
            }
            timers = System.Threading.Timer.ActiveCount;
            MainQueue.ThreadId = Thread.CurrentThread.ManagedThreadId;
            if (!subscribed)
            {
                subscribed = true;
                DiagnosticListener.AllListeners.Subscribe(new Network());
                MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => Show(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) => Show(args));
                MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, args) => Show(args));
            }
            application.PropertyChanged += (sender, e) =>
            {
                // A new main page takes the whole screen: the modals shown over the old one go.
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    var navigation = application.MainPage?.Navigation;
                    while (navigation != null && navigation.ModalStack.Count > 0)
                    {
                        navigation.PopModalAsync(false);
                    }
                }
            };
            MainQueue.RunHere(application.SendStart);
        }

        // A launch starts here: pool threads already busy before the app starts (a test host's, say) are not its work.
        internal static void Restart()
        {
            MainQueue.Restart();
            idleWorkers = BusyWorkers();
        }

        internal static void Quit()
        {
            quit = true;
        }

        // Runs the screen on Console.In and Console.Out until quit or the end of input.
        public static void Run()
        {
            var oldContext = SynchronizationContext.Current;
            var oldOut = Console.Out;
            output = new WatchedWriter(oldOut);
            Console.SetOut(output);
            SynchronizationContext.SetSynchronizationContext(MainQueue.Context);
            MainQueue.ThreadId = Thread.CurrentThread.ManagedThreadId;
            quit = false;
            try
            {
                while (!quit)
                {
                    Settle(timers);
                    try
                    {
                        Print();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[unhandled exception] " + e);
                    }
                    var line = Console.In.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    Console.WriteLine("> " + line);
                    timers = System.Threading.Timer.ActiveCount;
                    try
                    {
                        Execute(line.Trim());
                    }
                    catch (FormatException)
                    {
                        Console.WriteLine("(cannot read " + Quote(line) + ")");
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[unhandled exception] " + e);
                    }
                }
                if (!quit)
                {
                    Settle(timers);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(oldContext);
                Console.SetOut(oldOut);
            }
        }

        static void Show(object dialog)
        {
            lock (dialogs)
            {
                dialogs.Add(dialog);
            }
        }

        static object Dialog
        {
            get
            {
                lock (dialogs)
                {
                    return dialogs.FirstOrDefault();
                }
            }
        }

        // Pumps the main queue until it is idle, no async handler or web request is running (or a dialog waits
        // for an answer), and for QuietTime (TimerQuietTime when the step started timers) nothing was written and
        // no more pool threads than before the launch were busy; at most SettleLimit.
        static void Settle(long timersBefore)
        {
            var clock = Stopwatch.StartNew();
            var quietSince = clock.Elapsed;
            var written = output.Written;
            while (clock.Elapsed < SettleLimit)
            {
                var ran = MainQueue.RunPending();
                try
                {
                    ran |= UpdateShown();
                }
                catch (Exception e)
                {
                    Console.WriteLine("[unhandled exception] " + e);
                }
                var workers = BusyWorkers();
                idleWorkers = Math.Min(idleWorkers, workers);
                if (ran || written != output.Written || workers > idleWorkers)
                {
                    written = output.Written;
                    quietSince = clock.Elapsed;
                    if (!ran)
                    {
                        Thread.Sleep(5);
                    }
                    continue;
                }
                var busy = MainQueue.Busy || Network.InFlight > 0 || ThreadPool.PendingWorkItemCount > 0;
                var quiet = System.Threading.Timer.ActiveCount > timersBefore ? TimerQuietTime : QuietTime;
                if ((!busy || Dialog != null) && clock.Elapsed - quietSince >= quiet)
                {
                    return;
                }
                Thread.Sleep(5);
            }
        }

        static int BusyWorkers()
        {
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var available, out _);
            return max - available;
        }

        // The pages on screen: the top modal (else the main page) and the pages it shows.
        static List<Page> ShownPages()
        {
            var pages = new List<Page>();
            var main = app?.MainPage;
            if (main != null)
            {
                AddShown(pages, main.Navigation.ModalStack.LastOrDefault() ?? main);
            }
            return pages;
        }

        static void AddShown(List<Page> pages, Page page)
        {
            if (page == null)
            {
                return;
            }
            pages.Add(page);
            if (page is FlyoutPage flyout)
            {
                AddShown(pages, flyout.Flyout);
                AddShown(pages, flyout.Detail);
            }
            else if (page is NavigationPage navigation)
            {
                AddShown(pages, navigation.CurrentPage);
            }
        }

        // Sends Disappearing to the pages that left the screen and Appearing to those that came on it. The main
        // page and the modals (and what they show) are platform-enabled, so that their alerts are sent.
        static bool UpdateShown()
        {
            var now = ShownPages();
            if (now.SequenceEqual(shown))
            {
                return false;
            }
            var main = app.MainPage;
            var enabled = new List<Page>();
            foreach (var root in new[] { main }.Concat(main.Navigation.ModalStack))
            {
                AddShown(enabled, root);
            }
            foreach (var page in enabled)
            {
                page.IsPlatformEnabled = true;
            }
            var old = shown;
            shown = now;
            foreach (var page in Enumerable.Reverse(old).Where(p => !now.Contains(p)))
            {
                page.SendDisappearing();
            }
            foreach (var page in now.Where(p => !old.Contains(p)))
            {
                page.SendAppearing();
            }
            return true;
        }

        // The page in front and the pages that hold it (their toolbar items show too).
        static List<Page> FrontChain()
        {
            var chain = new List<Page>();
            var main = app?.MainPage;
            Page page = main == null ? null : main.Navigation.ModalStack.LastOrDefault() ?? main;
            while (page != null)
            {
                chain.Add(page);
                if (page is FlyoutPage flyout)
                {
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                }
                else if (page is NavigationPage navigation)
                {
                    page = navigation.CurrentPage;
                }
                else
                {
                    page = null;
                }
            }
            return chain;
        }

        static void Print()
        {
            items.Clear();
            var lines = new List<Line>();
            var dialog = Dialog;
            if (dialog != null)
            {
                PrintDialog(dialog);
                return;
            }
            var chain = FrontChain();
            if (chain.Count == 0)
            {
                Console.WriteLine("=== (no page) ===");
                return;
            }
            var front = chain.Last();
            Console.WriteLine("=== " + front.Title + " ===" + (front.IsBusy ? " (busy)" : ""));
            // The toolbar is the navigation bar's: a page outside a NavigationPage has none.
            foreach (var toolbarItem in chain.Any(p => p is NavigationPage) ? chain.SelectMany(p => p.ToolbarItems) : Enumerable.Empty<ToolbarItem>())
            {
                var menuItem = toolbarItem;
                AddItem(lines, "[toolbar] " + menuItem.Text + Disabled(menuItem.IsEnabled), () =>
                {
                    if (menuItem.IsEnabled)
                    {
                        ((IMenuItemController)menuItem).Activate();
                    }
                }, null);
            }
            Walk(front, lines, null);
            foreach (var line in lines)
            {
                Console.WriteLine(line.Text);
            }
        }

        static void PrintDialog(object dialog)
        {
            if (dialog is AlertArguments alert)
            {
                Console.WriteLine("--- alert: " + alert.Title + " ---");
                WriteMessage(alert.Message);
                if (alert.Accept != null)
                {
                    Console.WriteLine("  1. " + alert.Accept);
                    Console.WriteLine("  2. " + alert.Cancel);
                }
                else
                {
                    Console.WriteLine("  1. " + alert.Cancel);
                }
            }
            else if (dialog is ActionSheetArguments sheet)
            {
                Console.WriteLine("--- choose: " + sheet.Title + " ---");
                var n = 1;
                foreach (var button in SheetButtons(sheet))
                {
                    Console.WriteLine(string.Format("{0,3}. {1}", n++, button));
                }
            }
            else if (dialog is PromptArguments prompt)
            {
                Console.WriteLine("--- prompt: " + prompt.Title + " ---");
                WriteMessage(prompt.Message);
                Console.WriteLine("  (type the answer for " + prompt.Accept + "; an empty line or " + prompt.Cancel + " cancels)"
                    + (string.IsNullOrEmpty(prompt.Placeholder) ? "" : " [" + prompt.Placeholder + "]"));
            }
        }

        static void WriteMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                Console.WriteLine("     " + message.Replace("\n", "\n     "));
            }
        }

        static List<string> SheetButtons(ActionSheetArguments sheet)
        {
            var buttons = new List<string>();
            if (sheet.Destruction != null)
            {
                buttons.Add(sheet.Destruction);
            }
            buttons.AddRange(sheet.Buttons ?? Enumerable.Empty<string>());
            if (sheet.Cancel != null)
            {
                buttons.Add(sheet.Cancel);
            }
            return buttons;
        }

        static void Answer(object dialog, string line)
        {
            var number = int.TryParse(line, out var n) ? n : 0;
            if (dialog is AlertArguments alert)
            {
                if (alert.Accept == null)
                {
                    alert.SetResult(false);
                }
                else if (number == 1 || string.Equals(line, alert.Accept, StringComparison.OrdinalIgnoreCase))
                {
                    alert.SetResult(true);
                }
                else if (number == 2 || string.Equals(line, alert.Cancel, StringComparison.OrdinalIgnoreCase))
                {
                    alert.SetResult(false);
                }
                else
                {
                    Console.WriteLine("(answer 1 or 2)");
                    return;
                }
            }
            else if (dialog is ActionSheetArguments sheet)
            {
                var buttons = SheetButtons(sheet);
                var chosen = number >= 1 && number <= buttons.Count ? buttons[number - 1]
                    : buttons.FirstOrDefault(b => string.Equals(b, line, StringComparison.OrdinalIgnoreCase));
                if (chosen == null)
                {
                    Console.WriteLine("(answer 1 to " + buttons.Count + ")");
                    return;
                }
                sheet.SetResult(chosen);
            }
            else if (dialog is PromptArguments prompt)
            {
                var cancelled = line.Length == 0 || string.Equals(line, prompt.Cancel, StringComparison.OrdinalIgnoreCase);
                prompt.SetResult(cancelled ? null : line);
            }
            lock (dialogs)
            {
                dialogs.Remove(dialog);
            }
        }

        static void Execute(string line)
        {
            var dialog = Dialog;
            if (dialog != null && line.ToLowerInvariant() != "quit")
            {
                Answer(dialog, line);
                return;
            }
            var space = line.IndexOf(' ');
            var word = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? null : line.Substring(space + 1);
            if (int.TryParse(word, out var number))
            {
                if (number < 1 || number > items.Count)
                {
                    Console.WriteLine("(no item " + number + ")");
                }
                else if (rest == null)
                {
                    items[number - 1].Tap();
                }
                else if (items[number - 1].Type != null)
                {
                    items[number - 1].Type(rest);
                }
                else
                {
                    Console.WriteLine("(item " + number + " takes no text)");
                }
                return;
            }
            switch (word.ToLowerInvariant())
            {
                case "":
                    break;
                case "quit":
                    quit = true;
                    break;
                case "back":
                    Back();
                    break;
                case "menu":
                    var flyout = FrontChain().OfType<FlyoutPage>().FirstOrDefault();
                    if (flyout == null)
                    {
                        Console.WriteLine("(no menu)");
                    }
                    else
                    {
                        flyout.IsPresented = !flyout.IsPresented;
                    }
                    break;
                case "offline":
                case "online":
                    CallStandIn("Xamarin.Essentials.Connectivity", "SetOnline", word.ToLowerInvariant() == "online");
                    break;
                case "push":
                    if (false.Equals(CallStandIn("Com.OneSignal.OneSignal", "OpenNotification", rest)))
                    {
                        Console.WriteLine("(no handler for opened notifications)");
                    }
                    break;
                default:
                    Console.WriteLine("(commands: N, N text, back, menu, offline, online, push URL, quit)");
                    break;
            }
        }

        static void Back()
        {
            var main = app?.MainPage;
            if (main == null)
            {
                return;
            }
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    main.Navigation.PopModalAsync();
                }
            }
            else if (!main.SendBackButtonPressed())
            {
                // On a phone, a back press that no page handles ends or hides the activity. Here
                // only this line is printed, and the screen goes on reading commands with the same
                // page in front.
                Console.WriteLine("(back: the app would close)");
            }
        }

        static object CallStandIn(string typeName, string methodName, object argument)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            var method = type?.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
            if (method == null)
            {
                Console.WriteLine("(" + typeName + "." + methodName + " is not loaded)");
                return null;
            }
            return method.Invoke(null, new[] { argument });
        }

        static string Disabled(bool enabled)
        {
            return enabled ? "" : " (disabled)";
        }

        // The padding a renderer left on its control, when there is any.
        static string Padding(global::Android.Views.View view)
        {
            if (view == null || view.PaddingLeft == 0 && view.PaddingTop == 0 && view.PaddingRight == 0 && view.PaddingBottom == 0)
            {
                return "";
            }
            return " (padding " + view.PaddingLeft + "," + view.PaddingTop + "," + view.PaddingRight + "," + view.PaddingBottom + ")";
        }

        static string Quote(string text)
        {
            return "\"" + (text ?? "") + "\"";
        }

        static string Hint(string hint)
        {
            return string.IsNullOrEmpty(hint) ? "" : " [" + hint + "]";
        }

        static Line AddItem(List<Line> lines, string text, Action tap, Action<string> type)
        {
            items.Add(new Item { Tap = tap ?? (() => { }), Type = type });
            var line = new Line { Text = string.Format("{0,3}. {1}", items.Count, text) };
            lines.Add(line);
            return line;
        }

        // Lists the element and what it holds. Inside a row or a tappable view (texts != null) labels go
        // into the row's text; usable elements are numbered in any case.
        static void Walk(Element element, List<Line> lines, List<string> texts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var renderer = element is VisualElement v ? RendererFor(v) : null;
            if (renderer != null)
            {
                var control = renderer.View as TextView;
                var shownText = control != null && control.IsAllCaps ? control.Text?.ToUpperInvariant() : control?.Text;
                var text = element.GetType().Name + ": " + Quote(shownText) + Hint(control?.Hint) + Padding(renderer.View) + Disabled(renderer.View?.Enabled ?? true);
                if (!Describe(element, lines, texts, text))
                {
                    lines.Add(new Line { Text = "     " + text });
                }
                return;
            }
            if (Describe(element, lines, texts, null))
            {
                return;
            }
            var image = ImageName(element);
            if (image != null && texts != null)
            {
                texts.Add(image);
            }
            if (element is View view && Tappable(view))
            {
                var row = AddItem(lines, "", () => TapView(view), null);
                var inner = new List<string>();
                if (image != null)
                {
                    inner.Add(image);
                }
                Children(element, lines, inner);
                row.Text += "[tap] " + string.Join(" | ", inner);
                return;
            }
            Children(element, lines, texts);
        }

        static void Children(Element element, List<Line> lines, List<string> texts)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child, lines, texts);
            }
        }

        // Adds the line of an element the screen knows; text (from a renderer's control) replaces the usual one.
        static bool Describe(Element element, List<Line> lines, List<string> texts, string text)
        {
            switch (element)
            {
                case Label label:
                    var labelText = label.FormattedText?.ToString() ?? label.Text;
                    if (Tappable(label))
                    {
                        AddItem(lines, text ?? "[tap] " + labelText, () => TapView(label), null);
                    }
                    else if (!string.IsNullOrEmpty(labelText) || text != null)
                    {
                        if (texts != null)
                        {
                            texts.Add(text ?? labelText);
                        }
                        else
                        {
                            lines.Add(new Line { Text = "     " + (text ?? labelText) });
                        }
                    }
                    return true;
                case Entry entry:
                    AddItem(lines, text ?? "Entry: " + Quote(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text) + Hint(entry.Placeholder) + Disabled(entry.IsEnabled),
                        () => Focus(entry, null), s => Focus(entry, () => { entry.Text = Typed(entry, s); entry.SendCompleted(); }));
                    return true;
                case Editor editor:
                    AddItem(lines, text ?? "Editor: " + Quote(editor.Text) + Hint(editor.Placeholder) + Disabled(editor.IsEnabled),
                        () => Focus(editor, null), s => Focus(editor, () => { editor.Text = Typed(editor, s); editor.SendCompleted(); }));
                    return true;
                case SearchBar search:
                    AddItem(lines, text ?? "Search: " + Quote(search.Text) + Hint(search.Placeholder),
                        () => Focus(search, null), s => Focus(search, () => { search.Text = s; search.OnSearchButtonPressed(); }));
                    return true;
                case Button button:
                    AddItem(lines, text ?? "[" + button.Text + "]" + Disabled(button.IsEnabled), () =>
                    {
                        if (button.IsEnabled)
                        {
                            button.SendPressed();
                            button.SendReleased();
                            button.SendClicked();
                        }
                    }, null);
                    return true;
                case Switch toggle:
                    AddItem(lines, text ?? "Switch: " + (toggle.IsToggled ? "on" : "off") + Disabled(toggle.IsEnabled), () =>
                    {
                        if (toggle.IsEnabled)
                        {
                            toggle.IsToggled = !toggle.IsToggled;
                        }
                    }, null);
                    return true;
                case Slider slider:
                    AddItem(lines, text ?? string.Format(CultureInfo.InvariantCulture, "Slider: {0} ({1} to {2})", slider.Value, slider.Minimum, slider.Maximum) + Disabled(slider.IsEnabled),
                        null, s =>
                        {
                            ((ISliderController)slider).SendDragStarted();
                            slider.Value = double.Parse(s, CultureInfo.InvariantCulture);
                            ((ISliderController)slider).SendDragCompleted();
                        });
                    return true;
                case Picker picker:
                    var options = string.Join(" ", picker.Items.Select((o, i) => (i + 1) + ") " + o));
                    AddItem(lines, text ?? "Picker " + picker.Title + ": " + Quote(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null)
                        + " {" + options + "}" + Disabled(picker.IsEnabled),
                        () => Focus(picker, null), s => Focus(picker, () =>
                        {
                            var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(o => string.Equals(o, s, StringComparison.OrdinalIgnoreCase)));
                            picker.SelectedIndex = index >= 0 ? index : int.Parse(s, CultureInfo.InvariantCulture) - 1;
                        }));
                    return true;
                case DatePicker date:
                    AddItem(lines, text ?? "Date: " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + Disabled(date.IsEnabled),
                        () => Focus(date, null), s => Focus(date, () => date.Date = DateTime.Parse(s, CultureInfo.InvariantCulture)));
                    return true;
                case TimePicker time:
                    AddItem(lines, text ?? "Time: " + time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture) + Disabled(time.IsEnabled),
                        () => Focus(time, null), s => Focus(time, () => time.Time = TimeSpan.Parse(s, CultureInfo.InvariantCulture)));
                    return true;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        lines.Add(new Line { Text = "     (busy)" });
                    }
                    return true;
                case ListView list:
                    ListRows(list, lines);
                    return true;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                        {
                            lines.Add(new Line { Text = "     -- " + section.Title + " --" });
                        }
                        foreach (var cell in section)
                        {
                            Row(cell, lines, () => ((ITableViewController)table).Model.RowSelected(cell));
                        }
                    }
                    return true;
            }
            return false;
        }

        static void ListRows(ListView list, List<Line> lines)
        {
            if (list.Header is View header)
            {
                Walk(header, lines, null);
            }
            if (list.IsPullToRefreshEnabled)
            {
                AddItem(lines, "[pull to refresh]" + (list.IsRefreshing ? " (refreshing)" : ""), () =>
                {
                    if (!list.IsRefreshing)
                    {
                        list.BeginRefresh();
                    }
                }, null);
            }
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    var headerTexts = new List<string>();
                    var headerLine = new Line();
                    lines.Add(headerLine);
                    if (group.HeaderContent != null)
                    {
                        CellTexts(group.HeaderContent, lines, headerTexts);
                    }
                    headerLine.Text = "     -- " + string.Join(" | ", headerTexts) + " --";
                    for (var i = 0; i < group.Count; i++)
                    {
                        var cell = group[i];
                        var groupIndex = g;
                        var index = i;
                        Row(cell, lines, () =>
                        {
                            if (list.IsEnabled)
                            {
                                list.NotifyRowTapped(groupIndex, index, cell);
                            }
                        });
                    }
                }
            }
            else
            {
                for (var i = 0; i < templated.Count; i++)
                {
                    var cell = templated[i];
                    var index = i;
                    Row(cell, lines, () =>
                    {
                        if (list.IsEnabled)
                        {
                            list.NotifyRowTapped(index, cell);
                        }
                    });
                }
            }
            if (templated.Count == 0)
            {
                lines.Add(new Line { Text = "     (empty list)" });
            }
            if (list.Footer is View footer)
            {
                Walk(footer, lines, null);
            }
        }

        static void Row(Cell cell, List<Line> lines, Action tap)
        {
            if (cell is ViewCell viewCell && (viewCell.View == null || !viewCell.View.IsVisible))
            {
                return;
            }
            var row = AddItem(lines, "", () =>
            {
                if (!cell.IsEnabled)
                {
                    return;
                }
                if (cell is SwitchCell switchCell)
                {
                    switchCell.On = !switchCell.On;
                }
                else
                {
                    tap();
                }
            }, null);
            var texts = new List<string>();
            CellTexts(cell, lines, texts);
            row.Text += "row: " + string.Join(" | ", texts) + Disabled(cell.IsEnabled);
            // The row's context actions (a long press on a phone) follow it as items of their own.
            foreach (var contextAction in cell.ContextActions)
            {
                var menuItem = contextAction;
                AddItem(lines, "[action] " + menuItem.Text + Disabled(menuItem.IsEnabled), () =>
                {
                    if (menuItem.IsEnabled)
                    {
                        ((IMenuItemController)menuItem).Activate();
                    }
                }, null);
            }
        }

        static void CellTexts(Cell cell, List<Line> lines, List<string> texts)
        {
            switch (cell)
            {
                case TextCell textCell:
                    texts.Add(textCell.Text);
                    if (!string.IsNullOrEmpty(textCell.Detail))
                    {
                        texts.Add(textCell.Detail);
                    }
                    break;
                case SwitchCell switchCell:
                    texts.Add(switchCell.Text + ": " + (switchCell.On ? "on" : "off"));
                    break;
                case ViewCell viewCell:
                    if (viewCell.View != null)
                    {
                        Walk(viewCell.View, lines, texts);
                    }
                    break;
            }
        }

        // The file or address an image view shows, for views with an image Source.
        static string ImageName(Element element)
        {
            var property = element.GetType().GetProperties().FirstOrDefault(p => p.Name == "Source" && typeof(ImageSource).IsAssignableFrom(p.PropertyType));
            var source = property?.GetValue(element) as ImageSource;
            switch (source)
            {
                case null:
                    return null;
                case FileImageSource file:
                    return "(image " + file.File + ")";
                case UriImageSource uri:
                    return "(image " + uri.Uri + ")";
                default:
                    return "(image)";
            }
        }

        static bool Tappable(View view)
        {
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                || CallStandInGetter("XamEffects.Commands", "GetTap", view) != null
                || StandInTap(view) != null;
        }

        // A stand-in view (signature pad, scanner) that takes a tap through its public OnTapped().
        static MethodInfo StandInTap(View view)
        {
            return view.GetType().GetMethod("OnTapped", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
        }

        static object CallStandInGetter(string typeName, string methodName, BindableObject view)
        {
            if (!getters.TryGetValue(methodName, out var method))
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
                method = type?.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
                if (method != null)
                {
                    getters[methodName] = method;
                }
            }
            return method?.Invoke(null, new object[] { view });
        }

        static void TapView(View view)
        {
            if (!view.IsEnabled)
            {
                return;
            }
            foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            {
                gesture.SendTapped(view);
            }
            if (CallStandInGetter("XamEffects.Commands", "GetTap", view) is System.Windows.Input.ICommand command)
            {
                var parameter = CallStandInGetter("XamEffects.Commands", "GetTapParameter", view);
                if (command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }
            StandInTap(view)?.Invoke(view, null);
        }

        // What typing does to a field: it takes the focus, gets the text, and gives the focus up.
        static void Focus(VisualElement element, Action change)
        {
            if (!element.IsEnabled)
            {
                return;
            }
            var controller = (IVisualElementController)element;
            // On a phone a tapped field keeps the focus until another view takes it, so Unfocused
            // comes later. Here the focus is given up in the same call, and Focused and Unfocused
            // fire back to back around the change, whether it is a tap or typed text.
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            change?.Invoke();
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        // Keys go into the renderer's text field when there is one (its key listener filters them), as on a phone.
        static string Typed(VisualElement element, string text)
        {
            if (RendererFor(element)?.View is TextView control)
            {
                // The typed text replaces all the field held. On a phone, keys are inserted at the
                // cursor and keep the existing text.
                control.Text = text;
                return control.Text;
            }
            return text;
        }

        static IVisualElementRenderer RendererFor(VisualElement element)
        {
            if (renderers.TryGetValue(element, out var renderer))
            {
                return renderer;
            }
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
            {
                return null;
            }
            renderer = (IVisualElementRenderer)Activator.CreateInstance(type, Forms.Context);
            renderer.SetElement(element);
            renderers.Add(element, renderer);
            return renderer;
        }

        // Counts the web requests in flight, from the HTTP client's diagnostic events.
        class Network : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            static int inFlight;

            public static int InFlight => Volatile.Read(ref inFlight);

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(this);
                }
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request")
                {
                    Interlocked.Increment(ref inFlight);
                }
                else if (e.Key == "System.Net.Http.Response")
                {
                    Interlocked.Decrement(ref inFlight);
                }
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }

        class Item
        {
            public Action Tap;
            public Action<string> Type;
        }

        class Line
        {
            public string Text;
        }

        // Console.Out as the app writes it, counting what is written so that the screen knows when the app is quiet.
        class WatchedWriter : TextWriter
        {
            readonly TextWriter inner;
            long written;

            public WatchedWriter(TextWriter inner)
            {
                this.inner = inner;
            }

            public long Written => Interlocked.Read(ref written);

            public override Encoding Encoding => inner.Encoding;

            public override void Write(char value)
            {
                inner.Write(value);
                Interlocked.Increment(ref written);
            }

            public override void Write(string value)
            {
                inner.Write(value);
                Interlocked.Add(ref written, value?.Length ?? 0);
            }

            public override void WriteLine(string value)
            {
                inner.WriteLine(value);
                Interlocked.Add(ref written, (value?.Length ?? 0) + 1);
            }

            public override void Flush()
            {
                inner.Flush();
            }
        }
    }
}
