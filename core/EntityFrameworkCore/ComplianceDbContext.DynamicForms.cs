/*
 * Adds the dynamic form configurations to the context and stores each one's controls in a single
 * column.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    public partial class ComplianceDbContext
    {
        public virtual DbSet<DynamicFormConfig> DynamicFormConfigs { get; set; }

        /// <summary>
        /// A form configuration keeps its controls as JSON text.
        /// </summary>
        private static void ConfigureDynamicForms(ModelBuilder modelBuilder)
        {
            // Newtonsoft.Json writes the list on save and reads it back as DynFormControl objects;
            // a stored JSON null comes back as a null list.
            modelBuilder.Entity<DynamicFormConfig>().ToTable("DynamicFormConfigs").Property(c => c.Controls).HasConversion(
                controls => JsonConvert.SerializeObject(controls),
                json => JsonConvert.DeserializeObject<List<DynFormControl>>(json));
        }
    }
}
