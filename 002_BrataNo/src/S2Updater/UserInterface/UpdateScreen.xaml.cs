/*
 * A WPF window holding named child controls, which callers look up by their XAML name.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace S2Updater.UserInterface {
  /// <summary>
  /// Interaction logic for UpdateScreen.xaml
  /// </summary>
  public partial class UpdateScreen : Window {
    public UpdateScreen() {
      InitializeComponent();
    }

    /// <summary>
    /// Returns null if no element has that name or the element isn't a UserControl.
    /// </summary>
    public UserControl GetUpdateScreenView(string updateScreenViewName) {
      return FindName(updateScreenViewName) as UserControl;
    }

  }
}
