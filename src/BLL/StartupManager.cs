using Model;

namespace BLL
{
    public static class StartupManager
    {
        /// <summary>
        /// 客户端从零开始时的全部有效数据；报废车辆另由 Cars 的 top_retired / more_retired 分页取得
        /// </summary>
        public static bool GetStartup(ref Startup startup, ref string errMsg)
        {
            ChangesetManager.Fill(startup, "not is_deleted", "not is_deleted and not is_retired", null);
            return true;
        }
    }
}
