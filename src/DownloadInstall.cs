/*
 * Bridges a native store library to the WPF window and its embedded web page. Exports are loaded
 * from StoreWrapper.dll by name to start download-and-install tasks for software IDs. The native
 * side then reports progress, completion and work state through callbacks. Each callback updates
 * the matching row of the view model's download list on the UI dispatcher and calls a status
 * function in the web page, chosen by the page type held in ScriptObject.OprType. Counters shared
 * with ScriptObject drive the download badge, and rows that reach 100 percent move from the
 * downloading list to the downloaded list, while two dispatcher timers defer reloading the native
 * installed-software data until after an install completes.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
namespace VelneVo {
    class DownloadInstall {
        /// <summary>
        /// Must be set through WebContent before any native callback fires, since every callback
        /// calls InvokeScript on it; a null here surfaces as an exception that the callbacks catch
        /// and log.
        /// </summary>
        private static WebBrowser webContent;
        public static WebBrowser WebContent {
            set { webContent = value; }
            get { return webContent; }
        }
        /// <summary>
        /// Bound statically, unlike the other exports, and called by both timer tick handlers to
        /// reload the library's locally installed software data.
        /// </summary>
        [DllImport("StoreWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int RefreshLocalInstalledXMLData();
        
        #region 安装状态
        // 工作状态
        private enum WorkState
        {
            /// <summary>
            /// Values mirror the integer iWorkState sent by the native library; OnWorkState acts
            /// only on STATE_IDLE and STATE_DOWNLOAD_FAIL and ignores the rest.
            /// </summary>
            STATE_IDLE = 0,
            STATE_QUERY = 1,
            STATE_DOWNLOAD = 2,
            STATE_PAUSE = 3,
            STATE_WAITINSTALLSCRIPT = 4,
            STATE_WAITINSTALL = 5,
            STATE_INSTALL = 6,
            STATE_SMARTINSTALL = 7,
            STATE_WAITDOWNLOAD = 8,
            STATE_DOWNLOAD_FAIL = 9,
        }
        /// <summary>
        /// Member names, not values, are the contract: callbacks compare ScriptObject.OprType with
        /// PageType.x.ToString(), so renaming a member changes which page receives a status. Only
        /// home, detail, search and top get failure notices from OnWorkState, and update suppresses
        /// install progress and completion.
        /// </summary>
        private enum PageType
        {
            home=0,
            detail=1,
            category=2,
            top=3,
            search=4,
            update=5
        }
        /// <summary>
        /// Names are sent to page scripts as the operation string, e.g.
        /// OperationType.download_failed.ToString() yields "download_failed".
        /// </summary>
        private enum OperationType
        {
            downloading = 0,
            installing = 1,
            open = 2,
            install_failed = 3,
            download_failed = 4
        }
        private static List<int> downloading_List = new List<int>(); //正在下载的列表
        private static List<int> installing_List = new List<int>();  // 安装中
        private static List<int> installed_List = new List<int>();  // 下载并安装完成列表
        private static List<int> downloadfailed_List = new List<int>();  // 下载失败列表
        private static List<int> installfailed_List = new List<int>();
        
        private static JArray downloading_J = new JArray();
        private static JArray installing_J = new JArray();
        private static JArray installed_J = new JArray();
        private static JArray downloadfailed_J = new JArray();
        private static JArray installfailed_J = new JArray();

        private static string systemBase;
        private static BitmapImage softIcon;
        /// <summary>
        /// IDs that have reported 100 percent at least once; OnDownloadPercent uses it so
        /// DownloadedNum rises only on the first 100 for an ID, while later 100s only settle the
        /// pending count.
        /// </summary>
        public static List<int> completeList = new List<int>();
        private static List<int> CancelInstallList = new List<int>();
        /// <summary>
        /// Handle from the latest LoadLibrary call in DllImportAndGetFun; zero means the library
        /// could not be loaded.
        /// </summary>
        private static int hModule = 0;
        private static string cachePath = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
        #endregion
        #region C++ c# 调用
        /// <summary>
        /// These private delegate types mirror native exports resolved by name at run time;
        /// Marshal.GetDelegateForFunctionPointer turns each export address into one of them, so
        /// parameter lists must match the native signatures exactly.
        /// </summary>
        private delegate int InitInstallSoftware(int nSoftID, DownloadPercentNotifyDelegate Downloadproc, InstallPercentNotifyDelegate Installproc, InstallCompleteNotifyDeletgate InstallCompleteproc,WorkStateNotifyDelegate WorkStateproc,ListDelNotifyDelegate ListDelproc);
        private delegate int CancelDownloadInstallTask(int _nSoftID);
        /// <summary>
        /// The StringBuilder is marshalled as an ANSI buffer that the native code writes into; the
        /// capacity the caller gives it bounds the text returned.
        /// </summary>
        private delegate int GetInstalledAppFullPath(int _nSoftID, [MarshalAs(UnmanagedType.LPStr)]StringBuilder _pszAppFullPath);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool DownloadPercentNotifyDelegate(int iSoftID, int iDownloadPercent,int iSpeed);
        public delegate bool InstallPercentNotifyDelegate(int iSoftID, int iInstallPercent);
        public delegate bool InstallCompleteNotifyDeletgate(int iSoftID, int iResult);
        public delegate bool WorkStateNotifyDelegate(int iSoftID, int iWorkState,int iErrorCode);
        public delegate bool ListDelNotifyDelegate(int iSoftID);
        public delegate bool UpdateIconComplete(int iSoftID);
        private delegate int DownloadSingleIcon(int nSoftID,UpdateIconComplete UpdateIconNotify);

        private delegate int GetInstalledSoftIDList([MarshalAs(UnmanagedType.LPStr)]StringBuilder softID_Str);

        /// <summary>
        /// Callback delegates handed to native code live in static fields so they stay reachable,
        /// and are not garbage collected, for as long as the library may still call them.
        /// </summary>
        private static DownloadPercentNotifyDelegate downloadPercentNotify = null;
        private static InstallPercentNotifyDelegate installPercentNotify = null;
        private static InstallCompleteNotifyDeletgate installCompleteNotify = null;
        private static WorkStateNotifyDelegate workStateNotify = null;
        private static ListDelNotifyDelegate ListDelNotify = null;
        private static UpdateIconComplete UpdateIconNotify = null;
        /// <summary>
        /// Runs once before first use. Static field initializers, including the two timers declared
        /// below it, run before this body, so the Tick subscriptions here always find non-null
        /// timers.
        /// </summary>
        static DownloadInstall()
        {
            downloadPercentNotify = new DownloadPercentNotifyDelegate(OnDownloadPercent);
            installPercentNotify = new InstallPercentNotifyDelegate(OnInstallPercent);
            installCompleteNotify = new InstallCompleteNotifyDeletgate(OnInstallComplete);
            workStateNotify = new WorkStateNotifyDelegate(OnWorkState);
            ListDelNotify = new ListDelNotifyDelegate(OnListDel);
            UpdateIconNotify = new UpdateIconComplete(OnIconUpdateNotity);
  
            systemBase = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // Keeps only the drive part of the system folder, e.g. "C:\Windows\System32" becomes
            // "C:", then appends the fixed ProgramData logo folder that GetSoftIcon scans for icon
            // files.
            systemBase = systemBase.Substring(0,2);
            systemBase += "\\ProgramData\\Tencent\\SoftMgr_Evritra\\SoftMgr\\logo";
            timer.Tick += new EventHandler(timer_Tick);
            timer2.Tick += new EventHandler(timer2_Tick);

        }
        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher of the thread that created it, here the thread
        /// that first touched this class; each tick handler stops its own timer, so one Start
        /// yields one refresh.
        /// </summary>
        private static DispatcherTimer timer = new DispatcherTimer();
        private static DispatcherTimer timer2 = new DispatcherTimer();
         /// <summary>
         /// Success path for every page except update: reloads the native installed-software data
         /// once.
         /// </summary>
         static void timer2_Tick(object sender, EventArgs e)
         {
             RefreshLocalInstalledXMLData();
             timer2.Stop();
         }
        /// <summary>
        /// Single shared slot read by timer_Tick; OnInstallComplete writes it just before starting
        /// timer, so a second update-page completion before the tick replaces the ID and only the
        /// later one is removed.
        /// </summary>
        private static int SoftID;
        /// <summary>
        /// Update-page success path: reloads installed data, then drops the ID saved in SoftID from
        /// the update view model's list.
        /// </summary>
        static void timer_Tick(object sender, EventArgs e)
        {
            RefreshLocalInstalledXMLData();
            RemoveUpdateList(SoftID);
            timer.Stop();
        }
        //下载回调函数
        private static bool OnDownloadPercent(int iSoftID, int iDownloadPercent,int iSpeed)
        {
            // Always returns true to the library, and every exception is logged here rather than
            // crossing back into native code. On the first 100 for an ID: completeList gains it,
            // DownloadedNum rises, and Num and numList lose it; e.g. Num 2 becomes 1, so the badge
            // shows 1 and the downloading label "(1)", while Num 0 hides the badge and clears the
            // label.
            try
            {
                if (iDownloadPercent == 100)
                {
                    if (!completeList.Contains(iSoftID))
                    {
                        completeList.Add(iSoftID);

                        ScriptObject.DownloadedNum++;

                        ScriptObject.DecreatNum();
                        ScriptObject.DecreatSoftID(iSoftID);
                        if (ScriptObject.Num == 0)
                        {
                            MainWindow.Instance.HideDownloadNum();
                            MainWindow.Instance.Locator.ListVM.DownloadedNum = "(" + ScriptObject.DownloadedNum + ")";
                            MainWindow.Instance.Locator.ListVM.DownloadingNum = "";
                        }
                        else
                        {
                            MainWindow.Instance.SetDownloadNum(ScriptObject.Num);
                            MainWindow.Instance.Locator.ListVM.DownloadedNum = "(" + ScriptObject.DownloadedNum + ")";
                            MainWindow.Instance.Locator.ListVM.DownloadingNum = "(" + ScriptObject.Num + ")";
                        }

                    }
                    else
                    {
                        // A repeated 100 for an ID already counted lowers the pending count only
                        // if ScriptObject still lists the ID, so Num is not reduced twice for one
                        // task.
                        if (ScriptObject.numList.Contains(iSoftID))
                        {
                            ScriptObject.DecreatNum();
                            ScriptObject.DecreatSoftID(iSoftID);
                            if (ScriptObject.Num == 0)
                            {
                                MainWindow.Instance.HideDownloadNum();                         
                                MainWindow.Instance.Locator.ListVM.DownloadingNum = "";
                            }
                            else
                            {
                                MainWindow.Instance.SetDownloadNum(ScriptObject.Num);
                                MainWindow.Instance.Locator.ListVM.DownloadingNum = "(" + ScriptObject.Num + ")";
                            }
                        }

                    }
                    // The bound lists are read and changed on the UI thread, so this engine thread
                    // does not walk them while the UI thread adds or removes a row.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Final values are set before RemoveAndAddDownloaded, which relies on
                        // PrgValue == 100 to decide whether a row moves.
                        foreach (CommandListBox.SoftDetailInfo info2 in MainWindow.Instance.Locator.ListVM.DownloadSoftList)
                        {                 
                            if (iSoftID == info2.SoftId)
                            {
                                info2.PrgValue = iDownloadPercent;
                                info2.SoftOprStatus = "下载完成";
                            }
                        }

                        RemoveAndAddDownloaded(iSoftID);
                    }));

                }
                else
                {
                    // Below 100 only the downloading label is refreshed from the current pending
                    // count.
                    MainWindow.Instance.Locator.ListVM.DownloadingNum = "(" + ScriptObject.Num + ")";
                }

                // Runs for every report, including 100; by then a finished row has left
                // DownloadSoftList, so this speed text cannot overwrite its downloaded status.
                // iSpeed is divided by 1024 with integer division, e.g. 250000 shows as 244KB/S.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (CommandListBox.SoftDetailInfo info in MainWindow.Instance.Locator.ListVM.DownloadSoftList)
                    { 
                        if(iSoftID == info.SoftId)
                        {
                            info.PrgValue = iDownloadPercent;
                            info.SoftOprStatus = "正在下载  " + iSpeed/1024 + "KB/S";
                        }
                    }
                }));

                try
                {
                    // The page call has its own try, so a failing script is logged without undoing
                    // the list updates made above.
                    webContent.Dispatcher.Invoke(new Action(() =>
                    {
                        webContent.InvokeScript("InstallStadus", iSoftID.ToString(), "", OperationType.downloading.ToString(), iDownloadPercent.ToString());
                    }));
                }
                catch (Exception e)
                {
                    Log.WriteLog(LogType.Error, e.ToString());
                }
            }
            catch (Exception e)
            {

                Log.WriteLog(LogType.Error, e.ToString());
            }

            return true;

        }
        //安装进度
        private static bool OnInstallPercent(int iSoftID, int iInstallPercent)
        {
            
            try
            {


                // Install progress goes to InstallValue and the status text, separate from the
                // download PrgValue on the same row.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (CommandListBox.SoftDetailInfo info2 in MainWindow.Instance.Locator.ListVM.DownloadSoftList)
                    {
                        if (iSoftID == info2.SoftId)
                        {
                            info2.SoftOprStatus = "正在安装";
                            info2.InstallValue = iInstallPercent;        
                        }
                    }
                }));

                // web上更新页面不刷新安装进度
                if (ScriptObject.OprType != PageType.update.ToString())
                {
                    webContent.Dispatcher.Invoke(new Action(() =>
                    {
                        webContent.InvokeScript("InstallStadus", iSoftID.ToString(), "", OperationType.installing.ToString(), iInstallPercent.ToString());
                    }));
                }
            }
            catch (Exception e)
            {

                Log.WriteLog(LogType.Error, e.ToString());
            }
            return true;
        }

        private static bool OnInstallComplete(int iSoftID, int iResult)
        {
            
            try
            {
               
                // An iResult of 1 is treated as success; every other value takes the failure
                // branch.
                if (iResult == 1)
                {
                    // web上更新页面不刷新安装完成状态
                    if (ScriptObject.OprType != PageType.update.ToString())
                    {
                        webContent.Dispatcher.Invoke(new Action(() =>
                        {
                            webContent.InvokeScript("InstallStadus", iSoftID.ToString(), "", OperationType.open.ToString(), "0");
                        }));
                        // The reload is deferred to timer2 so it runs later on the dispatcher
                        // instead of inside this native callback.
                        timer2.Start();
                    }
                    
                    else
                    {
                        // SoftID has to be written before timer.Start because timer_Tick reads it
                        // to know which entry to drop from the update list.
                        SoftID = iSoftID;
                        timer.Start();
                    }

                }
                // 安装状态
                else
                {
                    // web上更新页面不刷新安装完成状态
                    if (ScriptObject.OprType != PageType.update.ToString())
                    {
                        // Failure releases the pending ID and tells the page; on the update page a
                        // failed install changes nothing here.
                        ScriptObject.DecreatSoftID(iSoftID);

                        webContent.Dispatcher.Invoke(new Action(() =>
                        {
                            webContent.InvokeScript("InstallStadus", iSoftID.ToString(), "", OperationType.install_failed.ToString(), "0");
                        }));

                    }
                }

               
            }
            catch (Exception e)
            {

                Log.WriteLog(LogType.Error, e.ToString());
            }
            return true;

        }
        // 工作状态
        private static bool OnWorkState(int iSoftID, int iWorkState,int iErrorCode)
        {

            // Page function names differ per page: homeInstallStadus, detailBtnStadus,
            // searchInstallStadus or topInstallStadus. Category and update pages match no branch,
            // so they get no notice and DecreatSoftID is not called for them.
            try
            {
 
                // 状态为下载失败
                if (iWorkState == (int)WorkState.STATE_DOWNLOAD_FAIL)
                {
                    if (ScriptObject.OprType == PageType.home.ToString())
                    {
                        ScriptObject.DecreatSoftID(iSoftID);
                        webContent.Dispatcher.Invoke(new Action(() =>
                        {
                            webContent.InvokeScript("homeInstallStadus", iSoftID.ToString(), "", OperationType.download_failed.ToString(), "0");
                        }));
                    }
                    else if (ScriptObject.OprType == PageType.detail.ToString())
                    {
                        ScriptObject.DecreatSoftID(iSoftID);
                        webContent.Dispatcher.Invoke(new Action(() =>
                        {
                            webContent.InvokeScript("detailBtnStadus", iSoftID.ToString(), "", OperationType.download_failed.ToString(), "0");
                        }));

                    }
                    else
                    {
                        if (ScriptObject.OprType == PageType.search.ToString())
                        {
                            try
                            {
                                ScriptObject.DecreatSoftID(iSoftID);
                                webContent.Dispatcher.Invoke(new Action(() =>
                                {
                                    webContent.InvokeScript("searchInstallStadus", iSoftID.ToString(), "", OperationType.download_failed.ToString(), "0");
                                }));
                            }
                            catch (Exception e)
                            {

                                Log.WriteLog(LogType.Error, e.ToString());
                            }
                        }
                        else if (ScriptObject.OprType == PageType.top.ToString())
                        {
                            try
                            {
                                ScriptObject.DecreatSoftID(iSoftID);
                                webContent.Dispatcher.Invoke(new Action(() =>
                                {
                                    webContent.InvokeScript("topInstallStadus", iSoftID.ToString(), "", OperationType.download_failed.ToString(), "0");
                                }));
                            }
                            catch (Exception e)
                            {

                                Log.WriteLog(LogType.Error, e.ToString());
                            }
                        }
                    }

                }


                // Idle after a task: a row already at 100 percent is moved to the downloaded list
                // on the UI thread, then the page is told install_failed and the ID is released,
                // again only for home, detail, search and top.
                if (iWorkState == (int)WorkState.STATE_IDLE)
                {

                    Application.Current.Dispatcher.Invoke(new Action(() => RemoveAndAddDownloaded(iSoftID)));
                    
                    if (ScriptObject.OprType == PageType.home.ToString())
                    {
                        ScriptObject.DecreatSoftID(iSoftID);
                        webContent.Dispatcher.Invoke(new Action(() =>
                        {
                            webContent.InvokeScript("homeInstallStadus", iSoftID.ToString(), "", OperationType.install_failed.ToString(), "0");
                        }));
                    }
                    else if (ScriptObject.OprType == PageType.detail.ToString())
                    {
                        ScriptObject.DecreatSoftID(iSoftID);
                        webContent.Dispatcher.Invoke(new Action(() =>
                        {
                            webContent.InvokeScript("detailBtnStadus", iSoftID.ToString(), "", OperationType.install_failed.ToString(), "0");
                        }));

                    }
                    else
                    {
                        if (ScriptObject.OprType == PageType.search.ToString())
                        {
                            try
                            {
                                ScriptObject.DecreatSoftID(iSoftID);
                                webContent.Dispatcher.Invoke(new Action(() =>
                                {
                                    webContent.InvokeScript("searchInstallStadus", iSoftID.ToString(), "", OperationType.install_failed.ToString(), "0");
                                }));
                            }
                            catch (Exception e)
                            {

                                Log.WriteLog(LogType.Error, e.ToString());
                            }
                        }
                        else if (ScriptObject.OprType == PageType.top.ToString())
                        {
                            try
                            {
                                ScriptObject.DecreatSoftID(iSoftID);
                                webContent.Dispatcher.Invoke(new Action(() =>
                                {
                                    webContent.InvokeScript("topInstallStadus", iSoftID.ToString(), "", OperationType.install_failed.ToString(), "0");
                                }));
                            }
                            catch (Exception e)
                            {

                                Log.WriteLog(LogType.Error, e.ToString());
                            }
                        }
                    }
                }

               
            }
            catch (Exception e)
            {

                Log.WriteLog(LogType.Error, e.ToString());
            }
            return true;
        }

        /// <summary>
        /// When already on the dispatcher thread, as from timer_Tick, Dispatcher.Invoke runs the
        /// removal at once.
        /// </summary>
        private static void RemoveUpdateList(int iSoftID)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MainWindow.Instance.Locator.UpdateVM.RemoveFromUpdateList(iSoftID);
            }));
        }
        /// <summary>
        /// Moves finished rows for iSoftID from DownloadSoftList to DownloadedSoftList. Rows are
        /// gathered in delList and removed after the loop, because removing from a collection
        /// during foreach would throw. Callers run it on the UI thread, so the nested
        /// Dispatcher.Invoke calls execute synchronously.
        /// </summary>
        private static void RemoveAndAddDownloaded(int iSoftID)
        {
            try
            {
                List<CommandListBox.SoftDetailInfo> delList = new List<CommandListBox.SoftDetailInfo>();

                foreach (CommandListBox.SoftDetailInfo info in MainWindow.Instance.Locator.ListVM.DownloadSoftList)
                {
                    if (info.SoftId == iSoftID)
                    {

                        int count;
                        if (MainWindow.Instance.Locator.ListVM.DownloadedSoftList.Count != 0)
                        {
                            count = 0;
                            foreach (CommandListBox.SoftDetailInfo info3 in MainWindow.Instance.Locator.ListVM.DownloadedSoftList)
                            {
                                // Example: row at 100, DownloadedSoftList holds IDs 5 and 7,
                                // iSoftID 7. The entry for 5 adds the row to delList and the entry
                                // for 7 also sets count to 1, so the row is only removed, not
                                // added twice. Duplicates in delList do no harm since Remove of a
                                // missing item returns false.
                                if (info3.SoftId == info.SoftId && info.PrgValue == 100)
                                {
                                    count++;
                                    delList.Add(info);
                                }
                                else if (info.PrgValue == 100)
                                {
                                    delList.Add(info);
                                }
                            }
                            
                            // No downloaded entry exists for this ID yet: the row itself becomes
                            // the downloaded entry, showing the open button and today's date, and
                            // is appended.
                            if (count == 0 && info.PrgValue == 100)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    info.IsShowOpenBtn = "True";
                                    info.IsShowPgr = "False";
                                    MainWindow.Instance.Locator.ListVM.DownloadedNum = "(" + ScriptObject.DownloadedNum + ")";
                                    info.SoftOprStatus = DateTime.Now.ToString("yyyy/MM/dd") + "下载";
                                    MainWindow.Instance.Locator.ListVM.DownloadedSoftList.Add(info);
                                    delList.Add(info);
                                }));
                            }
                        }
                        else if (info.PrgValue == 100)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                info.IsShowOpenBtn = "True";
                                info.IsShowPgr = "False";
                                MainWindow.Instance.Locator.ListVM.DownloadedNum = "(" + ScriptObject.DownloadedNum + ")";
                                info.SoftOprStatus = DateTime.Now.ToString("yyyy/MM/dd") + "下载";
                                MainWindow.Instance.Locator.ListVM.DownloadedSoftList.Add(info);

                                delList.Add(info);
                            }));
                        }
                    }
                }
                foreach(var info in delList)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MainWindow.Instance.Locator.ListVM.DownloadSoftList.Remove(info);
                    }));
                }

            }
            catch (Exception e)
            {
                Log.WriteLog(LogType.Error, e.ToString());
            }

        }
        /// <summary>
        /// Acknowledges the native list-delete notice without changing any state.
        /// </summary>
        private static bool OnListDel(int iSoftID)
        {
            return true;
        }
        /// <summary>
        /// Called when the native icon download for an ID finishes; on the UI thread it reloads the
        /// icon of each matching download row from the logo folder. Exceptions, such as a missing
        /// folder, are swallowed without logging.
        /// </summary>
        private static bool OnIconUpdateNotity(int iSoftID)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (CommandListBox.SoftDetailInfo info in MainWindow.Instance.Locator.ListVM.DownloadSoftList)
                    {
                        if (info.SoftId == iSoftID)
                        {
                            // ID 12147 takes its icon from files for ID 10; the row keeps SoftId
                            // 12147.
                            if(iSoftID == 12147)
                            {
                                iSoftID = 10;
                                info.SoftIcon = GetSoftIcon(iSoftID);
                            }
                            else
                            {
                                info.SoftIcon = GetSoftIcon(iSoftID);
                            }
                        }
                    }
                }));
            }
            catch (Exception) { }

            return true;
        }
        //下载图标
        public static void DownloadSoftIcon(int softID)
        {
            // Asks the native library to fetch one icon; completion arrives later through
            // OnIconUpdateNotity. A missing library or export makes the delegate conversion throw,
            // which is logged.
            try
            {
                IntPtr ip = DllImportAndGetFun("DownloadSingleIcon");
                DownloadSingleIcon funDown = (DownloadSingleIcon)Marshal.GetDelegateForFunctionPointer(ip, typeof(DownloadSingleIcon));
                funDown(softID, UpdateIconNotify);
            }
            catch (Exception e)
            {
                Log.WriteLog(LogType.Error, e.ToString());
            }
        }
        /// <summary>
        /// The row name is read from ScriptObject.SftName as it stands at call time, so that value
        /// has to describe this ID before Init runs.
        /// </summary>
        private static void AddSoftDownloadList(int softID, int prgValue, string oper)
        {
            CommandListBox.SoftDetailInfo softInfo = new CommandListBox.SoftDetailInfo();
                softInfo.SoftId = softID;
                softInfo.IsShowPgr = "True";

                softInfo.SoftOprStatus = oper;
                softInfo.PrgValue = prgValue;
                softInfo.SoftName = ScriptObject.SftName;
                MainWindow.Instance.Locator.ListVM.DownloadSoftList.Add(softInfo);            
        }

        ////获得图标
        public static BitmapImage GetSoftIcon(int softID)
        {      
            // Scans every file in the logo folder and keeps the last one whose name starts with
            // the ID and an underscore. Example: softID 123, file "123_a.png": IndexOf gives 3,
            // prefix "123_" matches. A name with no underscore gives -1 and an empty prefix, which
            // never matches. A missing folder makes GetFiles throw to the caller; no match falls
            // back to the packaged default image.
            BitmapImage softIcon = null;                      
            string icondir = systemBase + "\\";
            DirectoryInfo d = new DirectoryInfo(icondir);
            FileInfo[] Files = d.GetFiles(); //文件 
            string ID = string.Empty;
            foreach (FileInfo file in Files)
            {
                string st = file.FullName.Replace(icondir, "");
                int iID = st.IndexOf("_");
                ID = st.Substring(0, iID + 1);
                string _softID = softID + "_";
                if (ID == _softID)
                {
                    softIcon = new BitmapImage(new Uri(icondir+"\\"+ st, UriKind.RelativeOrAbsolute));                   
                }   
            }

            if (softIcon == null)
            {
                softIcon = new BitmapImage(new Uri("/Image/default_logo.png", UriKind.RelativeOrAbsolute));
            }
            return softIcon;

        }

        /// <summary>
        /// Sends the native installed-ID list to the page's getJsonToLocalStorage as JSON. Example:
        /// "12,34," yields
        /// {"appInfo":[{"appId":"12","appStatus":"installed","btnStatus":"","percent":""},{"appId":"34",...}]},
        /// with empty entries dropped. An empty list sends {} with no appInfo key.
        /// </summary>
        public static void SendInstalledSoftInfo()
        {
            StringBuilder softID_ListObj = new StringBuilder(4096);
            JObject _valueObj = new JObject();
            JArray _appInfo_JArr = new JArray();

            GetLocalInstalledSoftID(softID_ListObj);
            var str = softID_ListObj.ToString();
            if (str != "")
            {
                string[] softID_List = str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var softID in softID_List)
                {
                    
                    JObject _jsonInfo = new JObject();                    
                    _jsonInfo.Add(new JProperty("appId", softID));
                    _jsonInfo.Add(new JProperty("appStatus", "installed"));
                    _jsonInfo.Add(new JProperty("btnStatus", ""));
                    _jsonInfo.Add(new JProperty("percent", ""));

                    _appInfo_JArr.Add(_jsonInfo);
        
                }
                _valueObj.Add(new JProperty("appInfo", _appInfo_JArr));               
            }
            webContent.InvokeScript("getJsonToLocalStorage", _valueObj.ToString());
        }
       
        //动态加载DLL
        private static IntPtr DllImportAndGetFun(string name)
        {
            // Loads the library from the application folder on every call and looks the export up
            // by name. Returns IntPtr.Zero if loading fails, and GetProcAddress also gives zero
            // for an unknown name; converting zero to a delegate throws, which Init,
            // DownloadSoftIcon and GetLocalInstalledSoftID log but CancelInstall and ExecuteSoft
            // let propagate.
            string path = AppDomain.CurrentDomain.BaseDirectory + "StoreWrapper.dll";
            hModule = Nativecs.LoadLibrary(path);
            if (hModule == 0)
                return IntPtr.Zero;

            IntPtr ptr = Nativecs.GetProcAddress(hModule, name);
            return ptr;
        }
        //初始化安装
        public static void Init(int softID)
        {
            try
            {
                // The waiting row is added before the native task starts so the first progress
                // callback finds a row to update; the five callbacks passed are the static
                // delegates created in the constructor.
                IntPtr ip = DllImportAndGetFun("DownloaInstallSoftware");
                InitInstallSoftware funDown = (InitInstallSoftware)Marshal.GetDelegateForFunctionPointer(ip, typeof(InitInstallSoftware));
                AddSoftDownloadList(softID,0,"等待下载");
                funDown(softID, downloadPercentNotify, installPercentNotify, installCompleteNotify,workStateNotify,ListDelNotify);
            }
            catch (Exception e)
            {
                Log.WriteLog(LogType.Error, e.ToString());
            }
        }



        public static void CancelInstall(int softID)
        {
            // Only the native task is told to stop; no list, counter or page state is changed
            // here.
            IntPtr ip = DllImportAndGetFun("CancelDownloadInstallTask");
            CancelDownloadInstallTask funCancel = (CancelDownloadInstallTask)Marshal.GetDelegateForFunctionPointer(ip, typeof(CancelDownloadInstallTask));
            funCancel(softID);
        } 
        

        #region 直接执行文件
        //打开软件
        public static void ExecuteSoft(int softId)
        {
            // The installed program's full path is read into a 256-character buffer and started;
            // StartProg's false result on failure is not checked here.
            IntPtr ip = DllImportAndGetFun("GetInstalledAppFullPath");
            GetInstalledAppFullPath funDown = (GetInstalledAppFullPath)Marshal.GetDelegateForFunctionPointer(ip, typeof(GetInstalledAppFullPath));
            StringBuilder file = new StringBuilder(256);
            funDown(softId, file);
            StartProg(file.ToString());

        }

        private static bool StartProg(string fullName)
        {
            bool bRet = false;
            try
            {
                // Working directory is everything before the last backslash, e.g. "C:\App\run.exe"
                // gives "C:\App". An empty path or one without a backslash gives -1, Substring
                // throws, and the catch logs it and returns false.
                int num = fullName.LastIndexOf("\\");
                string workingDir = fullName.Substring(0, num);
                // Disposing the Process releases only this object's handle; the started program
                // keeps running.
                using (Process appProcess = new Process())
                {
                    appProcess.StartInfo.FileName = fullName;
                    appProcess.StartInfo.WorkingDirectory = workingDir;
                    appProcess.StartInfo.Verb = "Open";
                    appProcess.StartInfo.CreateNoWindow = true;
                    appProcess.Start();
                }
                bRet = true;
            }
            catch (Exception e)
            {
                Log.WriteLog(LogType.Error, "ApplicationMonitor StartProg Exception" + e.ToString());
            }
            return bRet;
        }
        #endregion
        // 获取安装的软件软件ID，ScriptObject/init中调用js方法会用到
       public static void GetLocalInstalledSoftID(StringBuilder softID_List)
        {
            // On failure the caller's buffer is left as it was and the error is logged, so
            // SendInstalledSoftInfo, which passes a new buffer, then sees an empty string and
            // sends {}.
            try
            {
                IntPtr ptr = DllImportAndGetFun("GetInstalledSoftIDList");
                GetInstalledSoftIDList fun = (GetInstalledSoftIDList)Marshal.GetDelegateForFunctionPointer(ptr, typeof(GetInstalledSoftIDList));
                fun(softID_List);
            }
            catch (Exception e)
            {
                Log.WriteLog(LogType.Error, "Get Installed Soft Exception:" + e.ToString());
            }
        }

       #endregion
    }
}
