/*
 * Edits a link's description. The constructor localizes the labels and fills the box, with null
 * shown as empty. Focus moves to the box once the window has loaded. Save stores the trimmed text
 * in ResultText and closes with DialogResult true.
 */
using System.Windows;

namespace GameExplorerLite;

/// <summary>Beschreibung eines Links bearbeiten.</summary>
public partial class DescriptionWindow : Window
{
    public string ResultText { get; private set; } = "";

    public DescriptionWindow(string name, string description)
    {
        InitializeComponent();
        Title = Loc.T("Beschreibung");
        HeaderText.Text = name;
        DescriptionLabel.Text = Loc.T("Beschreibung (ein paar Sätze, leer = keine Beschreibung)");
        SaveButton.Content = Loc.T("Speichern");
        CancelButton.Content = Loc.T("Abbrechen");
        DescriptionBox.Text = description ?? "";
        Loaded += (_, _) => DescriptionBox.Focus();
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // Trimming turns whitespace-only input into "", which the label treats as no description.
        ResultText = DescriptionBox.Text.Trim();
        DialogResult = true;
    }
}
