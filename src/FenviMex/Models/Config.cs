/*
 * Row whose ProyectoActivo points at a Proyecto Oid, marking that project votable.
 */
namespace FenviMex.Models
{
    using System;
    
    public class Config
    {
        public int Oid { get; set; }
        public Nullable<int> ProyectoActivo { get; set; }
    
        public virtual Proyecto Proyecto { get; set; }
    }
}
