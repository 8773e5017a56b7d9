using System.Windows;
using VelriBex.Ixmebex.ModbusConfigTool716.App.Properties;

namespace VelriBex.Ixmebex.ModbusConfigTool716.App.UI.Helper
{
    /// <summary>
    /// Shows messages to the user in message boxes owned by the ETS main window.
    /// </summary>
    public static class MessagePresenter
    {
        /// <summary>
        /// Shows an error message.
        /// </summary>
        /// <param name="text">The text of the message.</param>
        public static void Error(string text)
        {
            Show(text, Strings.ErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Shows an information message.
        /// </summary>
        /// <param name="text">The text of the message.</param>
        public static void Info(string text)
        {
            Show(text, Strings.InfoCaption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Asks the user to confirm with yes or no.
        /// </summary>
        /// <param name="text">The text of the question.</param>
        /// <returns>The user's answer.</returns>
        public static MessageBoxResult Confirm(string text)
        {
            return Show(text, Strings.ConfirmCaption, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        private static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            // The owner is not known before the view has been opened for the first time.
            var owner = DataStore.EtsOwnerWindow;
            return owner == null
                ? MessageBox.Show(text, caption, button, image)
                : MessageBox.Show(owner, text, caption, button, image);
        }
    }
}
