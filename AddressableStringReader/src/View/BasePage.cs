using System;
using System.ComponentModel;
using System.Windows.Controls;
using AddressableStrings.AddressableStringReader.ViewModel;

namespace AddressableStrings.AddressableStringReader.View
{
    /// <summary>
    /// Base of the pages shown in the main window: a node page over its node view model, or the
    /// list page over the string's readings.
    /// </summary>
    public class BasePage : Page
    {
        protected BaseNodeVM _viewModel;
        protected ListView _listView;
        protected string _tempUnits;
        protected int _precDigs;

        /// <summary>
        /// Scrolls to the newest reading. Node pages show one reading and do nothing.
        /// </summary>
        public virtual void DoScroll()
        {
        }

        /// <summary>
        /// A new reading row makes the page scroll to it. The notification may come from a timer
        /// thread, so the scroll is queued on the page's thread.
        /// </summary>
        protected void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Readings")
            {
                Dispatcher.BeginInvoke(new Action(DoScroll));
            }
        }

        /// <summary>
        /// Selecting a row only marks it; the event is not passed on to the ancestors.
        /// </summary>
        protected void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }
    }
}
