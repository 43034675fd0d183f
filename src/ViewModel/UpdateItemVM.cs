/*
 * Builds the update screen's view model. It reads a semicolon- and comma-separated list of
 * updatable software and sorts each entry into an official group, a beta group or an ignored
 * group, exposing counts and visibility strings for binding. Ids the user chose to ignore are kept
 * in an XML file beside the executable and are looked up on every rebuild. GetData runs the
 * rebuild on the UI dispatcher, fills UpdateSoftVersion with the non-empty groups and refreshes
 * the main window. The ignore and recover commands then move single entries between the group
 * lists and the ignored list, adjusting the counts and the XML file by hand rather than
 * rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using VelneVo.CommandListBox;
using VelneVo.CustomeControls;

namespace VelneVo.ViewModel
{
    public class UpdateItemVM : INotifyPropertyChanged
    {        
        private int officialNum;
        private int betaNum;
        private int noRemindNum;
        private string noRemindNumVisibility;
        private string titleVisibility;
        private string loadingVisibility;
        /// <summary>
        /// Both start as "Collapsed", so the beta-related part and the ignored part stay hidden
        /// until GetData or a command sets them.
        /// </summary>
        private string updateVisibility = "Collapsed";
        private string noRemindVisibility = "Collapsed";
        /// <summary>
        /// Owns both raw lists and is also the official group shown in UpdateSoftVersion.
        /// </summary>
        UpdateSoftListInfo listInfo;
        // The beta group is shown apart from the official one; it shows listInfo.betaList.
        UpdateSoftListInfo betaListInfo = new UpdateSoftListInfo();
        
        private ObservableCollection<UpdateSoftListInfo> updateSoftVersion = new ObservableCollection<UpdateSoftListInfo>();
        private ObservableCollection<SoftDetailInfo> updateSoftNoRemind = new ObservableCollection<SoftDetailInfo>();
        /// <summary>
        /// Every read and write of ignored ids in this class goes through this path.
        /// </summary>
        private string filePath = System.Windows.Forms.Application.StartupPath + "\\NoRemindSoftList.xml";
        public UpdateItemVM()
        {
           listInfo = new UpdateSoftListInfo();         
        }

        /// <summary>
        /// Also used as a thread start by RemoveFromUpdateList; GetData only schedules work on the
        /// dispatcher, so the calling thread does no list changes itself.
        /// </summary>
        public void GetUpdateList()
        {                  
            GetData();                       
        }

        /// <summary>
        /// 更新列表loading
        /// </summary>
        public string LoadingVisibility
        {
            get { return loadingVisibility; }
            set
            {
                SetProperty(ref loadingVisibility, value);
            }
        }

        /// <summary>
        /// 标题测试版隐藏
        /// </summary>
        public string TitleVisibility
        {
            get { return titleVisibility; }
            set
            {
                SetProperty(ref titleVisibility, value);
            }
        }
        /// <summary>
        /// 已忽略标题隐藏
        /// </summary>
        public string NoRemindNumVisibility
        {
            get { return noRemindNumVisibility; }
            set
            {
                SetProperty(ref noRemindNumVisibility, value);
            }
        }

        /// <summary>
        /// 测试版软件
        /// </summary>
        public int BetaNum
        {
            get { return betaNum; }
            set
            {
                SetProperty(ref betaNum, value);
            }
        }

        /// <summary>
        /// 已忽略软件
        /// </summary>
        public int NoRemindNum
        {
            get { return noRemindNum; }
            set
            {
                SetProperty(ref noRemindNum, value);
            }
        }

        /// <summary>
        /// 测试版隐藏
        /// </summary>
        public string UpdateVisibility
        {
            get { return updateVisibility; }
            set
            {
                SetProperty(ref updateVisibility, value);
            }
        }
        /// <summary>
        /// 已忽略隐藏
        /// </summary>
        public string NoRemindVisibility
        {
            get { return noRemindVisibility; }
            set
            {
                SetProperty(ref noRemindVisibility, value);
            }
        }
        private string cusVisible;
        /// <summary>
        /// 整个列表隐藏
        /// </summary>
        public string CustVisible
        {
            get { return cusVisible; }
            set
            {
                SetProperty(ref cusVisible, value);
            }
        }
        /// <summary>
        /// 正式版
        /// </summary>
        public int OfficialNum
        {
            get { return officialNum; }
            set
            {
                SetProperty(ref officialNum, value); 
            }
        }

        /// <summary>
        /// 获取当前可更新的列表
        /// </summary> 
        public void CheckUpdateSoftList()
        {
             
            List<string[]> listSoft = new List<string[]>();
            List<string> repeatSoftId = XmlFileDeal.GetAllSoftID(filePath);
            // The builder starts with room for 8192 characters; LocalSoftUpdate fills it with the
            // whole list as text.
            StringBuilder builder = new StringBuilder(1024 * 8);
            LocalSoftUpdate.GetUpdateSoftList(builder);
            // Clearing all three lists first makes each call a full rebuild, so entries no longer
            // reported simply disappear.
            listInfo.officialList.Clear();
            listInfo.betaList.Clear();
            UpdateSoftNoRemind.Clear();
            string val = builder.ToString();
            // Entries are split on ';' with empties dropped, so a trailing ';' adds no entry.
            // Fields are split on ',' with empties kept, so positions stay fixed. Example:
            // "12,Foo,False,x,1.0,2.0,fixes,desc;" gives one entry with id 12, name Foo, official,
            // old version 1.0, new version 2.0.
            string[] valArr = val.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach(string value in valArr)
            {
                string[] paraArr = value.Split(new char[] { ',' });
                listSoft.Add(paraArr);
            }
            foreach (string[] attr in listSoft)
            {
                SoftDetailInfo softInfo = new SoftDetailInfo();
                // bool.Parse accepts only "True" or "False" (any case) and throws on anything
                // else. An entry with fewer than eight fields throws when a missing index is read,
                // and either case stops the whole rebuild.
                softInfo.IsTestVersion = bool.Parse(attr[2]);
                softInfo.SoftName = attr[1];
                int softId = 0;
                // A non-numeric id leaves softId at 0, and the entry is still added.
                int.TryParse(attr[0], out softId);
                softInfo.SoftId = softId;
                softInfo.SoftNewVersion = attr[5];
                softInfo.SoftOldVersion = attr[4];
                softInfo.IsShowUpdateBtn = "True";
                softInfo.IsShowNoRemind = "True";
                softInfo.SoftNewFun = attr[6];
                softInfo.SoftDecrp = attr[7];               
                // The lambda captures this iteration's softId, so each thread checks its own id.
                // One background thread is started per entry, and the icon is read below without
                // waiting for it.
                Action action = (() =>
                {
                    CheckUpdateSoftIcon(softId);
                });
                Thread thread = new Thread(action.Invoke) {IsBackground = true};
                thread.Start();
                // For this one id the icon is read under the id computed as 12788 + 1 = 12789,
                // while the download thread above still uses the original id.
                if (softId == 21716)
                {
                    int softid = int.Parse("12788") + 1;
                    softInfo.SoftIcon = DownloadInstall.GetSoftIcon(softid);
                }
                else
                {
                    softInfo.SoftIcon = DownloadInstall.GetSoftIcon(softId);
                }
                
                // With no ignored ids, every entry goes straight to the beta or official list by
                // its IsTestVersion flag, which is the same result as the no-match branch below.
                if (repeatSoftId.Count == 0)
                {
                    if (softInfo.IsTestVersion)
                    {
                        listInfo.betaList.Add(softInfo);
                    }
                    else
                    {
                        listInfo.officialList.Add(softInfo);
                    }
                }
                else
                {
                    int repeatCount = 0;
                    // Ids are compared as strings, so an XML entry must equal softId.ToString()
                    // exactly; for example, "0012" does not match 12.
                    foreach (string repeatID in repeatSoftId)
                    {
                        if (repeatID == softId.ToString())
                        {
                            repeatCount++;
                            
                        }
                    }
                    // Ignored entries show only the recover button and are kept out of both group
                    // lists, so they do not count toward OfficialNum or BetaNum.
                    if (repeatCount > 0)
                    {
                        softInfo.IsShowRecoverBtn = "True";
                        softInfo.IsShowUpdateBtn = "False";
                        softInfo.IsShowNoRemind = "False";
                        UpdateSoftNoRemind.Add(softInfo);
                    }
                    else
                    {
                        if (softInfo.IsTestVersion)
                        {
                            listInfo.betaList.Add(softInfo);
                        }
                        else
                        {
                            listInfo.officialList.Add(softInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the icon for softID unless the logo folder already holds a file whose name
        /// starts with the id followed by an underscore. A missing folder or an empty folder also
        /// triggers the download.
        /// </summary>
        private void CheckUpdateSoftIcon(int softID)
        {
            // Keeps only the drive of the system folder, e.g. "C:" from "C:\Windows\System32", so
            // the logo folder is looked up on the system drive.
            // A local, since each update entry runs this on its own thread.
            string systemBase = Environment.GetFolderPath(Environment.SpecialFolder.System);
            systemBase = systemBase.Substring(0, 2);
            systemBase = systemBase + @"\ProgramData\Tencent\SoftMgr_Evritra\SoftMgr\logo";
            string fileFolder = systemBase + "\\\\";
            if (Directory.Exists(fileFolder))
            {
                string[] fileList = Directory.GetFiles(fileFolder);
                string fileExistID = string.Empty;
                if (fileList.Length != 0)
                {
                    int count = 0;
                    foreach (string file in fileList)
                    {
                        string file1 = file.Replace(fileFolder, "");
                        // For a stripped name like "1234_48.png" the text up to and including the
                        // first underscore is "1234_", which matches softID 1234 but not 12345. A
                        // name with no underscore gives index -1 and an empty prefix, which never
                        // matches.
                        int index = file1.IndexOf("_");
                        fileExistID = file1.Substring(0, index + 1);
                        string fileName = softID + "_";
                        if (fileExistID == fileName)
                        {
                            count++;
                        }
                    }
                    // Only when no file matched is the icon downloaded, so an icon that is already
                    // present is not fetched again.
                    if (count == 0)
                    {
                        DownloadInstall.DownloadSoftIcon(softID);
                    }
                }
                else
                {
                    DownloadInstall.DownloadSoftIcon(softID);
                }
            }
            else
            {
                DownloadInstall.DownloadSoftIcon(softID);
            }
        }
        /// <summary>
        /// 获取升级列表
        /// </summary>
        public void GetData()
        {
            // The catch covers only the scheduling call. The action itself runs later on the
            // dispatcher thread, so its exceptions are not logged here.
            try
            {
                // Everything runs on the UI thread because it clears and fills bound
                // ObservableCollections, and GetData is also reached from a worker thread through
                // RemoveFromUpdateList.
                Action action = (() =>
                {
                    CheckUpdateSoftList();
                    // UpdateSoftVersion is emptied and then gets at most two groups, official
                    // first, each only when its list is non-empty.
                    UpdateSoftVersion.Clear();
                    // Both branches leave NoRemindNum equal to the ignored list's count.
                    if (UpdateSoftNoRemind.Count > 0)
                    {
                        NoRemindNum = UpdateSoftNoRemind.Count;
                    }
                    else
                    {
                        NoRemindNum = 0;
                    }
                    // With only official entries, UpdateVisibility ends as "Collapsed". When beta
                    // entries exist, the beta branch runs afterwards and leaves it "Visible".
                    if (listInfo.officialList.Count > 0)
                    {
                        UpdateVisibility = "Collapsed";
                        // CurrentItems becomes the same collection object as officialList, so
                        // later Add and Remove calls on officialList reach the bound group
                        // directly.
                        listInfo.CurrentItems = listInfo.officialList;
                        listInfo.TagTitle = "正式版";
                        OfficialNum = listInfo.officialList.Count;
                        UpdateSoftVersion.Add(listInfo);
                    }
                    else
                    {
                        OfficialNum = 0;
                    }

                    if (listInfo.betaList.Count > 0)
                    {
                        UpdateVisibility = "Visible";
                        TitleVisibility = "Visible";
                        BetaNum = listInfo.betaList.Count;
                        betaListInfo.TagTitle = "测试版";
                        betaListInfo.CurrentItems = listInfo.betaList;
                        UpdateSoftVersion.Add(betaListInfo);
                    }
                    else
                    {
                        BetaNum = 0;
                    }
                    // Runs last so that the main window sees the finished counts and groups.
                    MainWindow.Instance.UpdateMainUI();
                });
                System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
                
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogType.Error, ex.ToString());
            }

        }
        #region 数据类绑定

        /// <summary>
        /// Assigning an equal value raises no PropertyChanged; for example, OfficialNum = 3 when it
        /// is already 3 stays silent.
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

        public ObservableCollection<UpdateSoftListInfo> UpdateSoftVersion
        {
            get { return updateSoftVersion; }
            set
            {
                SetProperty(ref updateSoftVersion, value);
            }
        }
        /// <summary>
        /// Unlike the other properties, this setter raises no PropertyChanged; the class itself
        /// only mutates the existing collection.
        /// </summary>
        public ObservableCollection<SoftDetailInfo> UpdateSoftNoRemind
        {
            get { return updateSoftNoRemind; }
            set { updateSoftNoRemind = value; }
        }
        #endregion

        #region 按钮事件
        /// <summary>
        /// 忽略
        /// </summary>
        ICommand onButtonNoRemindCommand;
        public ICommand OnButtonNoRemindCommand
        {
            get
            {
                // The command is created on first read and then cached, so every binding shares
                // one RelayCommand; the other two commands work the same way.
                return onButtonNoRemindCommand ?? (onButtonNoRemindCommand = new RelayCommand(ButtonNoRemindClick));
            }
        }

        /// <summary>
        /// Expects the clicked SoftDetailInfo as the command parameter. Any other value skips the
        /// move but still runs the visibility check and ShowUpdate.
        /// </summary>
        private void ButtonNoRemindClick(object sender)
        {
            SoftDetailInfo softinfo = sender as SoftDetailInfo;
            if (softinfo != null)
            {
                softinfo.IsShowRecoverBtn = "True";
                softinfo.IsShowUpdateBtn = "False";
                softinfo.IsShowNoRemind = "False";
                NoRemindNum = NoRemindNum + 1;                
                // Writing the id to the XML file makes the next CheckUpdateSoftList put this entry
                // in the ignored list as well.
                XmlFileDeal.AddSoftID(softinfo.SoftId.ToString(), filePath);
                // The entry leaves its group list before it joins the ignored list, and the counts
                // are adjusted by hand instead of by a rebuild.
                DecreaseUpdateList(softinfo);
                UpdateSoftNoRemind.Add(softinfo);
            }
            // When the last entry of both groups has been ignored, both group views are hidden
            // even though they stay in UpdateSoftVersion.
            if (listInfo.officialList.Count == 0 && listInfo.betaList.Count == 0)
            {
                listInfo.CustVisible = betaListInfo.CustVisible = "Collapsed";
            }
            MainWindow.Instance.ShowUpdate(this);
        }

        /// <summary>
        /// Removes the entry from the list matching its IsTestVersion flag and lowers that group's
        /// count. An emptied list sets the count to 0 instead of decrementing: BetaNum 1 with the
        /// last beta entry removed becomes 0, and BetaNum 3 with one of three removed becomes 2.
        /// </summary>
        private void DecreaseUpdateList(SoftDetailInfo softInfo)
        {
            if (softInfo.IsTestVersion)
            {
                listInfo.betaList.Remove(softInfo);
                if (listInfo.betaList.Count == 0)
                {
                    BetaNum = 0;
                }
                else
                {
                    BetaNum = BetaNum - 1;
                }                
            }
            else
            {
                listInfo.officialList.Remove(softInfo);
                if (listInfo.officialList.Count == 0)
                {
                    OfficialNum = 0;
                }
                else
                {
                    OfficialNum = OfficialNum - 1;
                }                
            }
        }

        /// <summary>
        /// Does not change the lists directly. It starts a new thread running GetUpdateList, which
        /// schedules a full rebuild on the dispatcher, so the result depends on what
        /// LocalSoftUpdate reports at that time.
        /// </summary>
        public void RemoveFromUpdateList(int softID)
        {
            Thread thread = new Thread(GetUpdateList);
            thread.Start();
        }
        ICommand onButtonUpdateCommand;
        public ICommand OnButtonUpdateCommand
        {
            get
            {
                return onButtonUpdateCommand ?? (onButtonUpdateCommand = new RelayCommand(ButtonUpdateClick));
            }
        }

        private void ButtonUpdateClick(object sender)
        {
            SoftDetailInfo softinfo = sender as SoftDetailInfo;
            // SoftId is read without a null check, so the parameter must be a SoftDetailInfo. The
            // id is sent as a string together with the "update" action and the name.
            ScriptObject.Instance.GetSoftID(softinfo.SoftId.ToString(), "update", softinfo.SoftName);
        }

        ICommand onButtonRecoveryCommand;
        public ICommand OnButtonRecoveryCommand
        {
            get
            {
                return onButtonRecoveryCommand ?? (onButtonRecoveryCommand = new RelayCommand(ButtonRecoveryClick));
            }
        }

        /// <summary>
        /// Reverses ButtonNoRemindClick: the entry leaves the ignored list, its id is removed from
        /// the XML file, and it goes back into the list matching its IsTestVersion flag.
        /// </summary>
        private void ButtonRecoveryClick(object sender)
        {
            SoftDetailInfo softinfo = sender as SoftDetailInfo;
            if (softinfo != null)
            {
                softinfo.IsShowRecoverBtn = "False";
                softinfo.IsShowUpdateBtn = "True";
                softinfo.IsShowNoRemind = "True";              
                UpdateSoftNoRemind.Remove(softinfo);
                NoRemindNum = NoRemindNum - 1;
                XmlFileDeal.DeleteSoftID(softinfo.SoftId.ToString(), filePath);                
                if (softinfo.IsTestVersion)
                {
                    listInfo.betaList.Add(softinfo);
                    // Reassigning the same list raises no PropertyChanged because SetProperty sees
                    // an equal reference, so the added item reaches the view through the
                    // collection itself. CustVisible is set back to "Visible" because
                    // ButtonNoRemindClick may have collapsed the group.
                    betaListInfo.CurrentItems = listInfo.betaList;
                    betaListInfo.TagTitle = "测试版";
                    betaListInfo.CustVisible = "Visible";
                    // The check keeps the group from being added twice when it is already listed.
                    if (!UpdateSoftVersion.Contains(betaListInfo))
                    {
                        UpdateSoftVersion.Add(betaListInfo);
                    }
                    // Counts go up by one instead of being recomputed, so they match the lists
                    // only while every change passes through these handlers or GetData.
                    BetaNum = BetaNum + 1;
                }
                else
                {
                    listInfo.officialList.Add(softinfo);
                    listInfo.CurrentItems = listInfo.officialList;
                    listInfo.TagTitle = "正式版";
                    listInfo.CustVisible = "Visible";
                    if (!UpdateSoftVersion.Contains(listInfo))
                    {
                        UpdateSoftVersion.Add(listInfo);
                    }
                    OfficialNum = OfficialNum + 1;
                }                               
            }
            // ShowNoRemind receives this view model after the move, so it sees the updated counts
            // and lists.
            MainWindow.Instance.ShowNoRemind(this);
        }
        #endregion
    }
}
