/*
 * Holds the display state of one software entry in a download list and notifies bound views when a
 * value changes. Most property setters go through SetProperty, which skips equal values and
 * otherwise stores the value and raises PropertyChanged with the calling property's name. The
 * IsShow... properties are strings rather than booleans, so views bind to them as text values.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace VelneVo.CommandListBox
{
    public class SoftDetailInfo : INotifyPropertyChanged
    {
       /// <summary>
       /// Like the other int fields it starts at 0, so setting 0 on a fresh instance raises no
       /// event because SetProperty sees no change.
       /// </summary>
       private int installValue;
       public int InstallValue
       {
           get
           {
               return installValue;
           }
           set
           {
               this.SetProperty(ref installValue,value);
           }
       }

        #region Property

        /// <summary>
        /// Its setter assigns the field directly instead of calling SetProperty, so changing this
        /// value raises no PropertyChanged event.
        /// </summary>
        private string isShowNoRemind;
        public string IsShowNoRemind
        {
            get { return isShowNoRemind; }
            set { isShowNoRemind = value; }
        }
        private string isShow;
        public string IsShow
        {
            get { return isShow; }
            set 
            { 
                this.SetProperty(ref isShow, value);
            }
        }

        private string isShowRecoverBtn;
        public string IsShowRecoverBtn
        {
            get { return isShowRecoverBtn; }
            set
            {
                this.SetProperty(ref isShowRecoverBtn, value);
            }
        }

        private string isShowUpdateBtn;
        public string IsShowUpdateBtn
        {
            get { return isShowUpdateBtn; }
            set
            {
                this.SetProperty(ref isShowUpdateBtn, value);
            }
        }

        private bool isTestVersion;
        public bool IsTestVersion
        {
            get { return isTestVersion; }
            set
            {
                this.SetProperty(ref isTestVersion, value);
            }
        }
        private string softNewFun;
        public string SoftNewFun
        {
            get { return softNewFun; }
            set 
            {
                this.SetProperty(ref softNewFun, value);
            }
        }
        private string softNewVersion;
        public string SoftNewVersion
        {
            get { return softNewVersion; }
            set 
            { 
                this.SetProperty(ref softNewVersion, value);
            }
        }

        private string softOldVersion;
        public string SoftOldVersion
        {
            get { return softOldVersion; }
            set 
            { 
                this.SetProperty(ref softOldVersion, value);
            }
        }
        private string softRelease;
        public string SoftRelease
        {
            get { return softRelease; }
            set 
            { 
                this.SetProperty(ref softRelease, value);
            }
        }
        private string softSize;
        public string SoftSize
        {
            get { return softSize; }
            set 
            { 
                this.SetProperty(ref softSize, value);
            }
        }

        private string softDecrp;
        public string SoftDecrp
        {
            get { return softDecrp; }
            set 
            { 
                this.SetProperty(ref softDecrp, value);
            }
        }

        private string updateStatics;
        public string UpdateStatics
        {
            get { return updateStatics; }
            set 
            {
                this.SetProperty(ref updateStatics, value);
            }
        }

        private string tagTitle;
        public string TagTitle
        {
            get { return tagTitle; }
            set 
            { 
                this.SetProperty(ref tagTitle, value);
            }
        }

        /// <summary>
        /// Holds the image object itself. Assigning a different BitmapImage instance raises a
        /// change, while reassigning the same instance does not, because the default comparer
        /// compares these objects by reference.
        /// </summary>
        private BitmapImage softIcon;
        public BitmapImage SoftIcon {
            get
            {
                return softIcon;
            }
            set
            {
                this.SetProperty(ref softIcon, value);
            }
        }

        private int softId;
        public int SoftId
        {
            get
            {
                return softId;
            }
            set
            {
                this.SetProperty(ref softId, value);
            }
        }

        private string softOprStatus;
        public string SoftOprStatus
        {
            get
            {
                return softOprStatus;
            }
            set
            {
                this.SetProperty(ref softOprStatus, value);
            }
        }


        /// <summary>
        /// A plain int with no clamping, so any range such as 0 to 100 has to be kept by the
        /// caller.
        /// </summary>
        private int prgValue;
        public int PrgValue
        {
            get
            {
                return prgValue;
            }
            set
            {
                this.SetProperty(ref prgValue, value);
            }
        }

        private string softName;
        public string SoftName {
            get
            {
                return softName;
            }
            set
            {
                this.SetProperty(ref softName, value);
            }
        }

        /// <summary>
        /// The field and property names differ in letter order. The event carries the property name
        /// "IsShowPgr", so bindings must use that spelling.
        /// </summary>
        private string isShowPrg;
        public string IsShowPgr {
            get { return isShowPrg; }
            set { this.SetProperty(ref isShowPrg, value); }
        }

        private string isShowOpenBtn;
        public string IsShowOpenBtn
        {
            get { return isShowOpenBtn; }
            set { this.SetProperty(ref isShowOpenBtn, value); }
        }
        #endregion

        /// <summary>
        /// Writes value into the referenced backing field and reports the change. CallerMemberName
        /// fills propertyName with the calling property's name, so setters pass nothing; a call
        /// from anywhere else would need the name passed explicitly.
        /// </summary>
        protected void SetProperty<T>(ref T item, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return early, so reassigning the same SoftName raises no event. Strings
            // compare by content, so a new string with the same text is also silent.
            if (EqualityComparer<T>.Default.Equals(item, value)) return;
            // The field is written before the event fires, so handlers that read the property see
            // the new value.
            item = value;
            this.RaisePropertyChanged(propertyName);
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sends PropertyChanged for one property name. The null check skips raising when no
        /// handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
