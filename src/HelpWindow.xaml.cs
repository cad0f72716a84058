/*
 * A help dialog whose button opens the program's data folder in the shell. Any error is shown in a
 * warning box.
 */
using System.IO;
using System.Windows;

namespace GameExplorerLite;

/// <summary>Hilfe: Version, Copyright und der Datenordner.</summary>
public partial class HelpWindow : Window
{
    public HelpWindow() => InitializeComponent();

    private void OpenDataDir_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The folder is created first, so opening it also works before any data has been
            // saved.
            Directory.CreateDirectory(App.DataDir);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(App.DataDir) { UseShellExecute = true });
        }
        catch (Exception ex) { MessageBox.Show(ex.Message, Loc.T("Datenordner"), MessageBoxButton.OK, MessageBoxImage.Warning); }
    }
}
