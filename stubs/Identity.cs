// Stand-in for ASP.NET Identity (its packages are not served here): only the members the site
// calls. Users live in the AspNetUsers table with salted PBKDF2 password hashes; a new
// UserManager, like the library's, takes passwords of 6 characters or more until its validator is set.
using System;
using System.Data.Entity;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity.EntityFramework {
	public class IdentityUser {
		public IdentityUser() {
			Id = Guid.NewGuid().ToString();
		}

		public string Id { get; set; }
		public string UserName { get; set; }
		public string Email { get; set; }
		public string PasswordHash { get; set; }
	}

	public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser {
		public IdentityDbContext(string nameOrConnectionString) : base(nameOrConnectionString) {
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder) {
			modelBuilder.Entity<TUser>().ToTable("AspNetUsers");
		}
	}

	public class UserStore<TUser> : IDisposable where TUser : IdentityUser {
		public UserStore(DbContext context) {
			Context = context;
		}

		public DbContext Context { get; private set; }

		/// <summary>
		/// This stub always disposes the context, unlike the library, which leaves a context passed
		/// to its constructor open.
		/// </summary>
		public void Dispose() {
			Context.Dispose();
		}
	}
}

namespace Microsoft.AspNet.Identity {
	public static class DefaultAuthenticationTypes {
		public const string ApplicationCookie = "ApplicationCookie";
	}

	public static class IdentityExtensions {
		/// <summary>
		/// A null identity gives null in this stub, unlike the library, which throws
		/// ArgumentNullException.
		/// </summary>
		public static string GetUserId(this IIdentity identity) {
			var claim = (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.NameIdentifier);
			return claim?.Value;
		}
	}

	public class PasswordValidator {
		public int RequiredLength { get; set; }
		public bool RequireNonLetterOrDigit { get; set; }
		public bool RequireDigit { get; set; }
		public bool RequireLowercase { get; set; }
		public bool RequireUppercase { get; set; }

		public bool IsValid(string password) {
			return password != null && password.Length >= RequiredLength
				&& (!RequireNonLetterOrDigit || password.Any(c => !char.IsLetterOrDigit(c)))
				&& (!RequireDigit || password.Any(char.IsDigit))
				&& (!RequireLowercase || password.Any(char.IsLower))
				&& (!RequireUppercase || password.Any(char.IsUpper));
		}
	}

	public class UserManager<TUser> : IDisposable where TUser : IdentityUser {
		private readonly UserStore<TUser> store;

		public UserManager(UserStore<TUser> store) {
			this.store = store;
			PasswordValidator = new PasswordValidator { RequiredLength = 6 };
		}

		public PasswordValidator PasswordValidator { get; set; }

		private DbSet<TUser> Users { get { return store.Context.Set<TUser>(); } }

		public bool Create(TUser user, string password) {
			if (!SetPassword(user, password)) return false;
			Users.Add(user);
			store.Context.SaveChanges();
			return true;
		}

		public TUser FindByName(string userName) {
			return Users.FirstOrDefault(user => user.UserName == userName);
		}

		public bool CheckPassword(TUser user, string password) {
			var stored = Convert.FromBase64String(user.PasswordHash ?? "");
			if (stored.Length != 48 || password == null) return false;
			using (var pbkdf2 = new Rfc2898DeriveBytes(password, stored.Take(16).ToArray(), 10000)) {
				return pbkdf2.GetBytes(32).SequenceEqual(stored.Skip(16));
			}
		}

		public bool ChangePassword(string userId, string currentPassword, string newPassword) {
			var user = Users.Find(userId);
			if (user == null || !CheckPassword(user, currentPassword) || !SetPassword(user, newPassword)) return false;
			store.Context.SaveChanges();
			return true;
		}

		/// <summary>
		/// Only the id and name claims are added here; the library also adds an identity-provider
		/// claim and, where the store supports them, security-stamp and role claims.
		/// </summary>
		public Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType) {
			return Task.FromResult(new ClaimsIdentity(new[] {
				new Claim(ClaimTypes.NameIdentifier, user.Id),
				new Claim(ClaimTypes.Name, user.UserName)
			}, authenticationType));
		}

		private bool SetPassword(TUser user, string password) {
			if (PasswordValidator != null && !PasswordValidator.IsValid(password)) return false;
			using (var pbkdf2 = new Rfc2898DeriveBytes(password, 16, 10000)) {
				user.PasswordHash = Convert.ToBase64String(pbkdf2.Salt.Concat(pbkdf2.GetBytes(32)).ToArray());
			}
			return true;
		}

		public void Dispose() {
			store.Dispose();
		}
	}
}
