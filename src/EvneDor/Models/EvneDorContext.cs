using Microsoft.EntityFrameworkCore;

namespace EvneDor.Models
{
    /// <summary>
    /// The conversations' variables, in the SQLite file EvneDor.db.
    /// </summary>
    public class EvneDorContext : DbContext
    {
        #region Public Properties

        public DbSet<T_Variables> T_Variables { get; set; }
        #endregion Public Properties

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite("Data Source=EvneDor.db");
        }
    }
}
