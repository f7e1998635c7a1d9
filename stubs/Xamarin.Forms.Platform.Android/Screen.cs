// Stand-in for the phone's screen and touch (not to be had here): the visible page as text
// (titles, labels, buttons, entries, switches, list rows, what renderers drew), open alerts,
// dialogs and pickers, the progress HUD, the last toast and the home screen's widgets; and the
// taps, button presses and typing a user would do on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Host;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        public static string Text() => AndroidSystem.Run(() =>
        {
            var lines = new List<string>();
            var page = Platform.Current?.VisiblePage;
            if (page != null)
            {
                lines.Add($"[page {page.GetType().Name}] {page.Title}");
                lines.AddRange(Items(page).Where(i => !string.IsNullOrWhiteSpace(i.Text)).Select(i => "  " + i.Text));
            }
            foreach (var alert in Platform.Current?.Alerts ?? new List<object>())
                lines.Add(alert is AlertArguments a
                    ? $"[alert {a.Title}] {a.Message} " + string.Join(" ", new[] { a.Accept, a.Cancel }.Where(b => b != null).Select(b => $"[{b}]"))
                    : $"[sheet {((ActionSheetArguments)alert).Title}] " + string.Join(" ", SheetButtons((ActionSheetArguments)alert).Select(b => $"[{b}]")));
            foreach (var dialog in AndroidSystem.Dialogs)
                lines.Add($"[dialog {dialog.Title}] {Describe(dialog)} " + string.Join(" ", dialog.Buttons.Select(b => $"[{b}]")));
            if (AndroidSystem.Hud != null)
                lines.Add("[progress] " + AndroidSystem.Hud);
            if (AndroidSystem.Toasts.Count > 0)
                lines.Add("[toast] " + AndroidSystem.Toasts.Last());
            lines.Add(AndroidSystem.WidgetsText());
            return string.Join(Environment.NewLine, lines);
        });

        // Presses the open alert's or dialog's button, else taps the first button, cell, tappable or
        // drawn view showing the text (the whole text first, else a part). While an alert or dialog is
        // open only its buttons take a tap; nothing in a disabled view does.
        public static void Tap(string text) => AndroidSystem.Run(() =>
        {
            if (Pressed(text))
                return;
            RefuseWhileModal();
            var items = Items(Platform.Current.VisiblePage).ToList();
            var shown = items.Where(i => i.Text == text || i.Text == $"[{text}]").Concat(items.Where(i => i.Text?.Contains(text) == true)).ToList();
            if (shown.Count == 0)
                throw new InvalidOperationException("Nothing on the screen shows " + text);
            foreach (var (item, _) in shown)
                for (var element = item; element != null && !(element is Page); element = element.Parent)
                {
                    var tap = TapOf(element, text);
                    if (tap == null)
                        continue;
                    RefuseIfDisabled(item, text);
                    tap();
                    return;
                }
            throw new InvalidOperationException(text + " cannot be tapped");
        });

        // What a tap on the element does, if it takes one.
        static Action TapOf(Element element, string text)
        {
            if (element is IButtonController button)
                return button.SendClicked;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                return () => tap.SendTapped(view);
            if (element is Cell cell && cell.Parent is ListView list)
                return list.IsGroupingEnabled
                    ? () =>
                    {
                        var (group, index) = ((ITemplatedItemsView<Cell>)list).TemplatedItems.GetGroupAndIndexOfItem(cell.BindingContext);
                        ((IListViewController)list).NotifyRowTapped(group, index, cell);
                    }
                    : () => ((IListViewController)list).NotifyRowTapped(((ITemplatedItemsView<Cell>)list).TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext), cell);
            if (element is Cell tableCell && tableCell.Parent is TableView table)
                return () => ((ITableViewController)table).Model.RowSelected(tableCell);
            // A drawn view takes the touch where it drew the text, as a finger down and up there.
            if (element is VisualElement visual && Platform.GetRenderer(visual)?.View is AView drawn)
            {
                var texts = DrawnTexts(drawn).ToList();
                foreach (var (_, x, y) in texts.Where(t => t.Text == text).Concat(texts.Where(t => t.Text.Contains(text))).Take(1))
                    return () =>
                    {
                        drawn.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
                        drawn.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, x, y, 0));
                    };
            }
            return null;
        }

        static void RefuseWhileModal()
        {
            if (Platform.Current.Alerts.Count > 0 || AndroidSystem.Dialogs.Count > 0)
                throw new InvalidOperationException("An alert is open: only its buttons take a tap");
        }

        static void RefuseIfDisabled(Element element, string text)
        {
            for (; element != null; element = element.Parent)
                if (element is VisualElement visual && !visual.IsEnabled)
                    throw new InvalidOperationException($"{text} cannot be used: the {visual.GetType().Name} is disabled");
        }

        // Presses a button of the open dialog or alert.
        public static void Press(string button) => AndroidSystem.Run(() =>
        {
            if (!Pressed(button))
                throw new InvalidOperationException("No open alert or dialog has " + button);
        });

        static bool Pressed(string button)
        {
            var dialog = AndroidSystem.Dialogs.LastOrDefault(d => d.Buttons.Contains(button, StringComparer.OrdinalIgnoreCase));
            if (dialog != null)
            {
                dialog.Press(button);
                return true;
            }
            var alerts = Platform.Current.Alerts;
            var alert = alerts.LastOrDefault(a => a is AlertArguments args ? args.Accept == button || args.Cancel == button : SheetButtons((ActionSheetArguments)a).Contains(button));
            if (alert == null)
                return false;
            alerts.Remove(alert);
            if (alert is AlertArguments alertArgs)
                alertArgs.SetResult(button == alertArgs.Accept);
            else
                ((ActionSheetArguments)alert).SetResult(button);
            return true;
        }

        // Flips the switch beside the text.
        public static void Flip(string text) => AndroidSystem.Run(() =>
        {
            RefuseWhileModal();
            var label = Items(Platform.Current.VisiblePage).First(i => i.Text?.Contains(text) == true).Element;
            var toggle = ((IElementController)label.Parent).LogicalChildren.OfType<Switch>().First();
            toggle.IsToggled = !toggle.IsToggled;
        });

        // Types into the entry or search bar that has the placeholder (or shows the text).
        public static void Enter(string field, string text) => AndroidSystem.Run(() =>
        {
            RefuseWhileModal();
            var element = Items(Platform.Current.VisiblePage).Select(i => i.Element)
                .First(e => e is InputView input && (input.Placeholder == field || input.Text == field));
            RefuseIfDisabled(element, field);
            Platform.Current.SetKeyboard(true);
            ((InputView)element).Text = text;
            Platform.Current.SetKeyboard(false);
            (element as IEntryController)?.SendCompleted();
            (element as ISearchBarController)?.OnSearchButtonPressed();
        });

        // The list on the visible page shows its next screen of rows, as a swipe up does, and reports
        // the rows that come into view.
        public static void Scroll() => AndroidSystem.Run(() =>
        {
            RefuseWhileModal();
            var list = Find<ListView>().FirstOrDefault() ?? throw new InvalidOperationException("Nothing on the screen scrolls");
            RefuseIfDisabled(list, "The list");
            var rows = Rows(list);
            var first = FirstRow(list, rows.Count);
            var next = Math.Max(first, Math.Min(first + ScreenRows, rows.Count - ScreenRows));
            firstRows.AddOrUpdate(list, new StrongBox<int>(next));
            foreach (var row in rows.Skip(first + ScreenRows).Take(next - first))
                ((IListViewController)list).SendCellAppearing(row);
        });

        const int ScreenRows = 12;
        static readonly ConditionalWeakTable<ListView, StrongBox<int>> firstRows = new ConditionalWeakTable<ListView, StrongBox<int>>();

        // The list's rows, group headers among them.
        static List<Cell> Rows(ListView list)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            return (list.IsGroupingEnabled ? Enumerable.Range(0, cells.Count).SelectMany(i => new[] { cells[i] }.Concat(cells.GetGroup(i))) : cells).ToList();
        }

        // The first row on the screen: a shorter list shows its last rows.
        static int FirstRow(ListView list, int count) =>
            Math.Max(0, Math.Min(firstRows.TryGetValue(list, out var first) ? first.Value : 0, count - ScreenRows));

        // Elements of the visible page, for what the screen cannot show as text.
        public static List<T> Find<T>() where T : Element =>
            AndroidSystem.Run(() => Items(Platform.Current.VisiblePage).Select(i => i.Element).OfType<T>().Distinct().ToList());

        static IEnumerable<string> SheetButtons(ActionSheetArguments sheet) =>
            new[] { sheet.Destruction }.Concat(sheet.Buttons).Concat(new[] { sheet.Cancel }).Where(b => b != null);

        static string Describe(Dialog dialog) => dialog switch
        {
            DatePickerDialog date => date.DatePicker.DateTime.ToString("yyyy-MM-dd"),
            TimePickerDialog time => $"{time.Hour:00}:{time.Minute:00}",
            _ when dialog.View is NumberPicker picker => string.Join(" ", picker.DisplayedValues.Select((v, i) => i == picker.Value ? $"<{v}>" : v)),
            _ => ""
        };

        static IEnumerable<(Element Element, string Text)> Items(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                yield break;
            var text = TextOf(element) ?? (element is ListView { IsEnabled: false } ? "[list]" : null);
            yield return (element, text != null && element is VisualElement { IsEnabled: false } ? text + " (disabled)" : text);
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            if (element is ListView list)
            {
                var rows = Rows(list);
                children = rows.Skip(FirstRow(list, rows.Count)).Take(ScreenRows);
            }
            else if (element is TableView table)
                children = table.Root.SelectMany(section => section);
            else if (element is ViewCell viewCell)
                children = new[] { viewCell.View };
            foreach (var child in children)
                foreach (var item in Items(child))
                    yield return item;
        }

        static string TextOf(Element element) => element switch
        {
            Label label => label.FormattedText?.ToString() ?? label.Text,
            Button button => $"[{button.Text}]",
            ImageButton image => $"[image {(image.Source as FileImageSource)?.File}]",
            Image image => $"[image {(image.Source as FileImageSource)?.File}]",
            Entry entry => $"[entry {entry.Placeholder}: {entry.Text}]",
            SearchBar search => $"[search {search.Placeholder}: {search.Text}]",
            Switch toggle => $"[switch {(toggle.IsToggled ? "on" : "off")}]",
            Picker picker => $"[picker {picker.Title}: {picker.SelectedItem}]",
            SwitchCell cell => $"[switch {cell.Text}: {(cell.On ? "on" : "off")}]",
            TextCell cell => string.IsNullOrEmpty(cell.Detail) ? cell.Text : $"{cell.Text} - {cell.Detail}",
            VisualElement visual when Platform.GetRenderer(visual) is IVisualElementRenderer renderer => Drawn(renderer),
            _ => null
        };

        static string Drawn(IVisualElementRenderer renderer)
        {
            renderer.View.Invalidate();
            var ops = renderer.View.Drawn;
            if (ops.Count == 0)
                return null;
            var texts = DrawnTexts(renderer.View).Select(t => t.Text).ToList();
            return $"<{renderer.Element.GetType().Name} drew {ops.Count} shapes{(texts.Count > 0 ? ": " + string.Join(" | ", texts) : "")}>";
        }

        // The texts the view drew, where it drew them.
        static IEnumerable<(string Text, float X, float Y)> DrawnTexts(AView view) =>
            from op in view.Drawn
            where op.StartsWith("text ") && op.IndexOf(" @(") > 5
            let at = op.Substring(op.IndexOf(" @(") + 3).Split(')')[0].Split(',')
            select (op.Substring(5, op.IndexOf(" @(") - 5), float.Parse(at[0], CultureInfo.InvariantCulture), float.Parse(at[1], CultureInfo.InvariantCulture));
    }
}
