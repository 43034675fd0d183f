/*
 * Holds a version string and a checked flag for binding, and raises PropertyChanged only when a
 * value actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace VelneVo.ViewModel
{
    public class AboutVM : INotifyPropertyChanged
    {
        private string version;
        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set { this.SetProperty(ref isChecked, value); }
        }
        public string Version
        {
            get { return version; }
            set { this.SetProperty(ref version, value); }
        }
        /// <summary>
        /// CallerMemberName supplies "IsChecked" or "Version", and the default comparer suppresses
        /// repeated assignments of an equal value.
        /// </summary>
        protected void SetProperty<T>(ref T item, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(item, value)) return;
            item = value;
            this.RaisePropertyChanged(propertyName);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call raises nothing when no handler is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
