/*
 * Holds the fixed description data of one application and exposes two commands that act on it. All
 * values are set once in the constructor and never change afterwards. One command runs the stored
 * command line with its arguments, and the other opens the description link. Each command getter
 * builds a new RelayCommand on every read and ignores the command parameter.
 */
using System;
using System.Windows.Input;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.ThirdPartyApp.UI.ViewModel
{
    /// <summary>
    /// The summary pane of a third-party tile: its description, image and link, and the command
    /// that starts the application with its arguments.
    /// </summary>
    public class SummaryViewModel : ViewModelBase
    {
        /// <summary>
        /// Private, so the launch target and its arguments reach only CommandLauncher.Launch,
        /// passed unchanged.
        /// </summary>
        private readonly string _launchCommand;
        private readonly string _launchCommandArguments;

        public SummaryViewModel(string launchCommand, string launchCommandArguments, object descriptionImage,
                                string description, Uri descriptionLinkUri, string descriptionLinkText,
                                ApplicationModel application)
        {
            _launchCommand = launchCommand;
            _launchCommandArguments = launchCommandArguments;
            DescriptionImage = descriptionImage;
            Description = description;
            DescriptionLinkUri = descriptionLinkUri;
            DescriptionLinkText = descriptionLinkText;
            Application = application;
        }

        public ApplicationModel Application { get; private set; }

        public object DescriptionImage { get; private set; }

        public string Description { get; private set; }

        public Uri DescriptionLinkUri { get; private set; }

        public string DescriptionLinkText { get; private set; }

        public bool HasDescriptionLink
        {
            // False when the constructor got a null URI. OpenLinkCommand checks the same
            // condition, so the view can hide the link and the command still does nothing without
            // one.
            get { return DescriptionLinkUri != null; }
        }

        /// <summary>
        /// Starts the application; a failure is logged.
        /// </summary>
        public ICommand LaunchCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    try
                    {
                        CommandLauncher.Launch(_launchCommand, _launchCommandArguments);
                    }
                    catch (Exception e)
                    {
                        // Every exception from the launch is caught and logged here, so a failed
                        // start never leaves the command.
                        EvleviaLogger.Instance.Error(e);
                    }
                });
            }
        }

        /// <summary>
        /// Opens the description link in the browser.
        /// </summary>
        public ICommand OpenLinkCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // Guards against a null URI, so invoking the command without a link has no
                    // effect.
                    if (DescriptionLinkUri != null)
                        WindowsUtils.NavigateToUrl(DescriptionLinkUri);
                });
            }
        }
    }
}
