/*
 * Builds the main window and wires the embedded browser and the view models together. It also
 * offers methods that other classes call to update badges and switch tabs. The constructor stores
 * itself in the static Instance, which ScriptObject reaches, and sets the locator as DataContext.
 * It then points the browser at the configured store page, starts loading the update list, and
 * selects the update tab when launched with "update". Calls from the engine's threads are queued
 * onto the UI dispatcher, and ShowCounts works out the badge and visibility strings from a view
 * model's counts.
 */
using GalaSoft.MvvmLight.Threading;
using System;
using System.Configuration;
using System.Reflection;
using System.Windows;
using VelneVo.ViewModel;

namespace VelneVo
{
    public partial class MainWindow : Window
    {
        public static MainWindow Instance { get; private set; }
        public ViewModelLocator Locator { get; } = new ViewModelLocator();
        public string LanchWay { get; set; }

        public MainWindow() : this("normalRun")
        {
        }

        public MainWindow(string lanchWay)
        {
            InitializeComponent();
            // Instance is set before Navigate, so calls from the loaded page through ScriptObject
            // find this window.
            Instance = this;
            LanchWay = lanchWay;
            DataContext = Locator;
            // DownloadInstall is first touched here, on the UI thread, so its DispatcherTimers
            // bind to this thread's dispatcher.
            DownloadInstall.WebContent = webBrowser;
            webBrowser.ObjectForScripting = ScriptObject.Instance;
            // A relative StoreUrl resolves against the program's folder; an absolute one stays.
            webBrowser.Navigate(new Uri(new Uri(AppDomain.CurrentDomain.BaseDirectory), ConfigurationManager.AppSettings["StoreUrl"]));
            Locator.UpdateVM.GetUpdateList();
            Locator.AboutVM.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (lanchWay == "update")
            {
                updateTab.IsSelected = true;
            }
        }

        // The engine's callbacks call these from their own threads.
        public void SetDownloadNum(int n)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                downloadBadge.Text = n.ToString();
                downloadBadge.Visibility = Visibility.Visible;
            });
        }

        public void HideDownloadNum()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => downloadBadge.Visibility = Visibility.Collapsed);
        }

        public void UpdateMainUI()
        {
            Locator.UpdateVM.LoadingVisibility = "Collapsed";
            ShowCounts(Locator.UpdateVM);
        }

        public void ShowUpdate(UpdateItemVM vm)
        {
            ShowCounts(vm);
            updateTab.IsSelected = true;
        }

        public void ShowNoRemind(UpdateItemVM vm)
        {
            ShowCounts(vm);
            noRemindTab.IsSelected = true;
        }

        private void ShowCounts(UpdateItemVM vm)
        {
            // Example: 3 official and 2 beta updates show "5" on the badge, while 0 and 0 collapse
            // it.
            int updates = vm.OfficialNum + vm.BetaNum;
            updateBadge.Text = updates.ToString();
            updateBadge.Visibility = updates > 0 ? Visibility.Visible : Visibility.Collapsed;
            vm.TitleVisibility = vm.BetaNum > 0 ? "Visible" : "Collapsed";
            // Both no-remind strings take the same value from a single NoRemindNum test.
            vm.NoRemindNumVisibility = vm.NoRemindVisibility = vm.NoRemindNum > 0 ? "Visible" : "Collapsed";
        }
    }
}
