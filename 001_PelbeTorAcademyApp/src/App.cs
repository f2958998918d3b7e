using System.IO;
using System.Windows;

namespace PelbeTor.Academy.App;

public sealed class App : Application
{
    [STAThread]
    public static void Main()
    {
        // The WebView2 profiles of the two reader windows live under this folder.
        string userRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PelbeTorAcademy");
        Directory.CreateDirectory(userRoot);
        new App().Run(new MainWindow("es", userRoot));
    }
}
