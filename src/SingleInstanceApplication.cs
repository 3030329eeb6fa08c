/*
 * Runs the app through the Visual Basic application framework as a single instance; a later launch
 * hands off to the running one, which brings its IQmanager window forward.
 */
using Microsoft.VisualBasic.ApplicationServices;

namespace ObleNex.IQPhoenix
{
    internal sealed class SingleInstanceApplication : WindowsFormsApplicationBase
    {
        internal SingleInstanceApplication()
        {
            IsSingleInstance = true;
        }

        protected override void OnCreateMainForm()
        {
            MainForm = new IQmanager();
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            eventArgs.BringToForeground = true;
            base.OnStartupNextInstance(eventArgs);
            // Show also makes the main form visible again if it was hidden.
            MainForm.Show();
        }
    }
}
