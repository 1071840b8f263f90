/*
 * View model for the main window: it loads localized labels when constructed, runs the fix when
 * ApplyFixCommand executes, shows the outcome in Result and reports it to telemetry on a pool
 * thread. Fix must be set before the command runs.
 */
using System.Threading;
using System.Windows;
using System.Windows.Input;
using BaseFilterEngineFix.Views;
using BaseFilterEngineFix.Wpf;

namespace BaseFilterEngineFix.ViewModels
{
    public class MainWindowVM : ViewModelBase
    {
        public MainWindowVM()
        {
            Title = ResourceManager.GetResourceStringById("DefaultTitle", true);
            Description = ResourceManager.GetResourceStringById("FixDescription", true);
            ApplyFixButtonText = ResourceManager.GetResourceStringById("ApplyFixButtonText", true);
            AboutLinkText = ResourceManager.GetResourceStringById("AboutLinkText", true);
        }

        public IFix Fix { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ApplyFixButtonText { get; set; }
        public string AboutLinkText { get; set; }
        public string Result { get; private set; }

        public ICommand ApplyFixCommand
        {
            get { return new RelayCommand(parameter => ApplyFix()); }
        }

        public ICommand AboutCommand
        {
            // The command parameter must be a DependencyObject inside the main window, which owns the dialog.
            get { return new RelayCommand(link => new AboutWindow { Owner = GetWindow((DependencyObject)link), DataContext = new AboutWindowVM() }.ShowDialog()); }
        }

        private void ApplyFix()
        {
            var succeeded = Fix.ApplyFix();
            // A failure shows ErrorMessage; a success with a non-empty ErrorMessage formats it
            // into FixSucceededKeySaved, otherwise FixSucceeded is shown.
            Result = !succeeded ? Fix.ErrorMessage
                : string.IsNullOrEmpty(Fix.ErrorMessage) ? ResourceManager.GetResourceStringById("FixSucceeded", true)
                : string.Format(ResourceManager.GetResourceStringById("FixSucceededKeySaved", true), Fix.ErrorMessage);
            // Result's setter raises nothing, so bindings only see the new text through this call.
            OnPropertyChanged("Result");

            var message = Result;
            // Errors are swallowed so a failing ping can't affect the window; the captured copy
            // keeps the message fixed for this click.
            ThreadPool.QueueUserWorkItem(state => {
                try {
                    Telemetry.Telemetry.Ping(Fix.ShortName, true, true, succeeded, message);
                } catch { }
            });
        }
    }
}
