/*
 * A notice dialog that OK simply closes. The caller reads DontAskAgain afterwards.
 */
using System.Windows;

namespace DataFlexOpener.Views;

public partial class PinPromptWindow : Window
{
    public PinPromptWindow()
    {
        InitializeComponent();
    }

    public bool DontAskAgain => DontAskAgainCheckBox.IsChecked == true;

    private void Ok_Click(object sender, RoutedEventArgs e) => Close();
}
