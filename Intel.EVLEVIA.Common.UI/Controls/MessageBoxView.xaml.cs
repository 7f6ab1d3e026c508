using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Intel.EVLEVIA.Common.Configuration;
using Res = Intel.EVLEVIA.Common.UI.Properties.Resources;

namespace Intel.EVLEVIA.Common.UI.Controls
{
    /// <summary>
    /// The product's message box. Every call is modal and returns once the user has answered; an
    /// answer callback runs before the call returns.
    /// </summary>
    public partial class MessageBoxView : Window
    {
        private static readonly List<MessageBoxView> OpenBoxes = new List<MessageBoxView>();

        private MessageBoxView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the message box that its parameter (the window) is, with the answer yes.
        /// </summary>
        public static ICommand CloseConfirmCommand
        {
            get { return new RelayCommand<Window>(window => Answer(window, true)); }
        }

        /// <summary>
        /// Closes the message box that its parameter (the window) is, with the answer no.
        /// </summary>
        public static ICommand CancelCommand
        {
            get { return new RelayCommand<Window>(window => Answer(window, false)); }
        }

        public static void Error(string message)
        {
            Error(message, true);
        }

        /// <summary>
        /// Shows an error. With ownedByActiveWindow false the box has no owner and stays on top
        /// (for errors before or without a main window).
        /// </summary>
        public static void Error(string message, bool ownedByActiveWindow)
        {
            ShowMsg(Res.MessageBoxView_Error, message, MessageBoxType.Ok, ownedByActiveWindow, null, null, null, false);
        }

        public static void Inform(string message)
        {
            ShowMsg(Res.MessageBoxView_Information, message, MessageBoxType.Ok, true, null, null, null, false);
        }

        public static void Warn(string message)
        {
            ShowMsg(Res.MessageBoxView_Warning, message, MessageBoxType.Ok, true, null, null, null, false);
        }

        /// <summary>
        /// Asks the user to confirm a warning; callback gets true for OK, false otherwise.
        /// </summary>
        public static void WarnConfirm(string message, Action<bool?> callback, bool ownedByActiveWindow)
        {
            ShowMsg(Res.MessageBoxView_Warning, message, MessageBoxType.OkCancel, ownedByActiveWindow, null, null, callback, false);
        }

        /// <summary>
        /// Shows a heading and a text with the given buttons (or those of type when none are
        /// given), and a check box bound with checkBoxBinding to dataContext when showCheckBox is
        /// set. The callback gets true or false from the button commands, false when the box is
        /// closed otherwise.
        /// </summary>
        public static void ShowMsg(string heading, string text, MessageBoxType type, bool ownedByActiveWindow,
            Binding checkBoxBinding, object dataContext, Action<bool?> callback, bool showCheckBox,
            params MessageBoxButtonDefinition[] buttons)
        {
            var application = Application.Current;
            if (application != null && !application.Dispatcher.CheckAccess())
            {
                application.Dispatcher.Invoke(new Action(() => ShowMsg(heading, text, type, ownedByActiveWindow,
                    checkBoxBinding, dataContext, callback, showCheckBox, buttons)));
                return;
            }

            var box = new MessageBoxView
            {
                Title = GlobalApplicationInfo.ProductName,
                DataContext = dataContext
            };
            box.Heading.Text = heading;
            box.Heading.Visibility = string.IsNullOrEmpty(heading) ? Visibility.Collapsed : Visibility.Visible;
            box.MessageText.Text = text;
            if (showCheckBox && checkBoxBinding != null)
            {
                box.OptionCheckBox.Content = Res.MessageBoxView_DoNotShowAgain;
                box.OptionCheckBox.SetBinding(ToggleButton.IsCheckedProperty, checkBoxBinding);
                box.OptionCheckBox.Visibility = Visibility.Visible;
            }
            box.Buttons.ItemsSource = buttons != null && buttons.Length > 0 ? buttons : DefaultButtons(type);

            var owner = ownedByActiveWindow ? ActiveWindow() : null;
            if (owner != null)
            {
                box.Owner = owner;
            }
            else
            {
                box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                box.Topmost = true;
            }

            bool? result;
            OpenBoxes.Add(box);
            try
            {
                result = box.ShowDialog();
            }
            finally
            {
                OpenBoxes.Remove(box);
            }

            if (callback != null)
            {
                callback(result ?? false);
            }
        }

        /// <summary>
        /// Brings the open message boxes to the front, when the main window comes back from the tray.
        /// </summary>
        public static void SimulateBalloonClick()
        {
            foreach (var box in OpenBoxes.ToList())
            {
                box.Activate();
            }
        }

        private static void Answer(Window window, bool answer)
        {
            if (window != null)
            {
                window.DialogResult = answer;
            }
        }

        private static IEnumerable<MessageBoxButtonDefinition> DefaultButtons(MessageBoxType type)
        {
            switch (type)
            {
                case MessageBoxType.OkCancel:
                    return new[]
                    {
                        new MessageBoxButtonDefinition(Res.OK, CloseConfirmCommand, true),
                        new MessageBoxButtonDefinition(Res.MessageBoxView_Cancel, CancelCommand, false)
                    };
                case MessageBoxType.YesNo:
                    return new[]
                    {
                        new MessageBoxButtonDefinition(Res.YES, CloseConfirmCommand, true),
                        new MessageBoxButtonDefinition(Res.NO, CancelCommand, false)
                    };
                default:
                    return new[] { new MessageBoxButtonDefinition(Res.OK, CloseConfirmCommand, true) };
            }
        }

        /// <summary>
        /// The application's active window, else its main window once shown; null when neither.
        /// </summary>
        private static Window ActiveWindow()
        {
            var application = Application.Current;
            if (application == null)
            {
                return null;
            }
            var active = application.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive);
            if (active != null)
            {
                return active;
            }
            var main = application.MainWindow;
            return main != null && main.IsVisible ? main : null;
        }
    }
}
