using System;
using System.Windows;

namespace PritaNix.Controls.Dialogs.AbMessageBox.Interfaces
{
    /// <summary>
    /// The data context of a control shown by AbMessageBox.ShowDialog: the dialog closes with the
    /// result that ButtonClicked reports.
    /// </summary>
    public interface IAbMessageBoxResultCommand
    {
        event ButtonClicked ButtonClicked;
    }

    public delegate void ButtonClicked(object sender, MessageBoxResultArgs e);

    public class MessageBoxResultArgs : EventArgs
    {
        public MessageBoxResultArgs(MessageBoxResult result)
        {
            Result = result;
        }

        public MessageBoxResult Result { get; }
    }
}
