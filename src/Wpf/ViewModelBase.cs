using System.ComponentModel;
using System.Windows;

namespace BaseFilterEngineFix.Wpf
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The window that holds the element; WPF is only touched when this is called.
        /// </summary>
        protected Window GetWindow(DependencyObject element)
        {
            return Window.GetWindow(element);
        }
    }
}
