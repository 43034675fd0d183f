using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VelneVo
{
    /// <summary>
    /// The object the store page reaches as window.external. The static members hold the state of
    /// the downloads that the page and the engine's callbacks share.
    /// </summary>
    [ComVisible(true)]
    public class ScriptObject
    {
        public static ScriptObject Instance = new ScriptObject();

        /// <summary>Downloads in progress, and their ids.</summary>
        public static int Num;
        public static List<int> numList = new List<int>();
        public static int DownloadedNum;
        /// <summary>Page type of the last request: home, detail, category, top, search or update.</summary>
        public static string OprType;
        /// <summary>Name of the software being queued; AddSoftDownloadList names its row after it.</summary>
        public static string SftName;

        public static void DecreatNum()
        {
            Num--;
        }

        public static void DecreatSoftID(int softId)
        {
            numList.Remove(softId);
        }

        /// <summary>
        /// Called once the page has loaded: hands it the installed ids.
        /// </summary>
        public void Init()
        {
            DownloadInstall.SendInstalledSoftInfo();
        }

        public void GetSoftID(string softId, string oprType, string softName)
        {
            OprType = oprType;
            SftName = softName;
            int id = int.Parse(softId);
            numList.Add(id);
            Num++;
            MainWindow.Instance.SetDownloadNum(Num);
            MainWindow.Instance.Locator.ListVM.DownloadingNum = "(" + Num + ")";
            DownloadInstall.Init(id);
        }

        public void ExecuteSoft(string softId)
        {
            DownloadInstall.ExecuteSoft(int.Parse(softId));
        }
    }
}
