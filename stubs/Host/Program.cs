// The start: does the phone's part and no more. Creates and starts MainApplication, starts MainActivity, then
// prints the page shown (its title and the texts of its labels, entries and buttons). The one optional argument
// sets the server address (the "serverUrl" preference).
using Android.OS;
using Android.Runtime;
using Belbeza;

TaskCompletionSource<Page> shown = new TaskCompletionSource<Page>();
Looper.MainLooper.Post(() =>
{
    MainApplication application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
    if (args.Length > 0)
    {
        Preferences.Default.Set("serverUrl", args[0]);
    }
    application.OnCreate();
    new MainActivity().PerformCreate(null);
    // the page is read once the work the start posted (the reader services' broadcasts) has run
    Looper.MainLooper.Post(() =>
    {
        Page page = Application.Current.Windows[0].Page;
        while (page is NavigationPage navigation)
        {
            page = navigation.CurrentPage;
        }
        shown.SetResult(page);
    });
});
Page page = shown.Task.Result;
TaskCompletionSource<string> text = new TaskCompletionSource<string>();
Looper.MainLooper.Post(() => text.SetResult(Describe(page)));
Console.Write(text.Task.Result);

static string Describe(Page page)
{
    System.Text.StringBuilder output = new System.Text.StringBuilder($"{page.GetType().Name}: {page.Title}".TrimEnd() + "\n");
    void Walk(IVisualTreeElement element)
    {
        string line = element switch
        {
            Label label => label.Text,
            Entry entry => $"[{entry.Placeholder}]",
            Button button => $"({button.Text})",
            _ => null,
        };
        if (!string.IsNullOrEmpty(line))
        {
            output.AppendLine("  " + line);
        }
        foreach (IVisualTreeElement child in element.GetVisualChildren())
        {
            Walk(child);
        }
    }
    Walk(page);
    return output.ToString();
}
