/*
 * Hosts the offline doctoral activities in WebView2 on their own virtual host, with a button that
 * opens a local PDF manual in the current language. Initialize runs on Loaded and confines
 * navigation and requests to the host, as the derivation reader does, but web messages are
 * disabled, so the page has no channel back to the app. After navigation, WaitReady polls until
 * the snapshot reports both ready and doctoral; then the current language is pushed to the page
 * and Ready completes true. Public methods drive the page through window.AcademyWeb; the closed
 * flag makes them return early, except Snapshot, which throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace PelbeTor.Academy.App;

public sealed class DoctoralWindow : Window
{
    private const string Host = "doctoral.academy.pelbetor.local";
    /// <summary>
    /// Activity ids accepted by SelectActivity; ordinal comparison means case must match exactly.
    /// </summary>
    internal static readonly HashSet<string> Activities = new(StringComparer.Ordinal)
    {
        "home", "sync", "sequence", "guided", "campaign", "blind", "inverse", "cases", "advanced", "assessment"
    };
    private readonly WebView2 view = new();
    private readonly TextBlock status = MainWindow.Text("", 12);
    private readonly Button manual = new() { Padding = new Thickness(14, 7, 14, 7), Margin = new Thickness(12, 6, 12, 6) };
    private readonly string userRoot;
    private string language;
    private bool closed;
    /// <summary>
    /// Blocks re-entry when Loaded fires more than once. It is never reset.
    /// </summary>
    private bool initializing;
    private readonly TaskCompletionSource<bool> ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public Task<bool> Ready => ready.Task;

    public DoctoralWindow(string language, string userRoot)
    {
        // Any value other than "en" becomes "es".
        this.language = language == "en" ? "en" : "es";
        this.userRoot = userRoot;
        Width = Math.Min(1450, SystemParameters.WorkArea.Width);
        Height = Math.Min(980, SystemParameters.WorkArea.Height);
        MinWidth = Math.Min(820, SystemParameters.WorkArea.Width);
        MinHeight = Math.Min(680, SystemParameters.WorkArea.Height);
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        UpdateLabels();
        var root = new DockPanel();
        status.Margin = new Thickness(16, 8, 16, 8);
        manual.Click += (_, _) =>
        {
            // The path is rebuilt on each click from the current language; if the PDF is missing,
            // the click does nothing.
            var path = Path.Combine(AppContext.BaseDirectory, "Docs", this.language == "en" ? "DOCTORAL_MANUAL_EN.pdf" : "DOCTORAL_MANUAL_ES.pdf");
            if (File.Exists(path)) System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
        };
        DockPanel.SetDock(manual, Dock.Top);
        root.Children.Add(manual);
        DockPanel.SetDock(status, Dock.Bottom);
        root.Children.Add(status);
        // Manual on top, status at the bottom; the view, added last, fills the rest.
        root.Children.Add(view);
        Content = root;
        view.Loaded += async (_, _) => await Initialize();
        Closed += (_, _) => { closed = true; ready.TrySetResult(false); view.Dispose(); };
    }

    /// <summary>
    /// Also called by SetLanguage, which therefore replaces any error text in the status line with
    /// the default message.
    /// </summary>
    private void UpdateLabels()
    {
        Title = "PelbeTor Academy · " + (language == "en" ? "Doctoral laboratory" : "Laboratorio doctoral");
        manual.Content = language == "en" ? "Doctoral manual (PDF)" : "Manual doctoral (PDF)";
        status.Text = language == "en"
            ? "Offline activities · reviewed Beatrix hints without LLM generation · local evidence"
            : "Actividades sin conexión · pistas revisadas de Beatrix sin generación LLM · evidencias locales";
    }

    private static bool Local(string uri)
        => Uri.TryCreate(uri, UriKind.Absolute, out var parsed)
           && parsed.Scheme == Uri.UriSchemeHttps && parsed.Host == Host;
    private static void OpenReference(string uri)
    {
        if (Uri.TryCreate(uri, UriKind.Absolute, out var parsed)
            && parsed.Scheme == Uri.UriSchemeHttps && string.IsNullOrEmpty(parsed.UserInfo))
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(parsed.AbsoluteUri) { UseShellExecute = true });
    }

    private async Task Initialize()
    {
        if (initializing || closed) return;
        initializing = true;
        try
        {
            var env = await CoreWebView2Environment.CreateAsync(
                userDataFolder: Path.Combine(userRoot, "DoctoralWebView")).WaitAsync(TimeSpan.FromSeconds(20));
            if (closed) return;
            await view.EnsureCoreWebView2Async(env).WaitAsync(TimeSpan.FromSeconds(20));
            if (closed) return;
            var web = view.CoreWebView2 ?? throw new InvalidOperationException("WebView2 did not initialize.");
            web.SetVirtualHostNameToFolderMapping(Host,
                Path.Combine(AppContext.BaseDirectory, "Web"), CoreWebView2HostResourceAccessKind.DenyCors);
            // No message handler is registered here, and disabling messages means the page cannot
            // post to the app.
            web.Settings.IsWebMessageEnabled = false;
            web.Settings.AreDevToolsEnabled = false;
            web.Settings.AreDefaultContextMenusEnabled = false;
            web.PermissionRequested += (_, e) => e.State = CoreWebView2PermissionState.Deny;
            // Off-host navigation is cancelled; a link the user clicked goes to the system
            // browser.
            web.NavigationStarting += (_, e) => { if (!Local(e.Uri)) { e.Cancel = true; if (e.IsUserInitiated) OpenReference(e.Uri); } };
            web.NewWindowRequested += (_, e) => { e.Handled = true; if (e.IsUserInitiated) OpenReference(e.Uri); };
            web.WebResourceRequested += (_, e) =>
            {
                // Off-host requests other than data: and blob: get an empty 403; the "*" filter
                // below sends every request here.
                if (!Local(e.Request.Uri) && !e.Request.Uri.StartsWith("data:", StringComparison.Ordinal)
                    && !e.Request.Uri.StartsWith("blob:", StringComparison.Ordinal))
                    e.Response = web.Environment.CreateWebResourceResponse(
                        new MemoryStream(), 403, "Offline doctoral activities only", "Content-Type: text/plain");
            };
            web.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            web.NavigationCompleted += async (_, e) =>
            {
                if (closed) return;
                try
                {
                    // A navigation cancelled by the guard above, such as an outside link, is no load failure.
                    if (e.WebErrorStatus == CoreWebView2WebErrorStatus.OperationCanceled) return;
                    if (!e.IsSuccess) { ready.TrySetResult(false); status.Text = language == "en" ? "The doctoral activities could not load." : "No se pudieron cargar las actividades doctorales."; return; }
                    // A TimeoutException from WaitReady is caught below and completes Ready with
                    // false.
                    await WaitReady();
                    if (!closed)
                    {
                        // Reapplies the window's current language, which SetLanguage may have
                        // changed after the query string was built.
                        await view.ExecuteScriptAsync($"window.AcademyWeb.setLanguage({JsonSerializer.Serialize(language)})");
                        ready.TrySetResult(true);
                    }
                }
                catch (Exception ex) when (ex is TimeoutException or InvalidOperationException or System.Runtime.InteropServices.COMException)
                { if (!closed) status.Text = (language == "en" ? "Doctoral activities unavailable: " : "Actividades doctorales no disponibles: ") + ex.Message; ready.TrySetResult(false); }
            };
            web.Navigate($"https://{Host}/index.html?view=doctoral&embedded=1&tutorBridge=0&lang={language}");
        }
        catch (Exception ex) when (ex is WebView2RuntimeNotFoundException or IOException or InvalidOperationException or TimeoutException or System.Runtime.InteropServices.COMException)
        { if (!closed) status.Text = (language == "en" ? "Doctoral activities unavailable: " : "Actividades doctorales no disponibles: ") + ex.Message; ready.TrySetResult(false); }
    }

    private async Task WaitReady()
    {
        // 160 attempts 125 ms apart, about 20 seconds. Optional chaining makes a missing
        // AcademyWeb give false rather than a script error.
        for (int attempt = 0; attempt < 160; attempt++)
        {
            if (closed) return;
            if (await view.ExecuteScriptAsync("Boolean(window.AcademyWeb?.snapshot().ready && window.AcademyWeb.snapshot().doctoral)") == "true")
                return;
            await Task.Delay(125);
        }
        throw new TimeoutException("Doctoral activities did not finish loading.");
    }

    /// <summary>
    /// Unlike the derivation reader, this does not wait for the page to finish re-rendering.
    /// </summary>
    public async Task SetLanguage(string value)
    {
        if (closed) return;
        language = value == "en" ? "en" : "es";
        UpdateLabels();
        if (view.CoreWebView2 is not null)
            await view.ExecuteScriptAsync($"window.AcademyWeb.setLanguage({JsonSerializer.Serialize(language)})");
    }

    public async Task SelectActivity(string id)
    {
        if (closed) return;
        // Ids outside Activities are rejected before any script runs; nothing waits for the page
        // to switch views.
        if (!Activities.Contains(id)) throw new ArgumentException("Unknown doctoral activity.");
        await view.ExecuteScriptAsync($"window.AcademyWeb.selectDoctoralView({JsonSerializer.Serialize(id)})");
    }

    public async Task<JsonElement> Snapshot()
    {
        // Throws rather than returning a value, since no snapshot can be produced once closed.
        if (closed) throw new InvalidOperationException("Doctoral window closed.");
        using var document = JsonDocument.Parse(await view.ExecuteScriptAsync("window.AcademyWeb.snapshot()"));
        return document.RootElement.Clone();
    }

    public async Task Capture(string path)
    {
        if (closed) return;
        // Returns quietly if closed, but throws if the browser never initialized; File.Create
        // overwrites any existing file.
        var web = view.CoreWebView2 ?? throw new InvalidOperationException("Doctoral activities are not loaded.");
        await using var file = File.Create(path);
        await web.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, file);
    }
}
