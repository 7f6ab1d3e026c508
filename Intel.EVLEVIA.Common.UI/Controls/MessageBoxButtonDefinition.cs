using System.Windows.Input;

namespace Intel.EVLEVIA.Common.UI.Controls
{
    /// <summary>
    /// One button of a message box: its text, its command (given the message box window) and
    /// whether Enter presses it.
    /// </summary>
    public class MessageBoxButtonDefinition
    {
        public MessageBoxButtonDefinition(string content, ICommand command, bool isDefault)
        {
            Content = content;
            Command = command;
            IsDefault = isDefault;
        }

        public string Content { get; private set; }

        public ICommand Command { get; private set; }

        public bool IsDefault { get; private set; }
    }
}
