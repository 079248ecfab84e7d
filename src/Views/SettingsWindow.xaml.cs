/*
 * A settings dialog bound to a SettingsViewModel. OK sets DialogResult true, which closes it, and
 * the caller then applies the model.
 */
using System.Windows;
using DataFlexOpener.ViewModels;

namespace DataFlexOpener.Views;

public partial class SettingsWindow : Window
{
    public SettingsWindow(SettingsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void Ok_Click(object sender, RoutedEventArgs e) => DialogResult = true;
}
