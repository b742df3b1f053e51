/*
 * Entity Framework context over the voting tables, opened from the LorriNixEntities connection
 * string.
 */
namespace FenviMex.Models
{
    using System.Data.Entity;
    using System.Data.Entity.ModelConfiguration.Conventions;
    
    public class LorriNixEntities : DbContext
    {
        public LorriNixEntities()
            : base("name=LorriNixEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without pluralization each table keeps its class name, so it is Proyecto and not
            // Proyectos.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            modelBuilder.Entity<Proyecto>().HasKey(item => item.Oid);
            // A Config row may point at no project; when it does, its ProyectoActivo column holds
            // the key.
            modelBuilder.Entity<Config>().HasKey(item => item.Oid)
                .HasOptional(item => item.Proyecto).WithMany(item => item.Config).HasForeignKey(item => item.ProyectoActivo);
            // Every Votacion row needs a project, keyed by its Proyecto column and reached through
            // Proyecto1.
            modelBuilder.Entity<Votacion>().HasKey(item => item.Oid)
                .HasRequired(item => item.Proyecto1).WithMany(item => item.Votacion).HasForeignKey(item => item.Proyecto);
        }
    
        public virtual DbSet<Proyecto> Proyecto { get; set; }
        public virtual DbSet<Config> Config { get; set; }
        public virtual DbSet<Votacion> Votacion { get; set; }
        public virtual DbSet<AspNetUsers> AspNetUsers { get; set; }
    }
}
