// Stand-in for Microsoft.AspNet.Identity and Microsoft.AspNet.Identity.EntityFramework, which no
// registry serves here: only the members that this site calls. Passwords are kept as salted
// PBKDF2 hashes (HMAC-SHA1, 10000 rounds, base64 of salt + key) in the aspnetusers table.
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web.Security;
using Microsoft.AspNet.Identity.EntityFramework;
using MIROLIX.Flux.Windows;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string PasswordHash { get; set; }
    }

    public class UserStore<TUser> where TUser : IdentityUser, new()
    {
        private readonly WindowsDatabaseAccess dba = new WindowsDatabaseAccess("CoreConnection");

        public TUser FindByName(string userName)
        {
            DataTable table = dba.ExecuteDataTable("SELECT Id, UserName, PasswordHash FROM aspnetusers WHERE lower(UserName) = lower(@p0)", userName);
            if (table.Rows.Count == 0)
                return null;
            DataRow row = table.Rows[0];
            return new TUser { Id = row["Id"].ToString(), UserName = row["UserName"].ToString(), PasswordHash = row["PasswordHash"] as string };
        }

        public void SetPasswordHash(string userId, string passwordHash)
        {
            dba.ExecuteNonQuery("UPDATE aspnetusers SET PasswordHash = @p1 WHERE Id = @p0", userId, passwordHash);
        }
    }
}

namespace Microsoft.AspNet.Identity
{
    public class UserManager<TUser> where TUser : IdentityUser, new()
    {
        private const int SaltSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 10000;
        private readonly UserStore<TUser> store;

        public UserManager(UserStore<TUser> store)
        {
            this.store = store;
        }

        public void RemovePassword(string userId)
        {
            store.SetPasswordHash(userId, null);
        }

        public void AddPassword(string userId, string password)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, SaltSize, Iterations))
            {
                store.SetPasswordHash(userId, Convert.ToBase64String(pbkdf2.Salt.Concat(pbkdf2.GetBytes(KeySize)).ToArray()));
            }
        }

        /// <summary>
        /// The user of that name when the password matches its stored hash, else null.
        /// </summary>
        public TUser Find(string userName, string password)
        {
            TUser user = store.FindByName(userName);
            if (user == null || string.IsNullOrEmpty(user.PasswordHash) || password == null)
                return null;
            byte[] stored = Convert.FromBase64String(user.PasswordHash);
            byte[] salt = stored.Take(SaltSize).ToArray();
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                return pbkdf2.GetBytes(KeySize).SequenceEqual(stored.Skip(SaltSize)) ? user : null;
            }
        }
    }

    public static class IdentityExtensions
    {
        /// <summary>
        /// The signed-in user's id, kept in the Forms authentication ticket at sign-in. (Mono's
        /// FormsIdentity is no ClaimsIdentity: IsAuthenticated is read through IIdentity.)
        /// </summary>
        public static string GetUserId(this IIdentity identity)
        {
            FormsIdentity formsIdentity = identity as FormsIdentity;
            return formsIdentity != null && identity.IsAuthenticated ? formsIdentity.Ticket.UserData : null;
        }
    }
}
