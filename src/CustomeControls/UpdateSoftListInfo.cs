/*
 * Holds one titled group of update entries for data binding, plus a converter from visibility
 * strings to WPF Visibility values. The view model fills officialList and betaList directly and
 * points CurrentItems at one of them. TagTitle, CustVisible and CurrentItems raise PropertyChanged
 * through SetProperty, while the list fields notify only through their own collection events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using VelneVo.CommandListBox;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace VelneVo.CustomeControls
{
    public class UpdateSoftListInfo : INotifyPropertyChanged
    {
        string systemBase;
        private string tagTitle;
        private string officialNum;
        private string custVisible;

        private BackgroundWorker bkw = new BackgroundWorker();
        private ObservableCollection<SoftDetailInfo> currentItems;
        /// <summary>
        /// These are public fields rather than properties, so replacing one raises nothing; the
        /// shown code keeps the same instances and only clears and fills them.
        /// </summary>
        public ObservableCollection<SoftDetailInfo> officialList = new ObservableCollection<SoftDetailInfo>();
        public ObservableCollection<SoftDetailInfo> betaList = new ObservableCollection<SoftDetailInfo>();
        public UpdateSoftListInfo()
        {           

        }

        void bkw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
           
        }

        void bkw_DoWork(object sender, DoWorkEventArgs e)
        {
                   
        }

        public void StartLoad()
        {
            // RunWorkerAsync throws InvalidOperationException if the worker is still busy from an
            // earlier StartLoad call.
            bkw.RunWorkerAsync();
        }
        public string CustVisible
        {
            get { return custVisible; }
            set
            { 
                SetProperty(ref custVisible, value);
            }
        }

        public string TagTitle
        {
            get { return tagTitle; }
            set
            { 
                SetProperty(ref tagTitle, value);
            }
        }

        public ObservableCollection<SoftDetailInfo> CurrentItems
        {
            get { return currentItems; }
            set
            {
                SetProperty(ref currentItems, value);
            }
        }

        #region 数据类绑定

        /// <summary>
        /// Stores the value and raises PropertyChanged only when EqualityComparer finds it
        /// different. CallerMemberName fills propertyName with the calling property's name, e.g.
        /// "TagTitle".
        /// </summary>
        protected void SetProperty<T>(ref T item, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(item, value))
            {
                item = value;
                RaisePropertyChanged(propertyName);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }        
        #endregion
    }
    internal class VisibleConverters : IValueConverter
    {
        #region IValueConverter 成员

        /// <summary>
        /// Matching is exact and case-sensitive: "Visible" gives Visible, "Collapsed" or any other
        /// string gives Collapsed, and null gives the boolean false.
        /// </summary>
        public object Convert(object value, Type targetType, object paramete, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            switch (value.ToString())
            {
                case "Visible":
                    return Visibility.Visible;
                case "Collapsed":
                    return Visibility.Collapsed;
                default:
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Always returns null, so nothing is converted back from the view.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object paramete, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion IValueConverter 成员
    }
}
