// Stand-in for the phone (console platform): runs an Application on one UI thread, shows its visible page as text and takes a person's commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Console
{
    // The phone: shows the visible page, lets a person (or a test) tap, type, pick, toggle, go back, open the menu
    // and answer alerts, and after each action waits until the work it started has settled.
    public class ConsolePlatform : IDisposable
    {
        public const string Help =
@"Commands (N is the number shown in front of an element; a text names it too):
  tap N|text          tap a button, row, cell, toolbar item or anything tappable (on an entry: press return)
  type N text         type into an entry, editor or entry cell (replaces its text); also: type label=text
  pick N value        pick a picker item, a date (yyyy-MM-dd) or a time (HH:mm); also: pick label=value
  toggle N|text       flip a switch
  back                the back button        menu     show or hide the menu
  swipe [back]        next (previous) page of a carousel
  answer X            answer the alert, action sheet or question shown (a button's text or number)
  sleep | resume      send the app to the background and back (as Android, the page disappears and appears too)
  (empty line)        show the screen again  help     this text        quit     leave";

        sealed class Prompt
        {
            public string Title, Message;
            public List<string> Options = new List<string>();
            public Action<string> Answer;
        }

        readonly UiThread ui = new UiThread();
        readonly List<Prompt> prompts = new List<Prompt>();
        readonly TextWriter output;
        List<ScreenItem> items = new List<ScreenItem>();
        List<KeyValuePair<string, Element>> texts = new List<KeyValuePair<string, Element>>();
        string hud;

        // output: where the screen and the device's notices are printed; null prints nothing.
        public ConsolePlatform(TextWriter output = null)
        {
            this.output = output;
            Current = this;
            HttpWatch.Start();
            ui.Error = e =>
            {
                Trace.WriteLine("UI thread: " + e);
                Print("! " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).ToString().Split('\n')[0]);
            };
            Device.MainThreadContext = ui;
            Device.OpenUriHandler = uri => { LastOpenedUri = uri; Print("(opens " + uri + ")"); };
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) => Ask(new Prompt
            {
                Title = a.Title,
                Message = a.Message,
                Options = new[] { a.Accept, a.Cancel }.Where(o => o != null).ToList(),
                Answer = x => a.SetResult(a.Accept != null && string.Equals(x, a.Accept, StringComparison.OrdinalIgnoreCase))
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) => Ask(new Prompt
            {
                Title = a.Title,
                Options = a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(o => o != null).ToList(),
                Answer = x => a.SetResult(x)
            }));
        }

        // Commands the app's start adds (verb → handler of the rest of the line, run on the UI thread), as a phone's own services would act.
        public Dictionary<string, Action<string>> Commands { get; } = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);

        // The last phone made.
        public static ConsolePlatform Current { get; private set; }

        public Application App { get; private set; }

        // The UI thread's synchronization context.
        public SynchronizationContext Context => ui;

        // The longest wait for work to settle after a command.
        public TimeSpan SettleLimit { get; set; } = TimeSpan.FromSeconds(10);

        // The address Device.OpenUri opened last.
        public Uri LastOpenedUri { get; private set; }

        public bool StatusBarHidden { get; set; }

        // The progress HUD's message while it is shown.
        public string Hud
        {
            get => hud;
            set { hud = value; if (value != null) Print("(" + value + "...)"); }
        }

        // The alert, action sheet or question waiting for an answer, as shown; null when none.
        public string PendingAlert
        {
            get { lock (prompts) return prompts.Count == 0 ? null : Describe(prompts[0]); }
        }

        // The page a person sees: through modal, navigation, master-detail and carousel pages.
        public Page CurrentPage => ui.Invoke(() => Chain().LastOrDefault());

        // What can be acted on, as drawn now.
        public IReadOnlyList<ScreenItem> Items
        {
            get { Screen(); return items; }
        }

        // Builds the app on the UI thread, starts it and waits until its start has settled.
        public void Start(Func<Application> create)
        {
            Do(() =>
            {
                App = create();
                App.SendStart();
            });
        }

        // Run as Android, the page shown also disappears on sleep and appears again on resume, as Xamarin.Forms 2.3 does there.
        public void Sleep() => Do(() => { App.SendSleep(); if (Device.RuntimePlatform == Device.Android) ShownRoot().SendDisappearing(); });

        public void Resume() => Do(() => { App.SendResume(); if (Device.RuntimePlatform == Device.Android) ShownRoot().SendAppearing(); });

        // The top modal page, else the main page: the root of what is shown.
        Page ShownRoot()
        {
            var modals = App.MainPage.Navigation.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage;
        }

        // Runs work on the UI thread, then waits until what it started has settled.
        public void Do(Action action)
        {
            ui.Invoke(action);
            Settle();
        }

        // Runs a function on the UI thread (without settling).
        public T Invoke<T>(Func<T> func) => ui.Invoke(func);

        // Queues work on the UI thread.
        public void Post(Action action) => ui.Post(_ => action(), null);

        // Prints a device notice now.
        public void Print(string line)
        {
            if (output == null) return;
            lock (output)
            {
                output.WriteLine(line);
                output.Flush();
            }
        }

        // Asks the person a question (e.g. for a picture file); the next answer resolves it.
        public Task<string> Ask(string question)
        {
            var done = new TaskCompletionSource<string>();
            Ask(new Prompt { Title = question, Answer = x => done.TrySetResult(x) });
            return done.Task;
        }

        void Ask(Prompt prompt)
        {
            lock (prompts) prompts.Add(prompt);
        }

        // Waits (up to SettleLimit) until the UI thread is idle, no HTTP request is in flight and nothing has happened for a moment
        // (longer while async handlers are still running, unless they wait for an answer).
        public void Settle()
        {
            if (ui.IsCurrent) return;
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < SettleLimit)
            {
                var quiet = Environment.TickCount64 - Math.Max(ui.LastActivity, HttpWatch.LastActivity);
                if (ui.IsIdle && HttpWatch.Pending == 0 && quiet >= 300 && (ui.Operations == 0 || PendingAlert != null || quiet >= 1500)) return;
                Thread.Sleep(20);
            }
        }

        // Waits until the condition (checked on the UI thread) holds; false when the time ran out.
        public bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!ui.Invoke(condition))
            {
                if (watch.Elapsed >= timeout) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        // Waits until an element with the text is on the screen and returns it; throws (with the screen) when it does not come.
        public Element WaitFor(string text, TimeSpan? timeout = null)
        {
            Element found = null;
            if (WaitUntil(() => (found = FindNow(text)) != null, timeout ?? TimeSpan.FromSeconds(10))) return found;
            throw new TimeoutException("\"" + text + "\" did not appear. The screen:\n" + Screen());
        }

        // The element on the screen shown with the text (its text, placeholder, label or title; exact first, then the shortest containing it); null when none.
        public Element Find(string text) => ui.Invoke(() => FindNow(text));

        Element FindNow(string text)
        {
            Draw();
            return (Match(items, text, i => i.Text) ?? Match(items, text, i => i.Value))?.Element ?? Match(texts, text, t => t.Key).Value;
        }

        // The screen as text.
        public string Screen() => ui.Invoke(Draw);

        public void Tap(int number) => Act(() => Item(number), "tap");
        public void Tap(string text) => Act(() => Item(text, "tap", "input"), "tap");
        public void Type(int number, string value) => Act(() => Item(number), "type", value);
        public void Type(string placeholderOrLabel, string value) => Act(() => Item(placeholderOrLabel, "input"), "type", value);
        public void Pick(int number, string value) => Act(() => Item(number), "pick", value);
        public void Pick(string caption, string value) => Act(() => Item(caption, "pick"), "pick", value);
        public void Toggle(int number) => Act(() => Item(number), "toggle");
        public void Toggle(string caption) => Act(() => Item(caption, "toggle"), "toggle");

        // The back button: closes the menu, else the visible pages may handle it, else the top modal page is popped.
        public void Back() => Do(() =>
        {
            var menu = Chain().OfType<MasterDetailPage>().LastOrDefault(m => m.IsPresented);
            if (menu != null) { menu.IsPresented = false; return; }
            var root = ShownRoot();
            if (root.SendBackButtonPressed()) return;
            if (root != App.MainPage) root.Navigation.PopModalAsync();
            else Print("(nothing to go back to)");
        });

        // Shows (or hides) the master of the master-detail page on the screen.
        public void Menu() => Do(() =>
        {
            var menu = Chain().OfType<MasterDetailPage>().LastOrDefault() ?? throw new InvalidOperationException("There is no menu on this screen.");
            menu.IsPresented = !menu.IsPresented;
        });

        // Moves a carousel on the screen to its next (or previous) page.
        public void Swipe(bool forward = true) => Do(() =>
        {
            var carousel = Chain().OfType<CarouselPage>().LastOrDefault() ?? throw new InvalidOperationException("There is no carousel on this screen.");
            var index = carousel.Children.IndexOf(carousel.CurrentPage) + (forward ? 1 : -1);
            if (index >= 0 && index < carousel.Children.Count) carousel.CurrentPage = carousel.Children[index];
        });

        // Answers the pending alert, action sheet or question: with an option's text or number (or any text for a question).
        public void Answer(string answer)
        {
            Prompt prompt;
            lock (prompts) prompt = prompts.FirstOrDefault() ?? throw new InvalidOperationException("Nothing is asked.");
            answer = answer?.Trim() ?? "";
            if (prompt.Options.Count > 0)
            {
                answer = prompt.Options.FirstOrDefault(o => string.Equals(o, answer, StringComparison.OrdinalIgnoreCase))
                    ?? (int.TryParse(answer, out var n) && n >= 1 && n <= prompt.Options.Count ? prompt.Options[n - 1] : null)
                    ?? prompt.Options.FirstOrDefault(o => answer.Length > 0 && o.IndexOf(answer, StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? throw new ArgumentException("Answer one of: " + string.Join(" | ", prompt.Options));
            }
            lock (prompts) prompts.Remove(prompt);
            Do(() => prompt.Answer(answer));
        }

        // Runs one command line (see Help); false for quit.
        public bool Execute(string line)
        {
            line = (line ?? "").Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var split = rest.IndexOf(' ');
            var numbered = int.TryParse(split > 0 ? rest.Substring(0, split) : rest, out var n);
            var value = split > 0 ? rest.Substring(split + 1) : "";
            var eq = rest.IndexOf('=');
            if (!numbered && (verb == "type" || verb == "pick") && eq <= 0) throw new ArgumentException(verb + " N value  (or: " + verb + " label=value)");
            switch (verb)
            {
                case "": case "screen": break;
                case "help": case "?": Print(Help + string.Concat(Commands.Keys.Select(k => Environment.NewLine + "  " + k + " ...          (the app's start adds it; see the README)"))); break;
                case "quit": case "exit": return false;
                case "tap": if (numbered) Tap(n); else Tap(rest); break;
                case "type": if (numbered) Type(n, value); else Type(rest.Substring(0, eq).Trim(), rest.Substring(eq + 1).Trim()); break;
                case "pick": if (numbered) Pick(n, value); else Pick(rest.Substring(0, eq).Trim(), rest.Substring(eq + 1).Trim()); break;
                case "toggle": if (numbered) Toggle(n); else Toggle(rest); break;
                case "back": Back(); break;
                case "menu": Menu(); break;
                case "swipe": Swipe(rest != "back"); break;
                case "answer": Answer(rest); break;
                case "sleep": Sleep(); break;
                case "resume": Resume(); break;
                default:
                    if (Commands.TryGetValue(verb, out var command)) { Do(() => command(rest)); break; }
                    throw new ArgumentException("Unknown command \"" + verb + "\" (help lists them)");
            }
            return true;
        }

        // The run loop: prints the screen, takes a command, until quit or the end of the input.
        public void Run(TextReader input)
        {
            Print(Screen());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                try
                {
                    if (!Execute(line)) return;
                }
                catch (Exception e)
                {
                    Print("! " + e.Message);
                }
                Print(Screen());
            }
        }

        void Act(Func<ScreenItem> find, string verb, string value = null)
        {
            ui.Invoke(() =>
            {
                var item = find();
                if (verb == "tap") (item.TapAction ?? throw new InvalidOperationException("[" + item.Number + "] cannot be tapped"))();
                else if (verb == "toggle") (item.ToggleAction ?? throw new InvalidOperationException("[" + item.Number + "] is not a switch"))();
                else
                {
                    var set = item.SetAction ?? throw new InvalidOperationException("[" + item.Number + "] cannot be " + (verb == "type" ? "typed into" : "picked"));
                    var typed = verb == "type" ? item.Element as VisualElement : null;
                    typed?.Focus();
                    try { set(value ?? ""); }
                    catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    typed?.Unfocus();
                }
            });
            Settle();
        }

        ScreenItem Item(int number) => number >= 1 && number <= items.Count ? items[number - 1] : throw new ArgumentException("No [" + number + "] on the screen");

        ScreenItem Item(string text, params string[] kinds)
        {
            Draw();
            var candidates = items.Where(i => kinds.Contains(i.Kind) || (kinds.Contains("tap") && i.TapAction != null)).ToList();
            return Match(candidates, text, i => i.Text) ?? Match(candidates, text, i => i.Value)
                ?? throw new ArgumentException("No " + string.Join("/", kinds) + " \"" + text + "\" on the screen:\n" + Draw());
        }

        // The candidate whose key is the text (case and spacing aside), else the shortest key containing it.
        static T Match<T>(IEnumerable<T> candidates, string text, Func<T, string> key)
        {
            var wanted = Normalise(text);
            var keyed = candidates.Select(c => new { c, k = Normalise(key(c)) }).Where(x => wanted.Length > 0 && x.k.Contains(wanted)).ToList();
            return (keyed.FirstOrDefault(x => x.k == wanted) ?? keyed.OrderBy(x => x.k.Length).FirstOrDefault()) is var best && best != null ? best.c : default(T);
        }

        static string Normalise(string s) => string.Join(" ", (s ?? "").Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries)).ToLowerInvariant();

        // The visible pages from the top of the screen (modal or main page) down to the page shown.
        List<Page> Chain()
        {
            var chain = new List<Page>();
            var modals = App?.MainPage?.Navigation.ModalStack;
            var page = modals == null ? null : modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage;
            while (page != null)
            {
                chain.Add(page);
                page = page is NavigationPage nav ? nav.CurrentPage
                    : page is MasterDetailPage md ? (md.IsPresented ? md.Master : md.Detail)
                    : page is CarouselPage carousel ? carousel.CurrentPage
                    : null;
            }
            return chain;
        }

        string Draw()
        {
            var w = new ScreenWriter();
            var chain = Chain();
            var page = chain.LastOrDefault();
            if (page == null) w.Line(0, "(no page)");
            else
            {
                var nav = chain.OfType<NavigationPage>().LastOrDefault();
                var md = chain.OfType<MasterDetailPage>().LastOrDefault();
                var carousel = chain.OfType<CarouselPage>().LastOrDefault();
                var top = new List<string>();
                if (nav != null && nav.StackDepth > 1 && NavigationPage.GetHasBackButton(nav.CurrentPage)) top.Add("< back");
                if (md != null) top.Add(md.IsPresented ? "(menu shown)" : "= menu");
                if (carousel != null) top.Add((carousel.Title + " page ").TrimStart() + (carousel.Children.IndexOf(carousel.CurrentPage) + 1) + "/" + carousel.Children.Count);
                if (!StatusBarHidden) top.Add(DateTime.Now.ToString("HH:mm"));
                var title = string.IsNullOrEmpty(page.Title) ? "(" + page.GetType().Name + ")" : page.Title;
                w.Line(0, "==== " + title + " ====  " + string.Join("  ", top), page);
                foreach (var tool in chain.SelectMany(p => p.ToolbarItems).ToList())
                {
                    var name = !string.IsNullOrEmpty(tool.Text) ? tool.Text : tool.Icon?.File ?? "item";
                    w.Tap(tool, 2, "toolbar: " + name, tool.Activate).Text = name;
                }
                if (hud != null) w.Line(2, "(" + hud + "...)");
                foreach (var child in page.LogicalChildren.Where(c => !(c is MenuItem))) w.Walk(child, 0);
            }
            lock (prompts) if (prompts.Count > 0) w.Line(0, Describe(prompts[0]));
            items = w.Items;
            texts = w.Texts;
            return w.ToString();
        }

        static string Describe(Prompt prompt)
        {
            var lines = new List<string> { "+--------------------------------------" };
            if (!string.IsNullOrEmpty(prompt.Title)) lines.Add("| " + prompt.Title);
            if (!string.IsNullOrEmpty(prompt.Message)) lines.AddRange(prompt.Message.Split('\n').Select(l => "| " + l));
            lines.Add("| answer: " + (prompt.Options.Count > 0 ? string.Join("  ", prompt.Options.Select((o, i) => (i + 1) + ") " + o)) : "<text>"));
            lines.Add("+--------------------------------------");
            return string.Join(Environment.NewLine, lines);
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            ui.Dispose();
        }
    }
}
