/*
 * Defines the EF Core context for stored measurements, backed by SQLite. OnConfiguring reads the
 * connection string named DefaultConnection from appsettings.json each time a context is
 * configured. OnModelCreating maps the measurement entity to its table with Id as the key.
 */
using System;
using Ntcip1206Adapter.Data.Model;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Data
{
    /// <summary>
    /// Ntcip1206AdapterDbContext
    /// </summary>
    public class Ntcip1206AdapterDbContext : DbContext
    {
        /// <summary>
        /// Measurements
        /// </summary>
        public DbSet<MeasurementDB> Measurements { get; set; }
        /// <summary>
        /// OnConfiguring
        /// </summary>
        /// <param name="optionsBuilder"></param>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The file is loaded from the application base directory, not the working directory.
            // AddJsonFile without the optional flag throws if the file is missing.
            var config_file = new Microsoft.Extensions.Configuration.ConfigurationBuilder().SetBasePath(AppDomain.CurrentDomain.BaseDirectory).AddJsonFile("appsettings.json").Build();
            optionsBuilder.UseSqlite(config_file.GetConnectionString("DefaultConnection"));
        }
        /// <summary>
        /// OnModelCreating
        /// </summary>
        /// <param name="modelBuilder"></param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Fixes the table name to MeasurementDB, instead of the Measurements property name EF
            // would use by convention.
            modelBuilder.Entity<MeasurementDB>().ToTable("MeasurementDB");
            modelBuilder.Entity<MeasurementDB>(entity =>
            {
                // Id is the primary key. The Property calls below add no settings beyond mapping
                // each column under its property name.
                entity.HasKey(e => e.Id);
                entity.Property(e => e.ArrayNum);
                entity.Property(e => e.Class);
                entity.Property(e => e.TotalGrossWeight);
                entity.Property(e => e.Speed);
                entity.Property(e => e.MeasurementTime);
                entity.Property(e => e.SequenceGroupGUID);
                entity.Property(e => e.DetectionUnitGUID);
                entity.Property(e => e.VehicleId);
                entity.Property(e => e.VehicleStatusFlag);
                entity.Property(e => e.AxleWeightViolationCode);
                entity.Property(e => e.StartMeasurementTime);
                
                entity.Property(e => e.Class1Count);
                entity.Property(e => e.Class2Count);
                entity.Property(e => e.Class3Count);
                entity.Property(e => e.Class4Count);
                entity.Property(e => e.Class5Count);
                entity.Property(e => e.Class6Count);
                entity.Property(e => e.TotalVehiclesCount);
                entity.Property(e => e.StudyType);

                entity.Property(e => e.ClassificationEnabled);

            });
            base.OnModelCreating(modelBuilder);
        }


    }
}
