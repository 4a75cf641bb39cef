/*
 * A WPF control that closes its hosting UpdateScreen once UpdatePanel becomes disabled, by walking
 * up the visual tree. It also exposes its DataContext as an UpdateController.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace S2Updater.UserInterface {
  /// <summary>
  /// Interaction logic for UpdateScreenView.xaml
  /// </summary>
  public partial class UpdateScreenView : UserControl {
    public UpdateScreenView() {
      InitializeComponent();
    }

    /// <summary>
    /// Look for the UpdateScreen that hosts us and close it.
    /// </summary>
    private void CloseDialog() {
      DependencyObject parent = VisualTreeHelper.GetParent(this);
      // The walk stops at the first Page or Window ancestor. The UpdateScreen test comes before
      // the Window test, so only the nearest window gets closed, and only if it is an
      // UpdateScreen.
      while (null != parent) {
        if (parent is Page) {
          return;
        } else if (parent is UpdateScreen) {
          (parent as UpdateScreen).Close();
          return;
        } else if (parent is Window) {
          return;
        }

        parent = VisualTreeHelper.GetParent(parent);
      }
    }

    private void SplashScreenLoaded(object sender, RoutedEventArgs e) {
      
    }

    private void SplashScreenUnloaded(object sender, RoutedEventArgs e) {
      
    }

    private void UpdateEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
      // This handler runs on every IsEnabled change, but only a change to disabled closes the
      // dialog.
      if (!UpdatePanel.IsEnabled) {
        CloseDialog();
      }
    }

    public UpdateController Controller {
      // This is null when DataContext is unset or isn't an UpdateController.
      get { return this.DataContext as UpdateController; }
    }
  }
}
