/*
 * Asks which DataFlex Reports install should open a .DR file. The message names the file version
 * when one was read. OK is enabled only while a list item is selected. It stores that item in
 * SelectedReports, and setting DialogResult to true closes the dialog for the caller.
 */
using System.Windows;
using System.Windows.Controls;
using DataFlexOpener.Models;

namespace DataFlexOpener.Views;

public partial class ReportsVersionPickerWindow : Window
{
    public DataFlexReports? SelectedReports { get; private set; }

    public ReportsVersionPickerWindow(List<DataFlexReports> reports, uint? fileVersion)
    {
        InitializeComponent();
        MessageText.Text = fileVersion.HasValue
            ? $"This report has file version {fileVersion.Value}. Choose the DataFlex Reports to open it with; the choice is remembered for this file version."
            : "The report's file version could not be read. Choose the DataFlex Reports to open it with.";
        ReportsList.ItemsSource = reports;
    }

    private void ReportsList_SelectionChanged(object sender, SelectionChangedEventArgs e) =>
        OkButton.IsEnabled = ReportsList.SelectedItem is not null;

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        SelectedReports = (DataFlexReports)ReportsList.SelectedItem;
        DialogResult = true;
    }
}
