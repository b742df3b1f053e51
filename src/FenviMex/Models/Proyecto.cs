/*
 * A project entity. Oid is the key that other tables reference, and ProyectoId is the separate
 * number callers use to look projects up. The constructor starts both navigation collections empty
 * rather than null.
 */
namespace FenviMex.Models
{
    using System;
    using System.Collections.Generic;
    
    public class Proyecto
    {
        public Proyecto()
        {
            this.Config = new HashSet<Config>();
            this.Votacion = new HashSet<Votacion>();
        }
    
        public int Oid { get; set; }
        public Nullable<int> ProyectoId { get; set; }
        public string Nombre { get; set; }
    
        public virtual ICollection<Config> Config { get; set; }
        public virtual ICollection<Votacion> Votacion { get; set; }
    }
}
