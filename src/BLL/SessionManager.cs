/*
 * Keeps the Login object under one session key of the current request, so these calls need a
 * request with session state enabled. An empty session reads as user 0 with no power.
 */
using System;
using System.Web;
using Model;

namespace BLL
{
    /// <summary>
    /// 登录信息保存在 HTTP 会话中
    /// </summary>
    public static class SessionManager
    {
        private const string LoginKey = "login";

        public static void Login(Login login)
        {
            HttpContext.Current.Session[LoginKey] = login;
        }

        public static int GetLoginId()
        {
            Login login = HttpContext.Current.Session[LoginKey] as Login;
            return login == null ? 0 : login.Id;
        }

        public static void Logout()
        {
            HttpContext.Current.Session.Remove(LoginKey);
        }

        /// <summary>
        /// 登录用户的角色权限（逗号分隔）中是否有 power
        /// </summary>
        public static bool HasPower(string power)
        {
            Login login = HttpContext.Current.Session[LoginKey] as Login;
            // For power "admin, car_owner" each part is trimmed, so "car_owner" matches; a null
            // power matches nothing.
            return login != null && Array.Exists((login.Power ?? "").Split(','), p => p.Trim() == power);
        }
    }
}
