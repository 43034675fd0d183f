/*
 * Backs a download list view. Two shared collections hold entries still downloading and entries
 * that have finished, and two commands let the view remove an entry or open the download folder.
 * Removing an entry cancels its install, drops it from whichever lists contain it, and keeps
 * ScriptObject's counters and the window's count labels in step. Count labels use the text form
 * "(n)", and an empty string when the count is zero.
 */
using System;
using System.Windows.Input;
using VelneVo.CommandListBox;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;

namespace VelneVo.ViewModel
{
    public class ButtonListVM : INotifyPropertyChanged
    {
        private String downloadedNum;
        private String downloadingNum;
        public  String DownloadingNum
        {
            get { return downloadingNum; }
            // Unlike SetProperty in the other classes, these setters raise PropertyChanged on
            // every assignment, even when the value is unchanged.
            set { downloadingNum = value; RaisePropertyChanged("DownloadingNum"); }
        }
        public  String DownloadedNum
        {
            get { return downloadedNum; }
            set
            {
                downloadedNum = value;
                RaisePropertyChanged("DownloadedNum");
            }
        }



        #region IButtonClick
        private ICommand onButtonCleanClickCommand;
        public ICommand OnButtonCleanClickCommand
        {
            get
            {
                // Created on first read and cached, so the view always gets the same command
                // instance. It has no CanExecute predicate, so it is always enabled.
                return onButtonCleanClickCommand ?? (onButtonCleanClickCommand = new RelayCommand(ButtonCleanClick));
            }
        }

        private ICommand onButtonOpenClickCommand;
        public ICommand OnButtonOpenClickCommand
        {
            get
            {
                return onButtonOpenClickCommand ?? (onButtonOpenClickCommand = new RelayCommand(ButtonOpenClick));
            }
        }
        #endregion

        #region Property
        /// <summary>
        /// Static, so every ButtonListVM instance shares the same two lists. Assigning through an
        /// instance setter replaces the list for all instances.
        /// </summary>
        private static ObservableCollection<SoftDetailInfo> downloadSoftList = new ObservableCollection<SoftDetailInfo>();
        public ObservableCollection<SoftDetailInfo> DownloadSoftList { get { return downloadSoftList; } set { downloadSoftList = value; } }
        public static void AddCollection() { }
        private static ObservableCollection<SoftDetailInfo> downloadedSoftList = new ObservableCollection<SoftDetailInfo>();
        public ObservableCollection<SoftDetailInfo> DownloadedSoftList { get { return downloadedSoftList; } set { downloadedSoftList = value; } }
        #endregion

        #region MethodFunction
        private void ButtonCleanClick(object sender)
        {
            // Any parameter that is not a SoftDetailInfo, including null, makes the click do
            // nothing.
            SoftDetailInfo sdi = sender as SoftDetailInfo;
            if (sdi!=null )
            {
                // Cancelling happens before the list checks, so it runs for every entry passed in,
                // whether it is in one list, both or neither.
                DownloadInstall.CancelInstall(sdi.SoftId);
                if (DownloadSoftList.Contains(sdi))
                {
                    // The running count is only decremented while it is above zero. For example,
                    // Num 2 becomes 1 and the label reads "(1)". Num 1 becomes 0, so the label is
                    // first set to "(0)", then cleared, and the window count is hidden.
                    if (ScriptObject.Num != 0)
                    {
                        ScriptObject.DecreatNum();
                        ScriptObject.DecreatSoftID(sdi.SoftId);
                        DownloadingNum = "(" + ScriptObject.Num + ")";
                        MainWindow.Instance.SetDownloadNum(ScriptObject.Num);
                        if (ScriptObject.Num == 0)
                        {
                            DownloadingNum = "";
                            MainWindow.Instance.HideDownloadNum(); 
                        }
                    }
                    else
                    {
                        DownloadingNum = "";
                        MainWindow.Instance.HideDownloadNum(); 
                    }
                    
                    DownloadSoftList.Remove(sdi);
                   
                }
                // An entry can sit in both lists, so each list is checked separately.
                if (DownloadedSoftList.Contains(sdi))
                {
                    DownloadedSoftList.Remove(sdi);
                    DownloadInstall.completeList.Remove(sdi.SoftId);
                    // The guard keeps the finished count from going below zero. The label updated
                    // here belongs to the ListVM held by the window's locator, which is not
                    // necessarily this instance.
                    if (ScriptObject.DownloadedNum != 0)
                    {
                        ScriptObject.DownloadedNum--;
                    }
                    if (ScriptObject.DownloadedNum == 0)
                    {
                        MainWindow.Instance.Locator.ListVM.DownloadedNum = "";
                    }
                    else
                    {  
                        MainWindow.Instance.Locator.ListVM.DownloadedNum = "(" + ScriptObject.DownloadedNum + ")";
                    }
                }
            }
        }
        /// <summary>
        /// The relative path has no leading separator because it is appended to a drive root that
        /// already ends with one.
        /// </summary>
        private string downloadFilePath = "EvritraQMDownload\\SoftMgr";
        private void ButtonOpenClick(object obj)
        {
            // The folder is built from the drive root of the app folder. A base of "D:\App\" gives
            // root "D:\", then "D:\EvritraQMDownload\SoftMgr".
            string baseDic = AppDomain.CurrentDomain.BaseDirectory;
            string driverPath = Directory.GetDirectoryRoot(baseDic);
            driverPath += downloadFilePath;
            Process.Start("explorer.exe ", driverPath);
        }
        #endregion

        #region INotifyPropertyChanged 成员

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
}
