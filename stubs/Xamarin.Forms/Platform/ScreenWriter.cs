// Stand-in for the phone's renderer (console platform): draws the visible page as text and numbers what a finger can act on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Xamarin.Forms.Platform.Console
{
    // Something on the screen a person can act on.
    public sealed class ScreenItem
    {
        // The number shown in front of it.
        public int Number { get; internal set; }
        public Element Element { get; internal set; }
        // "tap", "input", "pick" or "toggle".
        public string Kind { get; internal set; }
        // What names it on the screen: its text, placeholder, label or title.
        public string Text { get; internal set; }
        // Its current value (the text typed, the item picked, "on"/"off"), if any.
        public string Value { get; internal set; }

        internal Action TapAction;
        internal Action<string> SetAction;
        internal Action ToggleAction;

        public override string ToString() => "[" + Number + "] " + Kind + " " + Text + (Value != null ? " = " + Value : "");
    }

    // Writes one screen: the renderer of every element type the app shows.
    public sealed class ScreenWriter
    {
        static readonly List<KeyValuePair<Type, Action<Element, ScreenWriter, int>>> renderers = new List<KeyValuePair<Type, Action<Element, ScreenWriter, int>>>();
        readonly StringBuilder text = new StringBuilder();
        readonly HashSet<Element> drawn = new HashSet<Element>();
        string caption; // the caption of the form row being drawn

        public List<ScreenItem> Items { get; } = new List<ScreenItem>();

        // Every text shown, with the element showing it.
        public List<KeyValuePair<string, Element>> Texts { get; } = new List<KeyValuePair<string, Element>>();

        // Renders elements of type T (and subtypes) with the given renderer, e.g. the map of Xamarin.Forms.Maps.
        public static void Register<T>(Action<T, ScreenWriter, int> render) where T : Element
        {
            lock (renderers)
            {
                renderers.RemoveAll(r => r.Key == typeof(T));
                renderers.Add(new KeyValuePair<Type, Action<Element, ScreenWriter, int>>(typeof(T), (e, w, i) => render((T)e, w, i)));
            }
        }

        public override string ToString() => text.ToString();

        public void Line(int indent, string line, Element source = null)
        {
            if (line == null) return;
            foreach (var part in line.Replace("\r", "").Split('\n')) text.Append(' ', indent).AppendLine(part.TrimEnd());
            if (source != null) Texts.Add(new KeyValuePair<string, Element>(line, source));
        }

        // Adds a numbered tappable line.
        public ScreenItem Tap(Element element, int indent, string caption, Action tap) => Add(element, indent, "tap", caption, null, caption, tap);

        ScreenItem Add(Element element, int indent, string kind, string caption, string value, string shown, Action tap)
        {
            var item = new ScreenItem { Number = Items.Count + 1, Element = element, Kind = kind, Text = caption ?? "", Value = value, TapAction = tap };
            Items.Add(item);
            var lines = (shown ?? "").Replace("\r", "").Split('\n');
            if (indent >= 0) Line(indent, "[" + item.Number + "] " + lines[0]);
            if (indent >= 0) foreach (var more in lines.Skip(1)) Line(indent + 4, more);
            Texts.Add(new KeyValuePair<string, Element>(item.Text, element));
            return item;
        }

        public static bool Shown(Element e) => !(e is VisualElement v) || (v.IsVisible && v.Opacity > 0.001);

        public void Walk(Element e, int indent)
        {
            if (e == null || !Shown(e) || !drawn.Add(e)) return;
            Action<Element, ScreenWriter, int> renderer;
            lock (renderers) renderer = renderers.Where(r => r.Key.IsInstanceOfType(e)).Select(r => r.Value).LastOrDefault();
            if (renderer != null) { renderer(e, this, indent); return; }
            var tap = TapOf(e);
            switch (e)
            {
                case ListView list:
                    var cells = list.LogicalChildren.OfType<Cell>().ToList();
                    foreach (var cell in cells)
                    {
                        var row = cell.BindingContext;
                        Cell(cell, indent, () => list.NotifyRowTapped(row), true);
                    }
                    if (cells.Count == 0) Line(indent, "(empty list)");
                    return;
                case TableView table:
                    foreach (TableSection section in table.Root ?? new TableRoot())
                    {
                        if (!string.IsNullOrEmpty(section.Title)) Line(indent, "-- " + section.Title + " --", table);
                        foreach (Cell cell in section) Cell(cell, indent + 2, cell.SendTapped, false);
                    }
                    return;
                case Cell cell:
                    Cell(cell, indent, cell.SendTapped, false);
                    return;
                case Button button:
                    var name = string.IsNullOrEmpty(button.Text) ? "image " + ImageName(Get<ImageSource>(button, "Image") ?? Get<ImageSource>(button, "Source")) : button.Text;
                    Add(button, indent, "tap", name, null, "(" + name + ")" + (button.IsEnabled ? "" : " disabled"), () => { if (button.IsEnabled) button.SendClicked(); });
                    return;
                case Entry entry:
                    Input(entry, indent, entry.Placeholder, entry.Text, entry.IsPassword, v => entry.Text = v, entry.SendCompleted);
                    return;
                case Editor editor:
                    Input(editor, indent, Get<string>(editor, "Placeholder"), editor.Text, false, v => editor.Text = v, null);
                    return;
                case Picker picker:
                    var items = picker.Items.ToList();
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : null;
                    Choice(picker, indent, picker.Title ?? "picker", selected, string.Join(" | ", items), picker.IsEnabled ? v => picker.SelectedIndex = IndexOf(items, v) : (Action<string>)null);
                    return;
                case Switch toggle:
                    // A switch is named by the texts beside it.
                    var beside = toggle.Parent == null ? "" : Summary(toggle.Parent);
                    Toggle(toggle, indent, beside.StartsWith("<") || beside.StartsWith("(") ? "switch" : beside, toggle.IsToggled, () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case Label label:
                    Show(label, indent, label.Text, tap);
                    return;
                case Image image:
                    Show(image, indent, image.Source == null ? null : "<" + ImageName(image.Source) + ">", tap);
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) Line(indent, "(working...)");
                    return;
            }
            if (DuckPicker(e, indent, Get<string>(e, "Placeholder") ?? Get<string>(e, "Title"))) return;
            var children = e.LogicalChildren.Where(c => c != null && !(c is GestureRecognizer) && !(c is MenuItem)).ToList();
            if (tap != null && !children.Any(HasActions)) { Tap(e, indent, Summary(e), tap); return; }
            if (tap != null)
            {
                var around = Summary(e);
                Add(e, indent, "tap", around, null, "(around) " + around, tap);
                indent += 4;
            }
            // Runs of short texts (a calendar's day names and days) are drawn side by side: a grid's by its rows
            // and columns, others seven to a line.
            var run = new List<Element>();
            var grid = e as Grid;
            foreach (var child in children.Where(Shown).Append(null))
            {
                if (child != null && IsShort(child)) { run.Add(child); continue; }
                if (run.Count < 3) run.ForEach(r => Walk(r, indent));
                foreach (var row in run.Count < 3 ? Enumerable.Empty<IGrouping<int, Element>>() : run.GroupBy(r => grid != null ? Grid.GetRow(r) : run.IndexOf(r) / 7))
                {
                    var text = "";
                    foreach (var r in row.Where(drawn.Add))
                        text = (grid != null ? text.PadRight(Grid.GetColumn(r) * 10) : text) + (r is Button b
                            ? "[" + Add(b, -1, "tap", b.Text, null, null, () => { if (b.IsEnabled) b.SendClicked(); }).Number + "] " + b.Text
                            : ((Label)r).Text) + "  ";
                    Line(indent, text.TrimEnd());
                }
                run.Clear();
                Walk(child, indent);
            }
        }

        static bool IsShort(Element e) => e is Button b ? b.Text?.Length > 0 && b.Text.Trim('[', ']').Length <= 4
            : e is Label l && TapOf(l) == null && l.Text?.Length > 0 && l.Text.Length <= 3;

        void Show(Element e, int indent, string shown, Action tap)
        {
            if (string.IsNullOrWhiteSpace(shown) || (tap == null && shown == caption)) return;
            if (tap != null) Tap(e, indent, shown, tap);
            else Line(indent, shown, e);
        }

        void Input(Element e, int indent, string name, string value, bool password, Action<string> set, Action done)
        {
            name = string.IsNullOrEmpty(name) ? caption ?? "text" : name;
            var shown = string.IsNullOrEmpty(value) ? "____" : password ? new string('*', value.Length) : value;
            Add(e, indent, "input", name, value, name + ": " + shown, done).SetAction = set;
        }

        void Choice(Element e, int indent, string name, string value, string options, Action<string> set)
        {
            name = caption ?? name;
            var shown = name + ": " + (value ?? "-") + (set == null ? " (disabled)" : " v" + (string.IsNullOrEmpty(options) ? "" : "  (" + options + ")"));
            Add(e, indent, "pick", name, value, shown, null).SetAction = set;
        }

        void Toggle(Element e, int indent, string name, bool on, Action toggle)
        {
            name = caption ?? name;
            Add(e, indent, "toggle", name, on ? "on" : "off", (on ? "[x] " : "[ ] ") + name, null).ToggleAction = toggle;
        }

        // A list row is always tappable; a table row made of its own buttons and inputs is not.
        void Cell(Cell cell, int indent, Action tap, bool row)
        {
            if (!drawn.Add(cell)) return;
            if (cell is ViewCell viewCell)
            {
                var view = viewCell.View;
                if (view == null || !Shown(view)) return;
                if (HasInputs(view) || (!row && HasActions(view)))
                {
                    // A form row: its caption names the input in it.
                    var outer = caption;
                    caption = Get<string>(cell, "Label") ?? Get<string>(cell, "Placeholder");
                    try { Walk(view, indent); }
                    finally { caption = outer; }
                    return;
                }
                Tap(cell, indent, Summary(view), tap);
                if (HasActions(view)) foreach (var child in view.LogicalChildren) Walk(child, indent + 4);
                return;
            }
            // Cells that are not view cells (text, entry, switch, image cells): known by their properties.
            var label = Get<string>(cell, "Label");
            var placeholder = Get<string>(cell, "Placeholder");
            var value = Get<string>(cell, "Text");
            if (DuckPicker(cell, indent, label ?? placeholder ?? value)) return;
            if (Property(cell, "On")?.PropertyType == typeof(bool))
            {
                Toggle(cell, indent, value ?? label ?? "switch", Get<bool>(cell, "On"), () => Set(cell, "On", !Get<bool>(cell, "On")));
                return;
            }
            if (Property(cell, "Text")?.CanWrite == true && (Property(cell, "Placeholder") != null || Property(cell, "Keyboard") != null))
            {
                Input(cell, indent, string.IsNullOrEmpty(label) ? placeholder : label, value, Get<bool>(cell, "IsPassword"), v => Set(cell, "Text", v),
                    () => cell.GetType().GetMethod("SendCompleted", Type.EmptyTypes)?.Invoke(cell, null));
                return;
            }
            var image = Get<ImageSource>(cell, "ImageSource");
            var shown = string.Join(" ", new[] { label, value, Get<string>(cell, "Detail"), image == null ? null : "<" + ImageName(image) + ">" }.Where(s => !string.IsNullOrEmpty(s)));
            Tap(cell, indent, shown.Length > 0 ? shown : "(cell)", tap);
        }

        // Date, time, calendar and item pickers that are not Xamarin.Forms' own Picker: found by their properties.
        bool DuckPicker(Element e, int indent, string name)
        {
            if (Property(e, "Date")?.PropertyType == typeof(DateTime))
            {
                Choice(e, indent, name ?? "date", Get<DateTime>(e, "Date").ToString("yyyy-MM-dd"), null, v => Set(e, "Date", ParseDate(v)));
                return true;
            }
            if (Property(e, "Time")?.PropertyType == typeof(TimeSpan))
            {
                Choice(e, indent, name ?? "time", new DateTime(Get<TimeSpan>(e, "Time").Ticks).ToString("HH:mm"), null,
                    v => Set(e, "Time", DateTime.ParseExact(v.Trim(), new[] { "HH:mm", "H:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None).TimeOfDay));
                return true;
            }
            return false;
        }

        static DateTime ParseDate(string value) => DateTime.ParseExact(value.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);

        // The index of the item with the text (or containing it, or its number from 1).
        static int IndexOf(IList<string> items, string value)
        {
            value = value.Trim();
            var list = items.ToList();
            var index = list.FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
            if (index < 0) index = list.FindIndex(i => i != null && i.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
            if (index < 0 && int.TryParse(value, out var n) && n >= 1 && n <= list.Count) index = n - 1;
            if (index < 0) throw new ArgumentException("No item \"" + value + "\"; the items are: " + string.Join(" | ", list));
            return index;
        }

        // A tap on the element's tap gesture recognisers, or null when it has none.
        public static Action TapOf(Element e)
        {
            var view = e as View;
            var taps = view == null || view.InputTransparent ? null : view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps == null || taps.Count == 0) return null;
            return () => { foreach (var t in taps) t.SendTapped(view); };
        }

        static bool HasActions(Element e) => e != null && Shown(e)
            && (TapOf(e) != null || e is Button || e is ListView || e is TableView || e is Cell || HasInputs(e) || e.LogicalChildren.Any(HasActions));

        static bool HasInputs(Element e) => e != null && Shown(e)
            && (e is InputView || e is Picker || e is Switch || Property(e, "Date") != null || Property(e, "Time") != null || e.LogicalChildren.Any(HasInputs));

        // The texts shown inside an element, joined: what a person reads on a row or a tappable area.
        public static string Summary(Element e)
        {
            var texts = new List<string>();
            var images = new List<string>();
            Collect(e, texts, images);
            var summary = string.Join(" | ", texts.Select(t => t.Replace("\n", " ").Trim()).Where(t => t.Length > 0));
            return summary.Length > 0 ? summary : images.Count > 0 ? "<" + string.Join(" ", images) + ">" : "(tap)";
        }

        static void Collect(Element e, List<string> texts, List<string> images)
        {
            if (e == null || !Shown(e) || e is GestureRecognizer) return;
            switch (e)
            {
                case Label label: texts.Add(label.Text ?? ""); return;
                case Button button: texts.Add(button.Text ?? ""); return;
                case Entry entry: texts.Add(string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text); return;
                // A picture from the backend is content, shown beside the texts; icons only name a row without texts.
                case Image image: if (image.Source is UriImageSource) texts.Add("<" + ImageName(image.Source) + ">"); else if (image.Source != null) images.Add(ImageName(image.Source)); return;
            }
            foreach (var child in e.LogicalChildren) Collect(child, texts, images);
        }

        public static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case null: return "image";
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString() ?? "image";
                case StreamImageSource _: return "picture";
            }
            return source.GetType().Name;
        }

        static PropertyInfo Property(object o, string name)
            => o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);

        static T Get<T>(object o, string name) => Property(o, name) is PropertyInfo p && p.CanRead && p.GetValue(o) is T value ? value : default(T);

        static void Set(object o, string name, object value) => Property(o, name).SetValue(o, value);
    }
}
