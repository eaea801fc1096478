/*
 * Shows two checkboxes filled from a Setting, and on OK writes their states back into that same
 * object, saves it through Setting.WriteSettingToConfig and closes the window that hosts the
 * control.
 */
using System.Windows;
using System.Windows.Controls;
using TestPribeTec.Resources.Localization;
using TestPribeTec.Settings;

namespace TestPribeTec.WPFUserControl
{
	/// <summary>
	/// Interaction logic for SettingsWindow.xaml
	/// </summary>
	public partial class SettingsWindow : UserControl
	{
		private Setting _setting;

		public SettingsWindow(Setting setting)
		{
			InitializeComponent();
			SetDefaultCrop.Content = Strings.SettingsDefaultCropText;
			OpenInBrowser.Content = Strings.OpenInBrowser;
			OkButton.Content = Strings.OkButtonText;
			SetDefaultCrop.IsChecked = setting.SetDefaultCrop;
			OpenInBrowser.IsChecked = setting.OpenInBrowser;
			_setting = setting;
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			// IsChecked is a nullable bool; Value assumes neither box is in the indeterminate
			// state.
			_setting.SetDefaultCrop = SetDefaultCrop.IsChecked.Value;
			_setting.OpenInBrowser = OpenInBrowser.IsChecked.Value;
			Setting.WriteSettingToConfig(_setting);
			Window.GetWindow(this).Close();
		}
	}
}
