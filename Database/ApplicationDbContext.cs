/*
 * Defines the Entity Framework Core database context for the application, built on ASP.NET
 * Identity's context with the application's own User type. Its public DbSets are the query and
 * save entry points for every table the rest of the program reads and writes. OnModelCreating
 * shapes the model in a fixed order: coordinate precision, relationships that mostly null out
 * their foreign key when the referenced row is deleted, soft-delete filters, default and computed
 * columns, and enum storage. It then registers seed rows and finally runs Identity's own
 * configuration. ConfigureConventions adds one SQLite-only rule for every DateTimeOffset property
 * before any of that runs.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Models;
using Models.DB;
using Models.DB.Customers;
using Models.DB.Organizations;
using Models.DB.Clients;
using Models.DB.Roles;
using Models.DB.Users;
using Models.DB.CategoriesSpecialty;
using Models.DB.Surveys;


namespace Database
{
    /// <summary>
    /// Inherits the Identity tables and their mappings for User from IdentityDbContext, and adds
    /// the application's own entity sets and model rules on top of them.
    /// </summary>
    public class ApplicationDbContext : IdentityDbContext<Models.DB.Users.User>
    {
        /// <summary>
        /// The provider, connection string and other options all arrive through this options
        /// object, which is handed straight to the base context.
        /// </summary>
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
        {
        }
        /// <summary>
        /// Left empty, so no provider or connection is set here and the options passed to the
        /// constructor are used unchanged.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
        }
        /// <summary>
        /// EF Core runs conventions before OnModelCreating, and a rule set here applies to every
        /// DateTimeOffset property on every entity, including ones added later.
        /// </summary>
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // On SQLite, DateTimeOffset is compared and ordered in queries, which SQLite can't do on its text form.
            if (Database.IsSqlite())
            {
                // Each DateTimeOffset is stored as a 64-bit integer through EF Core's binary
                // converter, so SQLite compares numbers rather than text. Other providers skip
                // this branch and keep their native date mapping.
                configurationBuilder.Properties<DateTimeOffset>().HaveConversion<DateTimeOffsetToBinaryConverter>();
            }
        }
        /// <summary>
        /// The order of the calls below matters: the entity rules come first, then ClearRoles and
        /// SeedData register seed rows, and base.OnModelCreating runs last. EF Core builds this
        /// model once and caches it, so a change here only takes effect through a new migration and
        /// a restart.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Both role indexes are set to non-unique, so the database accepts two roles with the
            // same Name or NormalizedName. Any code that looks up a role by name must allow for
            // more than one match.
            modelBuilder.Entity<Role>().HasIndex(x => x.Name).IsUnique(false);
            modelBuilder.Entity<Role>().HasIndex(x => x.NormalizedName).IsUnique(false);

            // Precision 18 with scale 15 leaves three digits before the decimal point and fifteen
            // after it. That covers latitude within ±90 and longitude within ±180. For example,
            // -122.419415 is stored as -122.419415000000000, while a value of 1000 or more would
            // not fit.
            modelBuilder.Entity<Tenant>().Property(l => l.Latitude).HasPrecision(18, 15);
            modelBuilder.Entity<Tenant>().Property(l => l.Longitude).HasPrecision(18, 15);

            // The same 18,15 coordinate rule is repeated for each entity that stores a position:
            // Tenant, Location, Customer and EntityAddress.
            modelBuilder.Entity<Models.DB.Users.Location>().Property(l => l.Latitude).HasPrecision(18, 15);
            modelBuilder.Entity<Models.DB.Users.Location>().Property(l => l.Longitude).HasPrecision(18, 15);

            modelBuilder.Entity<Customer>().Property(l => l.Latitude).HasPrecision(18, 15);
            modelBuilder.Entity<Customer>().Property(l => l.Longitude).HasPrecision(18, 15);


            modelBuilder.Entity<EntityAddress>().Property(l => l.Latitude).HasPrecision(18, 15);
            modelBuilder.Entity<EntityAddress>().Property(l => l.Longitude).HasPrecision(18, 15);

            // WithMany() with no argument means Notes has no collection pointing back. If the
            // referenced note is deleted, RejectionNotesId on the request is set to null and the
            // request itself is kept.
            modelBuilder.Entity<EntityRequest>()
           .HasOne<Notes>(r => r.RejectionNotes)
           .WithMany()
           .HasForeignKey(r => r.RejectionNotesId)
           .OnDelete(DeleteBehavior.SetNull);

            // Every SetNull relationship from here on requires a nullable foreign key property.
            // When the principal row is deleted, the dependent row survives with that key cleared,
            // so code that reads these navigations must handle null.
            modelBuilder.Entity<Models.DB.Users.UserEntity>()
                .HasOne(r => r.User)
                .WithMany()
                .HasForeignKey(r => r.UserId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<Models.DB.Users.UserEntity>()
                .HasOne(r => r.CreatedBy)
                .WithMany()
                .HasForeignKey(r => r.CreatedById)
                .OnDelete(DeleteBehavior.SetNull);

            // A UserEntity keeps up to three separate links, to User, CreatedBy and Entity, and
            // each is cleared on its own when its target is deleted.
            modelBuilder.Entity<Models.DB.Users.UserEntity>()
                .HasOne(r => r.Entity)
                .WithMany()
                .HasForeignKey(r => r.EntityId)
                .OnDelete(DeleteBehavior.SetNull);


            // This is the same UserEntity–EntitySpecialty relationship configured again from the
            // other side further down. Both blocks describe one foreign key, so a change to its
            // delete behaviour has to be made in both places.
            modelBuilder.Entity<UserEntity>()
                .HasMany(r => r.EntitySpecialties)
                .WithOne(r => r.UserEntity)
                .HasForeignKey(r => r.UserEntityId)
                .OnDelete(DeleteBehavior.SetNull);

            // Deleting a Category leaves the UserEntity in place with CategoryId set to null.
            modelBuilder.Entity<UserEntity>()
                .HasOne(r => r.Category)
                .WithMany()
                .HasForeignKey(r => r.CategoryId)
                .OnDelete(DeleteBehavior.SetNull);


            // A notification has two independent user links, recipient and sender. Deleting either
            // one nulls only its own key, so a notification can end up with one side or both sides
            // empty.
            modelBuilder.Entity<Notification>()
                .HasOne(r => r.NotifyTo)
                .WithMany()
                .HasForeignKey(r => r.NotifyToId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<Notification>()
                .HasOne(r => r.NotifyBy)
                .WithMany()
                .HasForeignKey(r => r.NotifyById)
                .OnDelete(DeleteBehavior.SetNull);

            // Notes keep their text when the user they concern, or the user who wrote them, is
            // deleted. Only the matching Id becomes null.
            modelBuilder.Entity<Notes>()
                .HasOne(r => r.User)
                .WithMany()
                .HasForeignKey(r => r.UserId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<Notes>()
                .HasOne(r => r.CreatedBy)
                .WithMany()
                .HasForeignKey(r => r.CreatedById)
                .OnDelete(DeleteBehavior.SetNull);

            // An Organization points to a user and to an organization entity, and each link is
            // cleared separately when its target is removed.
            modelBuilder.Entity<Organization>()
                .HasOne(r => r.User)
                .WithMany()
                .HasForeignKey(r => r.UserId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<Organization>()
                .HasOne(r => r.OrganizationEntity)
                .WithMany()
                .HasForeignKey(r => r.OrganizationEntityId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<Category>()
                .HasOne(r => r.Tenant)
                .WithMany()
                .HasForeignKey(r => r.TenantId)
                .OnDelete(DeleteBehavior.SetNull);

            // Custom field definitions reference a user, and that reference is nulled if the user
            // is deleted.
            modelBuilder.Entity<Models.DB.CustomFields.CustomFields>()
                .HasOne(r => r.User)
                .WithMany()
                .HasForeignKey(r => r.UserId)
                .OnDelete(DeleteBehavior.SetNull);

            // Customer and entity custom field values both point to a definition. Deleting the
            // definition keeps the stored values but leaves CustomFieldsId null, so readers must
            // handle values with no definition.
            modelBuilder.Entity<Models.DB.CustomFields.CustomerCustomFields>()
                .HasOne(r => r.CustomFields)
                .WithMany()
                .HasForeignKey(r => r.CustomFieldsId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<Models.DB.CustomFields.EntityCustomFields>()
                .HasOne(r => r.CustomFields)
                .WithMany()
                .HasForeignKey(r => r.CustomFieldsId)
                .OnDelete(DeleteBehavior.SetNull);

            // InOutBound has four separate foreign keys: ReferBy, ReferTo, ParentEntity and
            // CreatedBy. Each needs its own HasOne block so EF Core maps them to distinct columns,
            // and each is nulled on its own.
            modelBuilder.Entity<InOutBound>()
                .HasOne(r => r.ReferBy)
                .WithMany()
                .HasForeignKey(r => r.ReferById)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<InOutBound>()
                .HasOne(r => r.ReferTo)
                .WithMany()
                .HasForeignKey(r => r.ReferToId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<InOutBound>()
                .HasOne(r => r.ParentEntity)
                .WithMany()
                .HasForeignKey(r => r.ParentEntityId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<InOutBound>()
                .HasOne(r => r.CreatedBy)
                .WithMany()
                .HasForeignKey(r => r.CreatedById)
                .OnDelete(DeleteBehavior.SetNull);

            // This block mirrors the one configured from the UserEntity side above, naming the
            // EntitySpecialties collection as the inverse so both sides form one relationship.
            modelBuilder.Entity<EntitySpecialty>()
                .HasOne(r => r.UserEntity)
                .WithMany(r => r.EntitySpecialties)
                .HasForeignKey(r => r.UserEntityId)
                .OnDelete(DeleteBehavior.SetNull);

            // Deleting a Specialty keeps the EntitySpecialty link row but clears SpecialtyId.
            modelBuilder.Entity<EntitySpecialty>()
                .HasOne(r => r.Specialty)
                .WithMany()
                .HasForeignKey(r => r.SpecialtyId)
                .OnDelete(DeleteBehavior.SetNull);

            // A Customer links to a User and to its creator, and both links are set to null on
            // delete.
            modelBuilder.Entity<Customer>()
                .HasOne(r => r.User)
                .WithMany()
                .HasForeignKey(r => r.UserId)
                .OnDelete(DeleteBehavior.SetNull);


            modelBuilder.Entity<Customer>()
                .HasOne(r => r.CreatedBy)
                .WithMany()
                .HasForeignKey(r => r.CreatedById)
                .OnDelete(DeleteBehavior.SetNull);

            // Location here resolves to the Users namespace type through the using directives, so
            // it is the same entity as the fully qualified Models.DB.Users.Location above.
            modelBuilder.Entity<Location>()
                .HasOne(r => r.User)
                .WithMany()
                .HasForeignKey(r => r.UserId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<Location>()
                .HasOne(r => r.CreatedBy)
                .WithMany()
                .HasForeignKey(r => r.CreatedById)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<Category>()
                .HasOne(r => r.Tenant)
                .WithMany()
                .HasForeignKey(r => r.TenantId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<Category>()
                .HasOne(r => r.CreatedBy)
                .WithMany()
                .HasForeignKey(r => r.CreatedById)
                .OnDelete(DeleteBehavior.SetNull);


            // SPLinkedEntityAddress joins an entity address to a service provider. Deleting either
            // side nulls that key and keeps the link row.
            modelBuilder.Entity<Models.DB.Users.SPLinkedEntityAddress>()
                .HasOne(r => r.EntityAddress)
                .WithMany()
                .HasForeignKey(r => r.EntityAddressId)
                .OnDelete(DeleteBehavior.SetNull);

            modelBuilder.Entity<Models.DB.Users.SPLinkedEntityAddress>()
                .HasOne(r => r.ServiceProvider)
                .WithMany()
                .HasForeignKey(r => r.ServiceProviderId)
                .OnDelete(DeleteBehavior.SetNull);

            // Configure primary key for CustomerSurvey
            modelBuilder.Entity<Models.DB.Surveys.CustomerSurvey>()
                .HasKey(cs => cs.Id);

            // Apply soft delete filter for Location
            modelBuilder.Entity<Location>().HasQueryFilter(e => e.Status != 2);

            // Apply soft delete filter for Category
            modelBuilder.Entity<Category>().HasQueryFilter(e => e.Status != 2);

            // Apply soft delete filter for Specialty
            modelBuilder.Entity<Specialty>().HasQueryFilter(e => e.Status != 2);

            // Set default status for new records
            modelBuilder.Entity<Location>()
                .Property(e => e.Status)
                .HasDefaultValue(1);

            // Set default status for new records
            modelBuilder.Entity<Category>()
                .Property(e => e.Status)
                .HasDefaultValue(1);

            // Set default status for new records
            modelBuilder.Entity<Specialty>()
                .Property(e => e.Status)
                .HasDefaultValue(1);

            // The database calculates this column from PreferredContact, so EF Core reads it back
            // but never writes it. To change it, set PreferredContact. The CAST text uses SQL
            // Server's NVARCHAR type name.
            modelBuilder.Entity<Customer>()
                .Property(at => at.PreferredContactString)
                .HasComputedColumnSql("CAST(PreferredContact AS NVARCHAR(100))");

            // Same pattern as above: PreferredLanguageString is a read-only text copy of
            // PreferredLanguage produced by the database.
            modelBuilder.Entity<Customer>()
                .Property(at => at.PreferredLanguageString)
                .HasComputedColumnSql("CAST(PreferredLanguage AS NVARCHAR(100))");

            // ReferralSourceString is a read-only text copy of ReferralSource produced by the
            // database.
            modelBuilder.Entity<Customer>()
               .Property(at => at.ReferralSourceString)
               .HasComputedColumnSql("CAST(ReferralSource AS NVARCHAR(100))");

            // Each enum below is stored as its member name instead of its number. Renaming an enum
            // member therefore breaks reading rows saved under the old name, while reordering
            // members has no effect on existing data.
            modelBuilder.Entity<SurveySettings>(entity =>
            {
                entity.Property(e => e.ReminderChannel)
                    .HasConversion<string>(); // store enum as string

                entity.Property(e => e.RepeatFrequency)
                    .HasConversion<string>(); // store enum as string
            });

            // Passes an empty list to HasData, so no seed rows are registered here. All seeded
            // roles come from SeedData, which runs next.
            ClearRoles(modelBuilder);
            SeedData(modelBuilder);
            // Called last, so Identity's own configuration for users, claims, logins and tokens is
            // applied after everything above.
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Typed to the same User class given to the Identity base, so this set and Identity's user
        /// store work on one table.
        /// </summary>
        public DbSet<Models.DB.Users.User> Users { get; set; }
        public DbSet<InOutBound> InOutBounds { get; set; }
        public DbSet<Materials> Materials { get; set; }
        public DbSet<Notes> Notes { get; set; }
        public DbSet<Models.DB.Users.Location> Locations { get; set; }
        public DbSet<Category> Categories { get; set; }
        public DbSet<Specialty> Specialties { get; set; }
        public DbSet<EntitySpecialty> EntitySpecialties { get; set; }

        public DbSet<Customer> Customers { get; set; }
        public DbSet<EmergencyContact> EmergencyContacts { get; set; }

        public DbSet<Models.DB.CustomFields.CustomerCustomFields> CustomerCustomFields { get; set; }
        /// <summary>
        /// EF Core names a table after its DbSet property unless told otherwise, so
        /// EntityCustomFields rows go to a table called NetworkCustomFields, not one named after
        /// the class.
        /// </summary>
        public DbSet<Models.DB.CustomFields.EntityCustomFields> NetworkCustomFields { get; set; }
        public DbSet<Models.DB.CustomFields.CustomFields> CustomFields { get; set; }

        public DbSet<Models.DB.Users.UserEntity> UserEntities { get; set; }

        public DbSet<Models.DB.Users.EntityLocation> EntityLocations { get; set; }

        /// <summary>
        /// By the same naming rule, the custom Role entity maps to a table named Role.
        /// </summary>
        public DbSet<Models.DB.Roles.Role> Role { get; set; }
        public DbSet<Models.DB.Roles.RoleAccess> RoleAccess { get; set; }
        public DbSet<Models.DB.Settings> Settings { get; set; }

        public DbSet<Notification> Notifications { get; set; }
        public DbSet<CoverImages> CoverImages { get; set; }
        public DbSet<CategoryColor> CategoryColors { get; set; }
        public DbSet<EntityRequest> EntityRequests { get; set; }
        public DbSet<UserTwoFactorAuth> UserTwoFactorAuth { get; set; }
        public DbSet<TokenBlacklist> TokenBlacklists { get; set; }
        public DbSet<Trail> Trails { get; set; }
        public DbSet<Appointment> Appointments { get; set; }
        public DbSet<Visits> Visits { get; set; }
        public DbSet<OTPValidation> OTPValidation { get; set; }
        public DbSet<Models.DB.Users.EntityAddress> EntityAddress { get; set; }

        public DbSet<Models.DB.CustomFields.CustomFieldTableDisplayFields> CustomFieldTableDisplayFields { get; set; }
        public DbSet<Survey> Surveys { get; set; }
        public DbSet<SurveyQuestion> SurveyQuestions { get; set; }
        public DbSet<EntityAddressSpecialty> EntityAddressSpecialties { get; set; }

        public DbSet<SPLinkedEntityAddress> SPLinkedEntityAddress { get; set; }
        public DbSet<SPLinkedEntityAddressSpecialty> SPLinkedEntityAddressSpecialties { get; set; }

        public DbSet<DashboardReport> DashboardReports { get; set; }

        public DbSet<Models.DB.Surveys.SurveySettings> SurveySettings { get; set; }
        public DbSet<Models.DB.Surveys.CustomerSurveyTracker> CustomerSurveyTracker { get; set; }

        /// <summary>
        /// HasData rows become part of the model, and migrations insert, update or delete them by
        /// primary key. Every value here must stay fixed between builds, and changing an Id
        /// produces a delete followed by an insert rather than an update.
        /// </summary>
        private void SeedData(ModelBuilder builder)
        {
            // A fixed timestamp keeps the seed data identical on every model build. A value such
            // as DateTime.UtcNow would differ each time and make every new migration rewrite these
            // rows.
            var seededAt = new DateTime(2025, 10, 2, 0, 0, 0, DateTimeKind.Utc);
            // Seed roles
            builder.Entity<Role>().HasData(
                new
                {
                    Id = "a2cbd6671c55",
                    Name = "Admin",
                    NormalizedName = "ADMIN",
                    Created_at = seededAt,
                    DisplayName = "Admin",
                },
                new
                {
                    Id = "9a1156c092d4",
                    Name = "Entity",
                    NormalizedName = "ENTITY",
                    Created_at = seededAt,
                    DisplayName = "Entity",
                },
                new
                {
                    Id = "qQepZRgd1GFY",
                    Name = "SuperAdmin",
                    NormalizedName = "SUPERADMIN",
                    Created_at = seededAt,
                    DisplayName = "Super Admin",
                }
            );


            // Fifteen cover images with fixed Ids. Ids 1–5 are solid colours with a hex Color and
            // no Path. Ids 6–10 are textures and 11–15 are gradients, both with a relative image
            // Path and no Color. HasData requires explicit key values even when the database would
            // normally generate them.
            builder.Entity<CoverImages>().HasData(
                new()
                {
                    Id = 1,
                    ImageType = AppVariables.CoverImageType.Solid.ToString(),
                    Color = "#6F6AF8",
                    Path = null,
                    Created_at = seededAt
                },
                new()
                {
                    Id = 2,
                    ImageType = AppVariables.CoverImageType.Solid.ToString(),
                    Color = "#BCBFD2",
                    Path = null,
                    Created_at = seededAt
                },
                new()
                {
                    Id = 3,
                    ImageType = AppVariables.CoverImageType.Solid.ToString(),
                    Color = "#F06548",
                    Path = null,
                    Created_at = seededAt
                },
                new()
                {
                    Id = 4,
                    ImageType = AppVariables.CoverImageType.Solid.ToString(),
                    Color = "#FFAE01",
                    Path = null,
                    Created_at = seededAt
                },
                new()
                {
                    Id = 5,
                    ImageType = AppVariables.CoverImageType.Solid.ToString(),
                    Color = "#26BF94",
                    Path = null,
                    Created_at = seededAt
                },
                new()
                {
                    Id = 6,
                    ImageType = AppVariables.CoverImageType.Texture.ToString(),
                    Color = null,
                    Path = "CoverImages/cover-1.png",
                    Created_at = seededAt
                },
                new()
                {
                    Id = 7,
                    ImageType = AppVariables.CoverImageType.Texture.ToString(),
                    Color = null,
                    Path = "CoverImages/cover-2.png",
                    Created_at = seededAt
                },
                new()
                {
                    Id = 8,
                    ImageType = AppVariables.CoverImageType.Texture.ToString(),
                    Color = null,
                    Path = "CoverImages/cover-3.png",
                    Created_at = seededAt
                },
                new()
                {
                    Id = 9,
                    ImageType = AppVariables.CoverImageType.Texture.ToString(),
                    Color = null,
                    Path = "CoverImages/cover-4.png",
                    Created_at = seededAt
                },
                new()
                {
                    Id = 10,
                    ImageType = AppVariables.CoverImageType.Texture.ToString(),
                    Color = null,
                    Path = "CoverImages/cover-5.png",
                    Created_at = seededAt
                },
                new()
                {
                    Id = 11,
                    ImageType = AppVariables.CoverImageType.Gradient.ToString(),
                    Color = null,
                    Path = "CoverImages/gradient-1.png",
                    Created_at = seededAt
                },
                new()
                {
                    Id = 12,
                    ImageType = AppVariables.CoverImageType.Gradient.ToString(),
                    Color = null,
                    Path = "CoverImages/gradient-2.png",
                    Created_at = seededAt
                },
                new()
                {
                    Id = 13,
                    ImageType = AppVariables.CoverImageType.Gradient.ToString(),
                    Color = null,
                    Path = "CoverImages/gradient-3.png",
                    Created_at = seededAt
                },
                new()
                {
                    Id = 14,
                    ImageType = AppVariables.CoverImageType.Gradient.ToString(),
                    Color = null,
                    Path = "CoverImages/gradient-4.png",
                    Created_at = seededAt
                },
                new()
                {
                    Id = 15,
                    ImageType = AppVariables.CoverImageType.Gradient.ToString(),
                    Color = null,
                    Path = "CoverImages/gradient-5.png",
                    Created_at = seededAt
                });

            // Six named category colours with fixed Ids 1 to 6. Unlike the other seed sets, these
            // rows carry no Created_at.
            builder.Entity<CategoryColor>().HasData(
                new()
                {
                    Id = 1,
                    Color = "#FF234B",
                    Name = "Red"
                },
                new()
                {
                    Id = 2,
                    Color = "#B69D74",
                    Name = "Brown"
                },
                new()
                {
                    Id = 3,
                    Color = "#04A1FA",
                    Name = "Blue"
                },
                new()
                {
                    Id = 4,
                    Color = "#26bf94",
                    Name = "Green"
                },
                new()
                {
                    Id = 5,
                    Color = "#8120D0",
                    Name = "Purple"
                },
                new()
                {
                    Id = 6,
                    Color = "#FF7F50",
                    Name = "Coral"
                }
            );
        }


        /// <summary>
        /// Registers an empty seed set for Role. Because HasData only adds rows, this call leaves
        /// no role seed data of its own in the model.
        /// </summary>
        private void ClearRoles(ModelBuilder builder)
        {
            // With an empty list, HasData adds nothing, so the three roles from SeedData are the
            // only seeded Role rows.
            builder.Entity<Role>().HasData(new List<Role>());
        }
    }
}
