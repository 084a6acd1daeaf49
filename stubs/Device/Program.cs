// Stand-in for an Android phone: it loads the head, creates the activity marked MainLauncher and
// calls OnCreate as Android does, then shows each screen as text and takes the user's input from
// stdin, a line each (see the README).
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

static class Program
{
    /// <summary>Something on the screen that a tap reaches, with the texts and image names it is found by.</summary>
    class Target
    {
        public List<string> Names = new List<string>();
        public Func<Task> Tap;
        public View View;
    }

    static int Main(string[] args)
    {
        int option = Array.IndexOf(args, "--storage");
        string storage = option >= 0 && option + 1 < args.Length ? args[option + 1] : Environment.GetEnvironmentVariable("FOM_DEVICE") ?? "device";
        storage = Path.GetFullPath(storage);
        Directory.CreateDirectory(storage);
        Environment.SetEnvironmentVariable("FOM_DEVICE", storage);
        Console.WriteLine("device: storage " + storage);

        Type launcher = Assembly.Load("BRIRIREX.Mobile.Droid").GetTypes()
            .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        Headless.ScreenChanged += () => Headless.Post(Print);

        Headless.Run(() =>
        {
            var activity = (Activity)Activator.CreateInstance(launcher);
            // OnCreate gets a null bundle, as on a fresh launch. The stub never recreates the
            // activity or calls other lifecycle methods such as OnResume.
            launcher.GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(activity, new object[] { null });
            new Thread(ReadInput) { IsBackground = true }.Start();
        });
        return 0;
    }

    static void ReadInput()
    {
        string line;

        // The first screen is shown before any input is taken.
        OnMainThread(() => { });

        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            line = line.Trim();
            if (line.Length == 0)
                continue;

            Console.WriteLine("> " + line);
            var done = new TaskCompletionSource<bool>();
            Headless.Post(async () =>
            {
                try
                {
                    await Execute(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("!! " + e.Message);
                }
                done.SetResult(true);
            });
            done.Task.Wait();

            // What the input started gets a moment on the main thread before the screen is shown.
            Thread.Sleep(300);
            OnMainThread(Print);
        }

        Environment.Exit(0);
    }

    static void OnMainThread(Action action)
    {
        var done = new ManualResetEventSlim();
        Headless.Post(() =>
        {
            action();
            done.Set();
        });
        done.Wait();
    }

    static async Task Execute(string line)
    {
        string[] words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
        string rest = string.Join(" ", words.Skip(1));

        // An alert is modal: until it is answered, nothing under it can be touched.
        if (Headless.Alert != null && new[] { "tap", "info", "drag", "back" }.Contains(words[0]))
            throw new InvalidOperationException("an alert waits for an answer");

        switch (words[0])
        {
            case "look":
                break;
            case "tap":
                await Find(rest).Tap();
                break;
            case "info":
                View info = Descendants(Find(rest).View).OfType<Image>().FirstOrDefault(i => i.IsVisible && i.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    ?? throw new InvalidOperationException("no info icon on " + rest);
                info.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(info);
                break;
            case "drag":
                View dragged = Find(words[1]).View, target = Find(words[2]).View;
                // The drag goes straight from DragStarting to Drop, without the DragOver events a
                // device raises while dragging.
                DragStartingEventArgs drag = dragged.GestureRecognizers.OfType<DragGestureRecognizer>().Single().SendDragStarting(dragged);
                if (!drag.Cancel)
                    await target.GestureRecognizers.OfType<DropGestureRecognizer>().Single().SendDrop(new DropEventArgs(drag.Data.View));
                break;
            case "answer":
                AlertArguments alert = Headless.Alert ?? throw new InvalidOperationException("no alert shows");
                if (rest == alert.Accept)
                    Headless.Answer(alert, true);
                else if (rest == alert.Cancel)
                    Headless.Answer(alert, false);
                else
                    throw new InvalidOperationException($"the alert has no button {rest}");
                break;
            case "back":
                Page top = Headless.VisiblePage;
                // A back press that nothing handles leaves the app running here, where Android
                // closes the activity.
                if (!top.SendBackButtonPressed() && Headless.Application.NavigationProxy.ModalStack.Contains(top))
                    await Headless.Application.MainPage.Navigation.PopModalAsync();
                break;
            case "wait":
                var watch = Stopwatch.StartNew();
                while (!Screen().Contains(rest))
                {
                    if (watch.Elapsed.TotalSeconds > 60)
                        throw new TimeoutException("timed out waiting for " + rest);
                    await Task.Delay(100);
                }
                break;
            default:
                throw new InvalidOperationException("unknown input: " + words[0]);
        }
    }

    static Page Inner(Page page)
    {
        while (page is IPageContainer<Page> container && container.CurrentPage != null)
            page = container.CurrentPage;
        return page;
    }

    static Target Find(string name)
    {
        List<Target> targets = Targets();

        return targets.FirstOrDefault(t => t.Names.Contains(name))
            ?? targets.FirstOrDefault(t => t.Names.Any(n => n.Contains(name)))
            ?? throw new InvalidOperationException("nothing to tap: " + name);
    }

    static void Print() => Console.WriteLine(Screen());

    static string Screen()
    {
        var lines = new List<string>();
        Page page = Inner(Headless.VisiblePage);

        lines.Add("== " + page.Title);
        if (page.ToolbarItems.Count > 0)
            lines.Add("toolbar: " + string.Join(" | ", page.ToolbarItems.Select(i => ItemName(i) + (i.IsEnabled ? "" : " (disabled)"))));
        Walk(page, lines, null);

        AlertArguments alert = Headless.Alert;
        if (alert != null)
            lines.Add($"alert: {alert.Title}: {alert.Message}" + string.Concat(new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $" [{b}]")));

        return string.Join(Environment.NewLine, lines) + Environment.NewLine + "--";
    }

    static List<Target> Targets()
    {
        var targets = new List<Target>();
        Page page = Inner(Headless.VisiblePage);

        foreach (ToolbarItem item in page.ToolbarItems)
            targets.Add(new Target
            {
                Names = { ItemName(item) },
                Tap = () =>
                {
                    // A disabled toolbar item throws here, where a phone ignores the tap.
                    if (!item.IsEnabled)
                        throw new InvalidOperationException(ItemName(item) + " is disabled");
                    ((IMenuItemController)item).Activate();
                    return Task.CompletedTask;
                },
            });

        Walk(page, new List<string>(), targets);
        return targets;
    }

    /// <summary>
    /// Adds a line for each visible label, button, progress bar, list row and tappable view, and
    /// when targets is given, what a tap reaches.
    /// </summary>
    static void Walk(Element element, List<string> lines, List<Target> targets)
    {
        if (element is VisualElement visual && !visual.IsVisible)
            return;

        switch (element)
        {
            case Label label:
                if (!string.IsNullOrEmpty(label.Text))
                    lines.Add("label: " + label.Text);
                return;
            case Button button:
                lines.Add("button: " + button.Text + (button.IsEnabled ? "" : " (disabled)"));
                targets?.Add(new Target { Names = { button.Text }, View = button, Tap = () => Run(button.IsEnabled, button.Text, button.SendClicked) });
                return;
            case ProgressBar bar:
                lines.Add($"progress: {bar.Progress:0%}");
                return;
            case ActivityIndicator indicator:
                if (indicator.IsRunning)
                    lines.Add("busy");
                return;
            case Image image:
                if (Tappable(image))
                {
                    lines.Add("image: " + ImageName(image.Source));
                    targets?.Add(Tapped(image, new List<string> { ImageName(image.Source) }));
                }
                return;
            case ListView list:
                int index = 0;
                foreach (Cell cell in list.TemplatedItems.ToList())
                {
                    int row = index++;
                    View view = (cell as ViewCell)?.View;
                    List<string> names = Texts(view, true);
                    lines.Add("row: " + string.Join(" ", names) + Background(view));
                    targets?.Add(new Target { Names = names, View = view, Tap = () => Run(true, "", () => list.NotifyRowTapped(row, cell)) });
                }
                return;
            case Layout<View> layout when Tappable(layout):
                List<string> texts = Texts(layout, false);
                lines.Add("tap: " + string.Join(" ", texts) + Background(layout));
                targets?.Add(Tapped(layout, texts));
                return;
            case ContentView area when Tappable(area):
                lines.Add("area: outside");
                targets?.Add(Tapped(area, new List<string> { "outside" }));
                break;
        }

        foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            Walk(child, lines, targets);
    }

    static Task Run(bool enabled, string name, Action action)
    {
        // Only buttons pass false here. A disabled button throws, where a phone ignores the tap.
        if (!enabled)
            throw new InvalidOperationException(name + " is disabled");
        action();
        return Task.CompletedTask;
    }

    static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    static Target Tapped(View view, List<string> names) => new Target
    {
        Names = names,
        View = view,
        Tap = () => Run(true, "", () => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view)),
    };

    /// <summary>The visible texts under a view, with image names in brackets when images is set.</summary>
    static List<string> Texts(View view, bool images)
    {
        var texts = new List<string>();
        foreach (Element e in Descendants(view))
        {
            if (e is Label label && !string.IsNullOrEmpty(label.Text))
                texts.Add(label.Text);
            else if (images && e is Image image)
                texts.Add("[" + ImageName(image.Source) + "]");
        }
        return texts;
    }

    static IEnumerable<Element> Descendants(Element element)
    {
        if (element == null || element is VisualElement visual && !visual.IsVisible)
            yield break;

        yield return element;
        foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            foreach (Element e in Descendants(child))
                yield return e;
    }

    static string Background(VisualElement view) => view == null || view.BackgroundColor.IsDefault ? "" : " bg " + view.BackgroundColor.ToHex();

    static string ImageName(ImageSource source) => (source as FileImageSource)?.File ?? source?.ToString() ?? "";

    static string ItemName(ToolbarItem item) => string.IsNullOrEmpty(item.Text) ? ImageName(item.IconImageSource) : item.Text;
}
