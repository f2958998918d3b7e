/*
 * Hosts a WebView2 reader for the derivation chapters, serving the local Web folder under a
 * virtual HTTPS host, and keeps the window's status text and the Ready task in step with the page.
 * Initialize runs when the control loads. It builds the browser, confines navigation and requests
 * to the virtual host, accepts chapter-selection messages checked against the catalogue, and polls
 * the page script until it reports ready. Callers should await Ready before SetLanguage,
 * SelectChapter, Snapshot or CaptureReader, which drive the page through window.AcademyWeb script
 * calls. The closed flag, set when the window closes, ends the polling loops and status updates.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PelbeTor.Academy.Core;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace PelbeTor.Academy.App;

public sealed class DerivationWindow : Window
{
    /// <summary>
    /// Virtual host name mapped to the Web folder; Local accepts only HTTPS URIs on exactly this
    /// host.
    /// </summary>
    private const string Host = "papers.academy.pelbetor.local";
    private readonly WebView2 view = new();
    private readonly TextBlock status = MainWindow.Text("", 12);
    private readonly DerivationCatalogue catalogue;
    private readonly string userRoot;
    private string language;
    private bool closed;
    /// <summary>
    /// The first TrySetResult wins: true once the page reports ready, false on load failure,
    /// timeout, error or close. Asynchronous continuations keep awaiting code from running inline
    /// inside the event handler that completes it.
    /// </summary>
    private readonly TaskCompletionSource<bool> ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public Task<bool> Ready => ready.Task;

    /// <summary>
    /// Carries the chapter id, its title in the current language, and whether the message's
    /// askBeatrix property was JSON true.
    /// </summary>
    public event Action<string, string, bool>? ChapterSelected;

    public DerivationWindow(DerivationCatalogue catalogue, string language, string userRoot)
    {
        this.catalogue = catalogue;
        this.language = language;
        this.userRoot = userRoot;
        // Any language other than "en" gets the Spanish title.
        Title = "PelbeTor Academy · " + (language == "en" ? "Derive the equations" : "Derivar las ecuaciones");
        // Sizes are capped at the work area, so a 1280-pixel-wide work area gives a width of 1280
        // rather than 1400.
        Width = Math.Min(1400, SystemParameters.WorkArea.Width);
        Height = Math.Min(960, SystemParameters.WorkArea.Height);
        MinWidth = Math.Min(800, SystemParameters.WorkArea.Width);
        MinHeight = Math.Min(650, SystemParameters.WorkArea.Height);
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        var root = new DockPanel();
        status.Text = language == "en" ? "Preparing the reviewed mathematical course…" : "Preparando el recorrido matemático revisado…";
        status.Margin = new Thickness(16, 8, 16, 8);
        DockPanel.SetDock(status, Dock.Bottom);
        root.Children.Add(status);
        // The view is added last so the DockPanel gives it all the space left after the bottom
        // status line.
        root.Children.Add(view);
        Content = root;
        // Initialization waits for Loaded; if Loaded fires again, Initialize returns once
        // CoreWebView2 exists.
        view.Loaded += async (_, _) => await Initialize();
        // Closing releases anyone awaiting Ready with false before the view is disposed.
        Closed += (_, _) => { closed = true; ready.TrySetResult(false); view.Dispose(); };
    }

    private static bool Local(string uri)
    {
        return Uri.TryCreate(uri, UriKind.Absolute, out var parsed)
            && parsed.Scheme == Uri.UriSchemeHttps && parsed.Host == Host;
    }

    private static void OpenReference(string uri)
    {
        // External HTTPS links open through the shell's default handler; other schemes are dropped
        // silently.
        if (Uri.TryCreate(uri, UriKind.Absolute, out var parsed) && parsed.Scheme == Uri.UriSchemeHttps)
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(parsed.AbsoluteUri) { UseShellExecute = true });
    }

    private async Task Initialize()
    {
        if (view.CoreWebView2 is not null) return;
        try
        {
            // Each window keeps its own user data folder under userRoot, and each await is capped
            // at 20 seconds; a TimeoutException lands in the outer catch.
            var env = await CoreWebView2Environment.CreateAsync(
                userDataFolder: Path.Combine(userRoot, "PapersWebView")).WaitAsync(TimeSpan.FromSeconds(20));
            // The window may have closed during the await, and the view is disposed by then.
            if (closed) return;
            await view.EnsureCoreWebView2Async(env).WaitAsync(TimeSpan.FromSeconds(20));
            if (closed) return;
            var web = view.CoreWebView2 ?? throw new InvalidOperationException("WebView2 did not initialize.");
            // DenyCors keeps pages from other origins from reading these files.
            web.SetVirtualHostNameToFolderMapping(
                Host, Path.Combine(AppContext.BaseDirectory, "Web"), CoreWebView2HostResourceAccessKind.DenyCors);
            web.Settings.IsWebMessageEnabled = true;
            web.Settings.AreDevToolsEnabled = false;
            web.Settings.AreDefaultContextMenusEnabled = false;
            web.PermissionRequested += (_, e) => e.State = CoreWebView2PermissionState.Deny;
            // Blocks any navigation away from the virtual host; a link the user clicked opens in
            // the system browser instead.
            web.NavigationStarting += (_, e) => { if (!Local(e.Uri)) { e.Cancel = true; if (e.IsUserInitiated) OpenReference(e.Uri); } };
            web.NewWindowRequested += (_, e) => { e.Handled = true; if (e.IsUserInitiated) OpenReference(e.Uri); };
            web.WebResourceRequested += (_, e) =>
            {
                // Any request not on the virtual host, and not data: or blob:, gets an empty 403,
                // which keeps the page offline. The "*" filter registered below routes every
                // request through this check.
                if (!Local(e.Request.Uri) && !e.Request.Uri.StartsWith("data:") && !e.Request.Uri.StartsWith("blob:"))
                    e.Response = web.Environment.CreateWebResourceResponse(
                        new MemoryStream(), 403, "Offline course only", "Content-Type: text/plain");
            };
            web.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            web.WebMessageReceived += (_, e) =>
            {
                // Messages from another origin, or with more than 4000 characters of JSON, are
                // dropped before parsing.
                if (!Local(e.Source) || e.WebMessageAsJson.Length > 4000) return;
                try
                {
                    using var document = JsonDocument.Parse(e.WebMessageAsJson);
                    var root = document.RootElement;
                    // A missing property throws KeyNotFoundException, and a non-string value makes
                    // GetString throw InvalidOperationException; the catch below swallows both, so
                    // malformed messages are ignored.
                    if (root.GetProperty("type").GetString() != "academy-derivation") return;
                    var chapter = catalogue.Find(root.GetProperty("chapterId").GetString() ?? "");
                    // Selection counts only if the chapter exists and the message's language,
                    // content hash and version match this window and catalogue.
                    if (chapter is null || root.GetProperty("language").GetString() != language
                        || root.GetProperty("contentSha256").GetString() != catalogue.Sha256
                        || root.GetProperty("version").GetString() != catalogue.Version) return;
                    // Only a literal JSON true enables it; a missing property or the string "true"
                    // gives false.
                    bool askBeatrix = root.TryGetProperty("askBeatrix", out var value)
                        && value.ValueKind == JsonValueKind.True;
                    ChapterSelected?.Invoke(chapter.Id, chapter.Title.In(language), askBeatrix);
                }
                catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException) { }
            };
            web.NavigationCompleted += async (_, e) =>
            {
                try
                {
                    if (closed) return;
                    // A navigation cancelled by the guard above, such as an outside link, is no load failure.
                    if (e.WebErrorStatus == CoreWebView2WebErrorStatus.OperationCanceled) return;
                    if (!e.IsSuccess)
                    {
                        status.Text = language == "en" ? "The mathematical reader could not be loaded." : "No se ha podido cargar el recorrido matemático.";
                        ready.TrySetResult(false); return;
                    }
                    // Polls up to 80 times, 150 ms apart (about 12 seconds plus script time),
                    // until the page's snapshot reports ready.
                    for (int i = 0; i < 80; i++)
                    {
                        if (closed) return;
                        // ExecuteScriptAsync returns JSON, so a boolean true arrives as the string
                        // "true".
                        var result = await view.ExecuteScriptAsync(
                            "Boolean(window.AcademyWeb && window.AcademyWeb.snapshot().ready)");
                        if (closed) return;
                        if (result == "true")
                        {
                            status.Text = language == "en"
                                ? "Reviewed derivations · select a chapter to ask Beatrix in the main window."
                                : "Derivaciones revisadas · selecciona un capítulo para preguntar a Beatrix en la ventana principal.";
                            ready.TrySetResult(true); return;
                        }
                        await Task.Delay(150);
                    }
                    status.Text = language == "en" ? "Mathematical typesetting did not finish." : "La composición de las ecuaciones no ha terminado.";
                    ready.TrySetResult(false);
                }
                catch (Exception ex) when (ex is InvalidOperationException or System.Runtime.InteropServices.COMException)
                {
                    if (!closed) status.Text = (language == "en" ? "Mathematical reader unavailable: " : "Recorrido matemático no disponible: ") + ex.Message;
                    ready.TrySetResult(false);
                }
            };
            // The query string tells the page which view to show, that it is embedded, and its
            // language.
            web.Navigate($"https://{Host}/index.html?view=derivations&embedded=1&lang={language}");
        }
        catch (Exception ex) when (ex is WebView2RuntimeNotFoundException or IOException or InvalidOperationException or TimeoutException or System.Runtime.InteropServices.COMException)
        {
            status.Text = (language == "en" ? "Mathematical reader unavailable: " : "Recorrido matemático no disponible: ") + ex.Message;
            ready.TrySetResult(false);
        }
    }

    /// <summary>
    /// Any value other than "en" becomes "es". The title and status are updated first; then, if the
    /// browser exists, the page switches language and WaitForMath waits for re-typesetting. A
    /// failure shows in the status line instead of being thrown.
    /// </summary>
    public async Task SetLanguage(string value)
    {
        if (closed) return;
        language = value == "en" ? "en" : "es";
        Title = "PelbeTor Academy · " + (language == "en" ? "Derive the equations" : "Derivar las ecuaciones");
        status.Text = language == "en"
            ? "Reviewed derivations · select a chapter to ask Beatrix in the main window."
            : "Derivaciones revisadas · selecciona un capítulo para preguntar a Beatrix en la ventana principal.";
        try
        {
            if (view.CoreWebView2 is not null)
            {
                // JsonSerializer.Serialize produces a quoted, escaped string literal that is safe
                // to splice into the script.
                await view.ExecuteScriptAsync($"window.AcademyWeb.setLanguage({JsonSerializer.Serialize(language)})");
                await WaitForMath();
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or TimeoutException or System.Runtime.InteropServices.COMException)
        { if (!closed) status.Text = (language == "en" ? "Mathematical reader unavailable: " : "Recorrido matemático no disponible: ") + ex.Message; }
    }

    public async Task SelectChapter(string id)
    {
        // Ids the catalogue does not know are rejected before any script runs. A TimeoutException
        // from WaitForMath reaches the caller.
        if (catalogue.Find(id) is null)
            throw new ArgumentException("Unknown mathematical chapter.");
        await view.ExecuteScriptAsync($"window.AcademyWeb.selectChapter({JsonSerializer.Serialize(id)})");
        await WaitForMath();
    }

    private async Task WaitForMath()
    {
        // Up to 100 polls 100 ms apart, about 10 seconds. Returns quietly if the window closes and
        // throws TimeoutException if the page never reports ready.
        for (int attempt = 0; attempt < 100; attempt++)
        {
            if (closed) return;
            if (await view.ExecuteScriptAsync("Boolean(window.AcademyWeb && window.AcademyWeb.snapshot().ready)") == "true")
                return;
            await Task.Delay(100);
        }
        throw new TimeoutException("Mathematical typesetting did not finish.");
    }

    public async Task<JsonElement> Snapshot()
    {
        using var document = JsonDocument.Parse(await view.ExecuteScriptAsync("window.AcademyWeb.snapshot()"));
        // Clone copies the root so the returned element outlives the disposed document.
        return document.RootElement.Clone();
    }

    public async Task CaptureReader(string path)
    {
        // Throws if the browser never initialized. File.Create overwrites an existing file at path
        // with the PNG of the visible page.
        var web = view.CoreWebView2 ?? throw new InvalidOperationException("Mathematical reader not loaded.");
        await using var image = File.Create(path);
        await web.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, image);
    }
}
