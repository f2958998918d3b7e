/*
 * Keeps at most one derivations reader and one doctoral window open at a time, while each workshop
 * click opens a fresh workshop window. Workshop contexts and chapter picks arrive through window
 * events and are stored in fields. UpdateLabels then rebuilds every visible text from those fields
 * and the current language, so any state change must be followed by a call to it. The combo boxes
 * and capture buttons act only on an open reader window, wait on its Ready task first, and send
 * results or error messages to the snapshot text or a message box. Switching language relabels
 * this window first, then passes the new language on to the open reader windows.
 */
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelbeTor.Academy.Core;
using Microsoft.Win32;

namespace PelbeTor.Academy.App;

/// <summary>
/// The program's start window: opens the workshop, the derivations reader and the doctoral
/// laboratory, switches their language and shows what they last sent.
/// </summary>
public sealed class MainWindow : Window
{
    private readonly string userRoot;
    /// <summary>
    /// Always "en" or "es"; SwitchLanguage flips between the two.
    /// </summary>
    private string language;
    /// <summary>
    /// Null while the window is closed. The Closed handlers reset it, so the next click builds a
    /// new window instead of activating a closed one.
    /// </summary>
    private DerivationWindow? derivations;
    private DoctoralWindow? doctoral;
    private readonly TextBlock heading = Text("", 26, true);
    private readonly TextBlock intro = Text("", 14);
    private readonly Button workshopButton = new(), derivationsButton = new(), doctoralButton = new(), languageButton = new();
    private readonly Button captureDerivations = new(), captureDoctoral = new();
    private readonly ComboBox chapters = new() { Width = 260 }, activities = new() { Width = 260 };
    private readonly TextBlock contextText = Text("", 13), chapterText = Text("", 13), snapshotText = Text("", 12);
    /// <summary>
    /// A laboratory name with a null context means the workshop published a cleared result; both
    /// null means nothing has been published yet.
    /// </summary>
    private string? laboratory, context, chapterTitle;
    private bool askBeatrix;

    public MainWindow(string language, string userRoot)
    {
        // Any value other than "en" becomes "es", the same rule AcademyWindow applies.
        this.language = language == "en" ? "en" : "es";
        this.userRoot = userRoot;
        // Clamped to the work area so the window fits smaller screens.
        Width = Math.Min(980, SystemParameters.WorkArea.Width);
        Height = Math.Min(820, SystemParameters.WorkArea.Height);
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        foreach (var button in new[] { workshopButton, derivationsButton, doctoralButton, languageButton, captureDerivations, captureDoctoral })
        { button.Padding = new Thickness(14, 7, 14, 7); button.Margin = new Thickness(0, 0, 12, 12); }
        workshopButton.Click += (_, _) => OpenWorkshop();
        derivationsButton.Click += (_, _) => OpenDerivations();
        doctoralButton.Click += (_, _) => OpenDoctoral();
        languageButton.Click += async (_, _) => await SwitchLanguage();
        // Does nothing until a derivations window is open. SelectedValue is the chapter Id because
        // SelectedValuePath is set below. Select catches the expected failures, so this async
        // handler does not throw into the dispatcher for them.
        chapters.SelectionChanged += async (_, _) => { if (derivations is { } window && chapters.SelectedValue is string id) await Select(window.Ready, () => window.SelectChapter(id), window.Snapshot); };
        // The activity items are plain strings, so SelectedItem is already the id.
        activities.SelectionChanged += async (_, _) => { if (doctoral is { } window && activities.SelectedItem is string id) await Select(window.Ready, () => window.SelectActivity(id), window.Snapshot); };
        captureDerivations.Click += async (_, _) => { if (derivations is { } window) await Capture(window.Ready, window.CaptureReader); };
        captureDoctoral.Click += async (_, _) => { if (doctoral is { } window) await Capture(window.Ready, window.Capture); };
        // Makes SelectedValue return a chapter's Id rather than the chapter record.
        chapters.SelectedValuePath = nameof(DerivationChapter.Id);
        // Set once, whereas the chapter list is filled only while a derivations window is open.
        activities.ItemsSource = DoctoralWindow.Activities;
        var root = new StackPanel { Margin = new Thickness(23) };
        root.Children.Add(heading);
        root.Children.Add(intro);
        root.Children.Add(Row(workshopButton, languageButton));
        root.Children.Add(Row(derivationsButton, chapters, captureDerivations));
        root.Children.Add(Row(doctoralButton, activities, captureDoctoral));
        root.Children.Add(Card(contextText, "#E7F4F0"));
        root.Children.Add(Card(chapterText, "#FFF3E7"));
        root.Children.Add(snapshotText);
        Content = new ScrollViewer { Content = root, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        // Without this first call the buttons and texts would stay empty until the language is
        // switched.
        UpdateLabels();
    }

    /// <summary>A wrapping text block; callers may still change its text and margin.</summary>
    public static TextBlock Text(string text, double size, bool bold = false) => new()
    {
        Text = text,
        FontSize = size,
        FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 0, 0, 8)
    };

    /// <summary>The child on a rounded panel of the given hex colour, such as "#E7F4F0".</summary>
    public static Border Card(UIElement child, string background) => new()
    {
        Child = child,
        Background = (Brush)new BrushConverter().ConvertFromString(background)!,
        CornerRadius = new CornerRadius(6),
        Padding = new Thickness(14, 10, 14, 6),
        Margin = new Thickness(0, 6, 0, 10)
    };

    private static WrapPanel Row(params UIElement[] children)
    {
        var row = new WrapPanel();
        foreach (var child in children) row.Children.Add(child);
        return row;
    }

    /// <summary>
    /// Picks the Spanish or English text from the current language, the same way AcademyWindow.T
    /// does.
    /// </summary>
    private string T(string es, string en) => language == "en" ? en : es;

    private void UpdateLabels()
    {
        Title = "PelbeTor Academy";
        heading.Text = T("Difusión por RMN: calcula, deriva, investiga.", "Diffusion NMR: calculate, derive, investigate.");
        intro.Text = T("Abre una ventana. Lo que publica el taller y el capítulo elegido en las derivaciones llegan aquí: es lo que recibiría el tutor.",
            "Open a window. What the workshop publishes and the chapter picked in the derivations arrive here: it is what the tutor would receive.");
        workshopButton.Content = T("Taller numérico", "Numeric workshop");
        derivationsButton.Content = T("Derivar las ecuaciones", "Derive the equations");
        doctoralButton.Content = T("Laboratorio doctoral", "Doctoral laboratory");
        languageButton.Content = T("English", "Español");
        captureDerivations.Content = captureDoctoral.Content = T("Capturar PNG", "Capture PNG");
        // A binding path such as "Title.En" into each chapter's LocalizedText. It is reset on
        // every language switch so the combo box lists titles in the current language.
        chapters.DisplayMemberPath = nameof(DerivationChapter.Title) + "." + (language == "en" ? nameof(LocalizedText.En) : nameof(LocalizedText.Es));
        // Three states: nothing published, a result cleared (laboratory set but context null), or
        // the laboratory name followed by the context on its own line.
        contextText.Text = laboratory is null ? T("Taller: aún no se ha publicado ningún contexto.", "Workshop: no context published yet.")
            : context is null ? T($"Taller · {laboratory}: resultado borrado (sin cálculo válido).", $"Workshop · {laboratory}: result cleared (no valid calculation).")
            : T($"Taller · {laboratory}:", $"Workshop · {laboratory}:") + "\n" + context;
        chapterText.Text = chapterTitle is null ? T("Derivaciones: aún no se ha elegido ningún capítulo.", "Derivations: no chapter picked yet.")
            : T($"Capítulo: {chapterTitle} · preguntar a Beatrix: {(askBeatrix ? "sí" : "no")}", $"Chapter: {chapterTitle} · ask Beatrix: {(askBeatrix ? "yes" : "no")}");
    }

    private async Task SwitchLanguage()
    {
        language = language == "en" ? "es" : "en";
        UpdateLabels();
        // The two windows are updated one after the other, so the doctoral window receives the
        // language only after the derivations page has finished.
        if (derivations is not null) await derivations.SetLanguage(language);
        if (doctoral is not null) await doctoral.SetLanguage(language);
    }

    private void OpenWorkshop()
    {
        // Not stored in a field; each click opens another workshop that reports through its own
        // handler.
        var workshop = new CalibrationWorkshopWindow(language);
        workshop.TeachingContextChanged += (name, json) => { laboratory = name; context = json; UpdateLabels(); };
        workshop.Show();
        // Called after subscribing and showing, so the workshop's current context reaches this
        // window straight away.
        workshop.PublishActiveContext();
    }

    private void OpenDerivations()
    {
        if (derivations is not null) { derivations.Activate(); return; }
        DerivationCatalogue catalogue;
        // If loading fails with one of the listed errors, a message is shown and derivations stays
        // null, so a later click tries again.
        try { catalogue = new DerivationCatalogue(Path.Combine(AppContext.BaseDirectory, "Web", "derivations.json")); }
        catch (Exception ex) when (ex is IOException or InvalidDataException or JsonException or KeyNotFoundException or InvalidOperationException)
        { MessageBox.Show(this, ex.Message, Title); return; }
        // The field is assigned before Show, so a click made while the window is opening only
        // activates it.
        var window = derivations = new DerivationWindow(catalogue, language, userRoot);
        window.ChapterSelected += (_, title, ask) => { chapterTitle = title; askBeatrix = ask; UpdateLabels(); };
        // Clearing ItemsSource empties the chapter list, which stops selections being sent to a
        // window that no longer exists.
        window.Closed += (_, _) => { derivations = null; chapters.ItemsSource = null; };
        chapters.ItemsSource = catalogue.Chapters;
        window.Show();
    }

    private void OpenDoctoral()
    {
        if (doctoral is not null) { doctoral.Activate(); return; }
        var window = doctoral = new DoctoralWindow(language, userRoot);
        window.Closed += (_, _) => doctoral = null;
        window.Show();
    }

    /// <summary>Waits for the page, asks it to show the choice and prints the page's snapshot.</summary>
    private async Task Select(Task<bool> ready, Func<Task> select, Func<Task<JsonElement>> snapshot)
    {
        try
        {
            // If the page never became ready, the choice is dropped and the snapshot text is left
            // as it was.
            if (!await ready) return;
            await select();
            // Shows the snapshot JSON exactly as the page returned it.
            snapshotText.Text = (await snapshot()).GetRawText();
        }
        catch (Exception ex) when (ex is InvalidOperationException or TimeoutException or ArgumentException or JsonException or System.Runtime.InteropServices.COMException)
        { snapshotText.Text = ex.Message; }
    }

    /// <summary>Saves a PNG of a reader window once its page has loaded.</summary>
    private async Task Capture(Task<bool> ready, Func<string, Task> capture)
    {
        // Checked before the dialog, so no file is asked for while the page has not loaded.
        if (!await ready) return;
        SaveFileDialog dialog = new() { FileName = "PelbeTor-Academy.png", Filter = "PNG|*.png", OverwritePrompt = true };
        // ShowDialog returns a nullable bool; both cancel and null end here.
        if (dialog.ShowDialog(this) != true) return;
        try { await capture(dialog.FileName); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or System.Runtime.InteropServices.COMException)
        { MessageBox.Show(this, ex.Message, Title); }
    }
}
