/*
 * Defines the message box image choices and the callbacks that receive a result, one with minutes.
 */
using System.Windows;
using System.Windows.Controls;



namespace StartupStar.Controls
{
    public enum IMessageBoxImage
    {
        Warning,Error
        ,Question,Info
    }

    public delegate void ReadyFunc(MessageBoxResult b);
    public delegate void ReadyDelayFunc(MessageBoxResult b, int minutes);

    
}
