using BSDAL;
using System;
using System.Linq;
using System.Web;

namespace WebSite
{
    /// <summary>
    /// The signed-in user (web pages) or the user a service call is made for.
    /// </summary>
    public class hlLoggedUserBase : IDisposable
    {
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public int CustomerID { get; set; }
        public string Phone { get; set; }
        public bool IsCustomerAdmin { get; set; }

        public bool IsBSAdmin
        {
            get { return "bsadmin@admin.example".Equals(Email, StringComparison.InvariantCultureIgnoreCase); }
        }

        public void Dispose() { }
    }

    public static class hlLoggedUser
    {
        const string SessionKey = "hlLoggedUser";

        public static hlLoggedUserBase getInstance()
        {
            return HttpContext.Current?.Session?[SessionKey] as hlLoggedUserBase;
        }

        /// <summary>
        /// Sign-in page: the user with this email and password becomes the session's user.
        /// </summary>
        public static hlLoggedUserBase SignIn(string email, string pass)
        {
            hlLoggedUserBase U = Find(u => u.Email == email && u.Password == pass, email, pass);
            HttpContext.Current.Session[SessionKey] = U;
            return U;
        }

        public static hlLoggedUserBase AuthorizeUserForService(string email, string username, string pass)
        {
            return Find(u => u.Email == email && u.UserName == username && u.Password == pass, email, username, pass);
        }

        static hlLoggedUserBase Find(System.Linq.Expressions.Expression<Func<ctUser, bool>> match, params string[] required)
        {
            if (required.Any(string.IsNullOrWhiteSpace))
            {
                return null;
            }
            using (var db = new bs_BaseEntities())
            {
                ctUser u = db.ctUsers.Where(match).FirstOrDefault();
                return u == null ? null : new hlLoggedUserBase { UserID = u.ID, UserName = u.UserName, Email = u.Email, CustomerID = u.CustomerID ?? 0, Phone = u.Phone, IsCustomerAdmin = u.IsCustomerAdmin };
            }
        }
    }

    public static class hlLocalization
    {
        /// <summary>
        /// The text of a key; the site has one language, the default text.
        /// </summary>
        public static string GetText(string key, string defaultText)
        {
            return defaultText;
        }
    }
}
