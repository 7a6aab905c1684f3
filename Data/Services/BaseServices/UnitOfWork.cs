/*
 * Gives the services one repository per table over a single ApplicationDbContext, and one place to
 * commit. Each property builds a new Repository on every read, but all of them wrap the same
 * context. Changes staged through different repositories, such as a User and its UserEntity rows,
 * are therefore written together by one SaveChangesAsync call. Nothing staged reaches the database
 * until that call.
 */
using Database;
using Models.DB;
using Models.DB.Auth;
using Models.DB.CategoriesSpecialty;
using Models.DB.Clients;
using Models.DB.Customers;
using Models.DB.CustomFields;
using Models.DB.Organizations;
using Models.DB.Roles;
using Models.DB.Surveys;
using Models.DB.Users;

namespace Data.Services.BaseServices
{
    /// <summary>One repository per table, all on the request's (or the job's) scoped <see cref="ApplicationDbContext"/>.</summary>
    public interface IUnitOfWork
    {
        /// <summary>
        /// Every member is a repository property except the two save methods, so adding a table
        /// means adding a property here and a matching one in UnitOfWork.
        /// </summary>
        Repository<Appointment> Appointment { get; }
        Repository<Attachments> Attachments { get; }
        Repository<Category> Category { get; }
        Repository<CategoryColor> CategoryColor { get; }
        /// <summary>
        /// The customer table is reached under the name Client, not Customer.
        /// </summary>
        Repository<Customer> Client { get; }
        Repository<CoverImages> CoverImages { get; }
        Repository<CustomFieldTableDisplayFields> CustomFieldTableDisplayFields { get; }
        Repository<CustomFields> CustomFields { get; }
        Repository<CustomerCustomFields> CustomerCustomFields { get; }
        Repository<CustomerSurvey> CustomerSurvey { get; }
        /// <summary>
        /// The property name is plural while the entity type is singular; callers use
        /// CustomerSurveyQuestions.
        /// </summary>
        Repository<CustomerSurveyQuestion> CustomerSurveyQuestions { get; }
        Repository<CustomerSurveyTracker> CustomerSurveyTracker { get; }
        Repository<EmergencyContact> EmergencyContact { get; }
        Repository<EntityAddress> EntityAddress { get; }
        Repository<EntityAddressSpecialty> EntityAddressSpecialty { get; }
        Repository<EntityCustomFields> EntityCustomFields { get; }
        Repository<EntityLocation> EntityLocation { get; }
        Repository<EntityRequest> EntityRequest { get; }
        Repository<EntitySpecialty> EntitySpecialty { get; }
        Repository<InOutBound> InOutBound { get; }
        Repository<Location> Location { get; }
        Repository<Materials> Materials { get; }
        Repository<Notes> Notes { get; }
        Repository<Notification> Notification { get; }
        Repository<OTPValidation> OTPValidation { get; }
        Repository<Organization> Organization { get; }
        Repository<Role> Role { get; }
        Repository<RoleAccess> RoleAccess { get; }
        Repository<SPLinkedEntityAddress> SPLinkedEntityAddress { get; }
        Repository<SPLinkedEntityAddressSpecialty> SPLinkedEntityAddressSpecialty { get; }
        Repository<Settings> Settings { get; }
        Repository<Specialty> Specialty { get; }
        Repository<Survey> Survey { get; }
        Repository<SurveyQuestion> SurveyQuestion { get; }
        Repository<SurveySettings> SurveySettings { get; }
        Repository<TokenBlacklist> TokenBlacklist { get; }
        Repository<Trail> Trail { get; }
        Repository<User> User { get; }
        Repository<UserEntity> UserEntity { get; }
        Repository<UserRefreshToken> UserRefreshToken { get; }
        Repository<UserSocialLinks> UserSocialLinks { get; }
        Repository<UserTwoFactorAuth> UserTwoFactorAuth { get; }
        Repository<Visits> Visits { get; }
        Repository<Tenant> Tenant { get; }

        /// <summary>
        /// Both save methods return true whenever the save completes, including when no row
        /// changed, because the context reports a count of written entries that is zero or more. A
        /// failed save surfaces as the exception the context throws, not as false.
        /// </summary>
        Task<bool> SaveChangesAsync();
        bool SaveChanges();
    }

    /// <summary>
    /// Holds only the context, so its lifetime, and that of every change it tracks, follows the
    /// ApplicationDbContext it was given.
    /// </summary>
    public class UnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// Every repository property passes this same instance, which is what ties staged changes
        /// from different tables into one save.
        /// </summary>
        private readonly ApplicationDbContext _context;

        public UnitOfWork(ApplicationDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// A fresh Repository per read is cheap, since its constructor only asks the context for
        /// the matching set. Keeping one in a local variable and reading the property again give
        /// the same table and the same tracked entities.
        /// </summary>
        public Repository<Appointment> Appointment => new(_context);
        public Repository<Attachments> Attachments => new(_context);
        public Repository<Category> Category => new(_context);
        public Repository<CategoryColor> CategoryColor => new(_context);
        public Repository<Customer> Client => new(_context);
        public Repository<CoverImages> CoverImages => new(_context);
        public Repository<CustomFieldTableDisplayFields> CustomFieldTableDisplayFields => new(_context);
        public Repository<CustomFields> CustomFields => new(_context);
        public Repository<CustomerCustomFields> CustomerCustomFields => new(_context);
        public Repository<CustomerSurvey> CustomerSurvey => new(_context);
        public Repository<CustomerSurveyQuestion> CustomerSurveyQuestions => new(_context);
        public Repository<CustomerSurveyTracker> CustomerSurveyTracker => new(_context);
        public Repository<EmergencyContact> EmergencyContact => new(_context);
        public Repository<EntityAddress> EntityAddress => new(_context);
        public Repository<EntityAddressSpecialty> EntityAddressSpecialty => new(_context);
        public Repository<EntityCustomFields> EntityCustomFields => new(_context);
        public Repository<EntityLocation> EntityLocation => new(_context);
        public Repository<EntityRequest> EntityRequest => new(_context);
        public Repository<EntitySpecialty> EntitySpecialty => new(_context);
        public Repository<InOutBound> InOutBound => new(_context);
        public Repository<Location> Location => new(_context);
        public Repository<Materials> Materials => new(_context);
        public Repository<Notes> Notes => new(_context);
        public Repository<Notification> Notification => new(_context);
        public Repository<OTPValidation> OTPValidation => new(_context);
        public Repository<Organization> Organization => new(_context);
        public Repository<Role> Role => new(_context);
        public Repository<RoleAccess> RoleAccess => new(_context);
        public Repository<SPLinkedEntityAddress> SPLinkedEntityAddress => new(_context);
        public Repository<SPLinkedEntityAddressSpecialty> SPLinkedEntityAddressSpecialty => new(_context);
        public Repository<Settings> Settings => new(_context);
        public Repository<Specialty> Specialty => new(_context);
        public Repository<Survey> Survey => new(_context);
        public Repository<SurveyQuestion> SurveyQuestion => new(_context);
        public Repository<SurveySettings> SurveySettings => new(_context);
        public Repository<TokenBlacklist> TokenBlacklist => new(_context);
        public Repository<Trail> Trail => new(_context);
        public Repository<User> User => new(_context);
        public Repository<UserEntity> UserEntity => new(_context);
        public Repository<UserRefreshToken> UserRefreshToken => new(_context);
        public Repository<UserSocialLinks> UserSocialLinks => new(_context);
        public Repository<UserTwoFactorAuth> UserTwoFactorAuth => new(_context);
        public Repository<Visits> Visits => new(_context);
        public Repository<Tenant> Tenant => new(_context);

        /// <summary>
        /// Awaits the context's save of every change staged across all repositories; a call with
        /// nothing staged writes nothing and still returns true.
        /// </summary>
        public async Task<bool> SaveChangesAsync()
        {
            return await _context.SaveChangesAsync() >= 0;
        }

        /// <summary>
        /// Blocking twin of SaveChangesAsync with the same true-on-completion result; it holds the
        /// calling thread until the database answers.
        /// </summary>
        public bool SaveChanges()
        {
            return _context.SaveChanges() >= 0;
        }
    }
}
