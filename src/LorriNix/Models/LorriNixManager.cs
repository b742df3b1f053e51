/*
 * Handles project voting and PIN-based login accounts through a LorriNixEntities context that each
 * instance owns and disposes. Callers name projects by ProyectoId, which is translated to Oid.
 * Only projects referenced by some Config row are active, and a user holds at most one vote across
 * all active projects. SyncUsers loads name;PIN pairs from an App_Data file into an instance
 * dictionary, then creates or updates Identity accounts. ResetUserPassword reads that same
 * dictionary, so it does nothing unless SyncUsers has already run on the same instance.
 */
using FenviMex.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Security.Principal;
using System.Web;

namespace LorriNix.Models {
	public class LorriNixManager : ILorriNixManager, IDisposable {
		private LorriNixEntities ctx;

		/// <summary>
		/// Maps login name to PIN and is filled only by cargarUsuariosAndPins, where the first line
		/// for a name wins.
		/// </summary>
		private readonly Dictionary<string, string> lookupReferenciaContraseñas = new Dictionary<string, string>();

		/// <summary>
		/// Accepts PINs of four or more characters that contain at least one digit, so 1234 passes
		/// and letters are allowed but not required.
		/// </summary>
		private static readonly PasswordValidator validadorPins = new PasswordValidator {
			RequiredLength = 4,
			RequireNonLetterOrDigit = false,
			RequireDigit = true,
			RequireLowercase = false,
			RequireUppercase = false,
		};

		public LorriNixManager() {
			ctx = new LorriNixEntities();
		}

		#region IDisposable implementation
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				if (ctx != null) ctx.Dispose();
				// Clearing ctx makes a repeated Dispose call do nothing.
				ctx = null;
			}
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		/// <summary>
		/// Returns null when there is no identity, the ProyectoId is unknown or the project is not
		/// active.
		/// </summary>
		public bool? Votar(int proyectoId) {
			if (HttpContext.Current.User != null && HttpContext.Current.User.Identity != null) {
				Proyecto proyecto = ctx.Proyecto.Where(item => item.ProyectoId == proyectoId).FirstOrDefault();
				if (proyecto != null) {
					Config configProyectoActivo = ctx.Config.Where(item => item.ProyectoActivo == proyecto.Oid).FirstOrDefault();
					if (configProyectoActivo != null) {
						string userId = HttpContext.Current.User.Identity.GetUserId();
						// The duplicate check spans every active project, so a vote for A blocks a
						// later vote for B while both stay active.
						var listaProyectoOidsActivos = ctx.Config.Where(item => item.ProyectoActivo != null).Select(item => item.ProyectoActivo.Value).ToList();

						var votado = ctx.Votacion.Where(item => item.UserId == userId && listaProyectoOidsActivos.Contains(item.Proyecto)).FirstOrDefault();
						if (votado == null) {
							Votacion newVotacion = new Votacion { Proyecto = proyecto.Oid, UserId = userId };
							ctx.Set<Votacion>().Add(newVotacion);
							ctx.SaveChanges();

							return true;
						}

						return false;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns 0 when there is no identity, no vote among active projects, or the voted project
		/// has no ProyectoId.
		/// </summary>
		public int GetProyectoIdVotado() {
			if (HttpContext.Current.User != null && HttpContext.Current.User.Identity != null) {
				string userId = HttpContext.Current.User.Identity.GetUserId();
				var listaProyectoOidsActivos = ctx.Config.Where(item => item.ProyectoActivo != null).Select(item => item.ProyectoActivo.Value).ToList();

				// Include loads Proyecto1 in the same query so that its ProyectoId can be read.
				Votacion voto = ctx.Votacion.Include(item => item.Proyecto1).Where(item => item.UserId == userId && listaProyectoOidsActivos.Contains(item.Proyecto)).FirstOrDefault();
				if (voto != null) return voto.Proyecto1.ProyectoId.GetValueOrDefault();
			}

			return 0;
		}

		public int GetVotos(int proyectoId) {
			var proyecto = ctx.Proyecto.Where(item => item.ProyectoId == proyectoId).FirstOrDefault();
			// Unknown or inactive projects report 0 even if votes are stored for them.
			if (proyecto == null || ctx.Config.Where(item => item.ProyectoActivo == proyecto.Oid).FirstOrDefault() == null) return 0;

			return ctx.Votacion.Count(item => item.Proyecto == proyecto.Oid);
		}

		public void SyncUsers() {
			// Accounts are written through a separate ApplicationDbContext, while ctx only
			// supplies the existing user names.
			using (var userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new ApplicationDbContext()))) {
				// This must run first because the loop below walks the dictionary it fills.
				cargarUsuariosAndPins();

				// Without this validator, short numeric PINs would be rejected by Create and
				// ChangePassword.
				userManager.PasswordValidator = validadorPins;

				var lookupUsuario = ctx.AspNetUsers.ToDictionary(key => key.UserName, value => value);

				foreach(var item in lookupReferenciaContraseñas) {
					AspNetUsers usuario;
					if (!lookupUsuario.TryGetValue(item.Key, out usuario)) {
						// Create Users and PINs
						var user = new ApplicationUser() { Email = string.Format("{0}@members.example", item.Key), UserName = item.Key };
						userManager.Create(user, item.Value);
					} else {
						var user = userManager.FindByName(usuario.UserName);
						if (user != null) {
							var password = item.Value;
							// When the file PIN does not match, the account is moved from the
							// default 1234 to the file PIN; if neither matches, or the file PIN is
							// itself 1234, the account is left unchanged.
							if (!userManager.CheckPassword(user, password)) {
								// Change default passwords (1234) to new ones
								password = "1234";
								if (string.Compare(item.Value, password) != 0 && userManager.CheckPassword(user, password)) {
									userManager.ChangePassword(user.Id, password, item.Value);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing for names absent from the loaded dictionary. Otherwise it deletes the row
		/// through ctx and recreates the account with the file PIN through UserManager. If no row
		/// existed, the new account gets a fresh Id.
		/// </summary>
		public void ResetUserPassword(string loginName) {
			string password;
			if (lookupReferenciaContraseñas.TryGetValue(loginName, out password)) {
				using (var userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new ApplicationDbContext()))) {
					userManager.PasswordValidator = validadorPins;
					// Remove from User table
					var item = ctx.AspNetUsers.Where(user => user.UserName == loginName).FirstOrDefault();
					if (item != null) {
						ctx.AspNetUsers.Remove(item);
						ctx.SaveChanges();
					}

					// Add it again, under the same Id so that its votes still count
					var newUser = new ApplicationUser() { UserName = loginName };
					if (item != null) newUser.Id = item.Id;
					userManager.Create(newUser, password);
				}
			}
		}

		public string GetNombreProyecto(int proyectoId) {
			var proyecto = ctx.Proyecto.Where(item => item.ProyectoId == proyectoId).FirstOrDefault();
			// Stands in as the name for any ProyectoId with no matching row.
			if (proyecto == null) return "Proyecto desconocido";
			return proyecto.Nombre;
		}

		#region Internal for tools
		/// <summary>
		/// If the file is missing, the dictionary is left as it was. Empty fields are dropped, so
		/// only lines that split into exactly two parts load: "user1;4321" loads, while "user1;"
		/// and "a;b;c" are skipped. The dictionary is never cleared, so a PIN changed in the file
		/// is ignored for names already loaded.
		/// </summary>
		private void cargarUsuariosAndPins() {
			var fileName = HttpContext.Current.Server.MapPath("~/App_Data/LorriNix.txt");
			if (File.Exists(fileName)) {
				var lines = File.ReadAllLines(fileName);
				Array.ForEach(lines, item => {
					var pair = item.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					if (pair != null && pair.Length == 2 && !lookupReferenciaContraseñas.ContainsKey(pair[0])) {
						lookupReferenciaContraseñas.Add(pair[0], pair[1]);
					}
				});
			}
		}
		#endregion
	}
}
