using System.Windows;

namespace PelbeTor.Academy.App;

/// <summary>
/// Base of the workshop windows. The language is normalised as in the other windows: "en" selects
/// English and any other value Spanish.
/// </summary>
public abstract class AcademyWindow : Window
{
    public string CourseLanguage { get; }

    protected AcademyWindow(string language)
    {
        CourseLanguage = language == "en" ? "en" : "es";
        Width = Math.Min(1280, SystemParameters.WorkArea.Width);
        Height = Math.Min(920, SystemParameters.WorkArea.Height);
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }

    /// <summary>The text for the window's language.</summary>
    public string T(string es, string en) => CourseLanguage == "en" ? en : es;
}
