/*
 * Who is logged in and what they may do. Set once by LoginForm: a users-table login with Role 1
 * may do everything, one with Role 2 has the "الكاشير" group's keys; an employee has his group's
 * keys with his own overrides applied on top (true grants, false withdraws).
 */
using System.Collections.Generic;

namespace CASHIR_C
{
    internal static class Session
    {
        public static int UserId { get; private set; }
        public static string DisplayName { get; private set; } = "";
        private static bool _isAdmin;
        private static HashSet<string> _perms = new HashSet<string>();

        public static bool Can(string key) => _isAdmin || _perms.Contains(key);

        public static void SignIn(UserInfo user)
        {
            UserId = user.Id;
            DisplayName = string.IsNullOrEmpty(user.FullName) ? user.Username : user.FullName;
            _isAdmin = user.Role == 1;
            _perms = new HashSet<string>(Database.GetGroupPerms("الكاشير"));
        }

        public static void SignIn(Employee emp)
        {
            UserId = emp.Id;
            DisplayName = emp.Name;
            _isAdmin = false;
            _perms = new HashSet<string>(Database.GetGroupPerms(emp.GroupName));
            foreach (var kv in Database.GetEmployeePermOverrides(emp.Id))
                if (kv.Value) _perms.Add(kv.Key); else _perms.Remove(kv.Key);
        }
    }
}
