/*
 * Fills an about window's bound text from resource lookups made once at construction. It reports
 * the running assembly's four-part version, parsed from the assembly's full name on each read. Its
 * commands close the window holding a clicked button, or start a process for a hyperlink's
 * absolute URI.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Text.RegularExpressions;
using BaseFilterEngineFix.Wpf;

namespace BaseFilterEngineFix.ViewModels
{
    public class AboutWindowVM : ViewModelBase
    {
        public AboutWindowVM()
        {
            InitializeUi();
        }

        public string Title { get; set; }
        public string EulaLinkText { get; set; }
        public string EulaUrl { get; set; }
        public string Version
        {
            get { return GetVersionFromAssemblyName(Assembly.GetExecutingAssembly().FullName); }
        }

        public string OkButtonText { get; set; }
        public ICommand OkButtonCommand
        {
            // A new command is built on each get; a parameter that is not a DependencyObject
            // throws InvalidCastException.
            get { return new RelayCommand(btn => GetWindow((DependencyObject)btn).Close()); }
        }

        public ICommand HyperlinkCommand
        {
            get
            {
                // The parameter must be a Hyperlink whose NavigateUri is set, or the cast or
                // property access throws.
                return new RelayCommand(
                    link => Process.Start(new ProcessStartInfo(((Hyperlink)link).NavigateUri.AbsoluteUri)));
            }
        }

        private void InitializeUi()
        {
            Title = ResourceManager.GetResourceStringById("DefaultTitle", true);
            EulaLinkText = ResourceManager.GetResourceStringById("EulaLinkText", true);
            EulaUrl = ResourceManager.GetResourceStringById("EulaUrl", true);
            OkButtonText = ResourceManager.GetResourceStringById("OkButtonText", true);
        }

        private static Regex _versionRegex;

        private static Regex VersionExpression
        {
            get
            {
                // The regex is built on first use and reused after that.
                if (_versionRegex == null)
                {
                    // The trailing comma is required, so a version not followed by another name
                    // part does not match.
                    _versionRegex = new Regex(@"Version=(?<Version>\d+\.\d+\.\d+\.\d+),", RegexOptions.Compiled);
                }
                return _versionRegex;
            }
        }

        private static string GetVersionFromAssemblyName(string assemblyName)
        {
            var match = VersionExpression.Match(assemblyName);

            // Empty when no match is found.
            return match.Success ? match.Groups["Version"].Value : string.Empty;
        }
    }
}
