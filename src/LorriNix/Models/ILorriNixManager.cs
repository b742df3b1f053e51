/*
 * Declares a disposable contract for user sync, per-project vote operations, project name lookup
 * and password reset.
 */
using System;

namespace LorriNix.Models
{
    public interface ILorriNixManager : IDisposable
    {
        void SyncUsers();

        /// <summary>
        /// The nullable bool return gives callers three outcomes to handle: true, false and null.
        /// </summary>
        bool? Votar(int proyectoId);

        int GetVotos(int proyectoId);

        int GetProyectoIdVotado();

        string GetNombreProyecto(int proyectoId);

        void ResetUserPassword(string loginName);
    }
}
