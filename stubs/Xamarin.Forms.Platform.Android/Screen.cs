// Stand-in for the phone's screen and touch (not to be had here): the visible page as text
// (titles, labels, buttons, entries, switches, list rows, what renderers drew), open alerts,
// dialogs and pickers, the progress HUD, the last toast and the home screen's widgets; and the
// taps, button presses and typing a user would do on it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Host;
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

        // Presses the open alert's or dialog's button, else taps the button, cell or tappable view showing the text (the whole text first, else a part).
        public static void Tap(string text) => AndroidSystem.Run(() =>
        {
            if (Pressed(text))
                return;
            var items = Items(Platform.Current.VisiblePage).ToList();
            var item = items.FirstOrDefault(i => i.Text == text || i.Text == $"[{text}]").Element
                       ?? items.FirstOrDefault(i => i.Text?.Contains(text) == true).Element
                       ?? throw new InvalidOperationException("Nothing on the screen shows " + text);
            for (var element = item; element != null && !(element is Page); element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsEnabled)
                    throw new InvalidOperationException(text + " is disabled");
                if (element is IButtonController button)
                {
                    button.SendClicked();
                    return;
                }
                if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    tap.SendTapped(view);
                    return;
                }
                if (element is Cell cell)
                {
                    if (cell.Parent is ListView list && list.IsGroupingEnabled)
                    {
                        var (group, index) = ((ITemplatedItemsView<Cell>)list).TemplatedItems.GetGroupAndIndexOfItem(cell.BindingContext);
                        ((IListViewController)list).NotifyRowTapped(group, index, cell);
                    }
                    else if (cell.Parent is ListView list2)
                        ((IListViewController)list2).NotifyRowTapped(((ITemplatedItemsView<Cell>)list2).TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext), cell);
                    else if (cell.Parent is TableView table)
                        ((ITableViewController)table).Model.RowSelected(cell);
                    return;
                }
            }
            throw new InvalidOperationException(text + " cannot be tapped");
        });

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
            var label = Items(Platform.Current.VisiblePage).First(i => i.Text?.Contains(text) == true).Element;
            var toggle = ((IElementController)label.Parent).LogicalChildren.OfType<Switch>().First();
            toggle.IsToggled = !toggle.IsToggled;
        });

        // Types into the entry or search bar that has the placeholder (or shows the text).
        public static void Enter(string field, string text) => AndroidSystem.Run(() =>
        {
            var element = Items(Platform.Current.VisiblePage).Select(i => i.Element)
                .First(e => e is InputView input && (input.Placeholder == field || input.Text == field));
            Platform.Current.SetKeyboard(true);
            ((InputView)element).Text = text;
            Platform.Current.SetKeyboard(false);
            (element as IEntryController)?.SendCompleted();
            (element as ISearchBarController)?.OnSearchButtonPressed();
        });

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
            yield return (element, TextOf(element));
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            if (element is ListView list)
            {
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                children = list.IsGroupingEnabled ? Enumerable.Range(0, cells.Count).SelectMany(i => new[] { cells[i] }.Concat(cells.GetGroup(i))) : cells;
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
            Button button => $"[{button.Text}]{(button.IsEnabled ? "" : " (disabled)")}",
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
            var texts = ops.Where(o => o.StartsWith("text ")).Select(o => o.Substring(5, o.IndexOf(" @") - 5)).Where(t => t.Length > 0).ToList();
            return $"<{renderer.Element.GetType().Name} drew {ops.Count} shapes{(texts.Count > 0 ? ": " + string.Join(" ", texts) : "")}>";
        }
    }
}
