/*
 * Abstract base for header view models that have a filter button. FilterCmd shows the derived
 * class's filter window, then runs the callback passed to the constructor.
 * AdjustFilterWindowLocation places a window below ParentControl, at least as wide as the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using ICommand = System.Windows.Input.ICommand;

namespace sydavia.asdu.ui.ViewModel.Configuration
{
    public abstract class FilterableHeaderViewModel : ViewModelBase
    {
        private readonly Action _filterAction;
        public abstract bool IsFilterSet { get; protected set; }

        protected abstract void DisplayFilterWindow();


        public ICommand FilterCmd { get; }
        public UserControl ParentControl { get; set; }


        protected FilterableHeaderViewModel(Action filterAction)
        {
            _filterAction = filterAction;
            FilterCmd = new RelayCommand(FilterSelected);
        }

        private void FilterSelected()
        {
            DisplayFilterWindow();
            // The callback runs only after DisplayFilterWindow returns.
            _filterAction.Invoke();
        }

        protected void AdjustFilterWindowLocation(Window wnd)
        {
            // ParentControl must be set before this is called. Point (0, ActualHeight) is the
            // control's bottom-left corner, so a 24-high header puts the window's top edge 24
            // below the header's top.
            var point = ParentControl.PointToScreen(new Point(0, ParentControl.ActualHeight));
            wnd.Left = point.X;
            wnd.Top = point.Y;
            wnd.MinWidth = ParentControl.ActualWidth;
        }
    }
}
