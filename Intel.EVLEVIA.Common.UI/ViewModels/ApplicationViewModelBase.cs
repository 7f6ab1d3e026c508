using System;
using System.Windows.Input;
using Intel.EVLEVIA.Common.Contracts;

namespace Intel.EVLEVIA.Common.UI.ViewModels
{
    /// <summary>
    /// An applet's tile in the main window's carousel: its model, its place and its selection marks.
    /// Applets derive from it and add their summary view model.
    /// </summary>
    public class ApplicationViewModelBase : ViewModelBase
    {
        private IApplicationModel _application;
        private int _sortOrder;
        private double _selectedItemIndicatorOpacity;
        private double _nonSelectedItemIndicatorOpacity = 1;

        /// <summary>
        /// The application the tile shows (name, status, image).
        /// </summary>
        public IApplicationModel Application
        {
            get { return _application; }
            set { _application = value; NotifyPropertyChanged("Application"); }
        }

        /// <summary>
        /// The id of the application; it matches the service's id of it.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Called with this tile when the user selects it (set by the main window).
        /// </summary>
        public Action<object> ItemSelected { get; set; }

        public int SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; NotifyPropertyChanged("SortOrder"); }
        }

        public double SelectedItemIndicatorOpacity
        {
            get { return _selectedItemIndicatorOpacity; }
            set { _selectedItemIndicatorOpacity = value; NotifyPropertyChanged("SelectedItemIndicatorOpacity"); }
        }

        public double NonSelectedItemIndicatorOpacity
        {
            get { return _nonSelectedItemIndicatorOpacity; }
            set { _nonSelectedItemIndicatorOpacity = value; NotifyPropertyChanged("NonSelectedItemIndicatorOpacity"); }
        }

        /// <summary>
        /// Selects this tile: the tile's view binds it to a click.
        /// </summary>
        public ICommand SelectCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    if (ItemSelected != null)
                    {
                        ItemSelected(this);
                    }
                });
            }
        }
    }
}
