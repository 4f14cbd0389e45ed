/*
 * Help window in which the selected tree item decides which page the frame displays.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AddressableStrings.AddressableStringReader.Help
{
	public partial class HelpDialog : Window
	{
		public HelpDialog()
		{
			InitializeComponent();
			(tree.Items[0] as TreeViewItem).IsSelected = true;
		}

		private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			TreeViewItem tvi = (TreeViewItem)((TreeView)sender).SelectedItem;
			// Each tree item's Tag must hold a relative page URI string, or this cast fails.
			frame.Source = new Uri((string)tvi.Tag, UriKind.Relative);
		}
	}
}
