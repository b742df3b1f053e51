/*
 * Routes each request by path to calls on one LorriNixManager and writes a plain-text reply. The
 * manager is disposed when the switch ends, including on the early 401 return. Only /votar needs
 * sign-in: SignIn decodes the Basic header, checks the password with UserManager and replaces
 * context.User, so GetUserId can then read the caller's id.
 */
using FenviMex.ViewModels;
using LorriNix.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Security.Claims;
using System.Text;
using System.Web;

namespace LorriNix {
	/// <summary>
	/// The site's entry: /votar, /votos and /sync, answered in plain text by one LorriNixManager
	/// per request. Members sign in with HTTP Basic, name and PIN.
	/// </summary>
	public class LorriNixHandler : IHttpHandler {
		/// <summary>
		/// False makes ASP.NET create a new handler for each request.
		/// </summary>
		public bool IsReusable { get { return false; } }

		public void ProcessRequest(HttpContext context) {
			int proyectoId;
			// A missing or non-numeric parameter leaves proyectoId at 0, so "abc" reaches the
			// manager as 0.
			int.TryParse(context.Request.QueryString["proyecto"], out proyectoId);
			// Set before the switch, so the 401 and 404 replies are plain text as well.
			context.Response.ContentType = "text/plain";
			using (var manager = new LorriNixManager()) {
				switch (context.Request.Path) {
					case "/votar":
						if (!SignIn(context)) {
							context.Response.StatusCode = 401;
							context.Response.AddHeader("WWW-Authenticate", "Basic");
							return;
						}
						var model = new VotarViewModel { UserId = context.User.Identity.GetUserId(), EstadoVotacion = manager.Votar(proyectoId) };
						// The voted project's id and name are looked up only when Votar returned a
						// value.
						if (model.EstadoVotacion.HasValue) {
							model.ProyectoIdVotado = manager.GetProyectoIdVotado();
							model.ProyectoNombreVotado = manager.GetNombreProyecto(model.ProyectoIdVotado);
						}
						context.Response.Write(model.Estado);
						break;
					case "/votos":
						context.Response.Write(string.Format("{0}: {1}", manager.GetNombreProyecto(proyectoId), manager.GetVotos(proyectoId)));
						break;
					case "/sync":
						manager.SyncUsers();
						var usuario = context.Request.QueryString["usuario"];
						if (usuario != null) manager.ResetUserPassword(usuario);
						context.Response.Write("OK");
						break;
					default:
						context.Response.StatusCode = 404;
						break;
				}
			}
		}

		private static bool SignIn(HttpContext context) {
			var header = context.Request.Headers["Authorization"];
			if (header == null || !header.StartsWith("Basic ")) return false;
			// Substring(6) drops the "Basic " prefix, and the limit of 2 keeps colons in the PIN,
			// so "ana:12:34" splits into "ana" and "12:34".
			var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
			if (pair.Length != 2) return false;
			using (var userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new ApplicationDbContext()))) {
				var user = userManager.FindByName(pair[0]);
				if (user == null || !userManager.CheckPassword(user, pair[1])) return false;
				context.User = new ClaimsPrincipal(user.GenerateUserIdentityAsync(userManager).Result);
				return true;
			}
		}
	}
}
