/*
 * Carries the outcome of a vote attempt to a view as a Spanish message.
 */
namespace FenviMex.ViewModels {
	public class VotarViewModel {
		public string UserId { get; set; }
		/// <summary>
		/// Null EstadoVotacion means the attempt failed, false means an earlier vote exists, and
		/// true means the vote was recorded, matching the three results Votar returns.
		/// </summary>
		public string Estado { get {
				if (!EstadoVotacion.HasValue) {
					return "Ha habido un error en el proceso. Por favor, intente votar más tarde.";
				}

				if (!EstadoVotacion.Value) {
					return string.Format("Ud. ya ha votado al proyecto {0} en ésta convocatoria.", ProyectoNombreVotado);
				}

				return string.Format("Su voto ha sido registrado para {0}, gracias.",ProyectoNombreVotado);
			} }
		public bool? EstadoVotacion { get; set; }

		public int ProyectoIdVotado { get; set; }
		public string ProyectoNombreVotado { get; set; }
	}
}
