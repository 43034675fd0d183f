using System.Runtime.InteropServices;
using System.Text;

namespace VelneVo
{
    /// <summary>
    /// The engine's list of installed software that has an update, as records
    /// "id,name,beta,?,installed version,new version,new features,description;".
    /// </summary>
    public static class LocalSoftUpdate
    {
        [DllImport("StoreWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetUpdateSoftList(StringBuilder softList);
    }
}
