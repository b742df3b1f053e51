/*
 * One user's vote, where Proyecto holds the project's Oid, not its ProyectoId.
 */
namespace FenviMex.Models
{
    public class Votacion
    {
        public int Oid { get; set; }
        public int Proyecto { get; set; }
        public string UserId { get; set; }
    
        public virtual Proyecto Proyecto1 { get; set; }
    }
}
