/*
 * Holds the icon, tooltip and launch command line of one app button, raising a change notification
 * from each setter, and exposes a command that runs the stored command line.
 */
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ViewModels
{
    public class BottomAppViewModel :  ViewModelBase
    {
        private BitmapImage _icon;
        private string _tooltip;
        private string _launchCommand;
        private string _launchCommandArguments;

        public BitmapImage Icon
        {
            get { return _icon; }
            set 
            { 
                _icon = value;
                NotifyPropertyChanged("Icon");
            }
        }

        public string Tooltip
        {
            get { return _tooltip; }
            set
            {
                _tooltip = value;
                NotifyPropertyChanged("Tooltip");
            }
        }

        public string LaunchCommand
        {
            get { return _launchCommand; }
            set
            {
                _launchCommand = value;
                NotifyPropertyChanged("LaunchCommand");
            }
        }

        public string LaunchCommandArguments
        {
            get { return _launchCommandArguments; }
            set
            {
                _launchCommandArguments = value;
                NotifyPropertyChanged("LaunchCommandArguments");
            }
        }

        public bool ShowTooltip
        {
            // True when the tooltip still has text after trimming; a null, empty or whitespace
            // tooltip gives false.
            get { return !StringUtils.IsTrimmedStringNullOrEmpty(Tooltip); }
        }

        public ICommand SetupCommand
        {
            get
            {
                // Each get returns a new command that reads the command and argument fields when
                // it executes, so later property changes take effect without rebinding.
                return new RelayCommand(param =>
                    CommandLauncher.Launch(_launchCommand, _launchCommandArguments));
            }
        }
    }
}
