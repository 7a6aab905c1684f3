/*
 * Gathers the fixed values the data layer and controllers share. These are role names, numeric
 * codes for statuses, types and kinds, response codes and texts, error messages, allowed file
 * extensions, the list of role access areas, and one helper that reshapes Identity errors. Several
 * enums give a second name to an existing value, so two names store the same integer and cannot be
 * told apart once saved. Changing a number here changes how integers that are already stored are
 * read.
 */
using Microsoft.AspNetCore.Identity;

namespace Data.Utility
{
    /// <summary>
    /// The constants, enums and small helpers the data layer and the controllers share.
    /// </summary>
    public static partial class Constants
    {
        /// <summary>
        /// Role names, matched as exact strings.
        /// </summary>
        public static class RolesConstant
        {
            public const string AdminRole = "Admin";
            public const string EntityRole = "Entity";
            public const string SuperAdminRole = "SuperAdmin";
        }

        public static class ColorConstant
        {
            /// <summary>
            /// A colour in #RRGGBB hex form.
            /// </summary>
            public const string AdminColor = "#6F6AF8";
        }

        // User.Status: 1-Active, 2-Inactive; the network listings and checks leave out 5 as deleted (EntityService.4, CategoryService).
        public enum UserStatus
        {
            All = 0,
            Active = 1,
            InActive = 2,
            Pending = 3,
            Invited = 4,
            Deleted = 5,
            InvitationExpired = 6,
            Onboarded = 7,
            AllOnboarded = 8
        }

        // Soft-delete state of Location, Category and Specialty (the context filters out Status 2).
        public static class State
        {
            /// <summary>
            /// Unlike UserStatus, where 2 is InActive, 2 here marks a deleted row.
            /// </summary>
            public const int Active = 1;
            public const int Deleted = 2;
        }

        public enum EntityTypes
        {
            /// <summary>
            /// Insurance and OrgnizationSP equal 2 and Individual equals 1, so only two distinct
            /// values exist; a switch cannot list an alias and its original as separate cases.
            /// </summary>
            ServiceProvider = 1,
            Entity = 2,
            // The dashboard counts entities under this name.
            Insurance = Entity,
            Individual = ServiceProvider,
            OrgnizationSP = Entity
        }

        /// <summary>
        /// Same numbers as EntityTypes, 1 and 2, but a separate type, so moving a value between
        /// them needs a cast.
        /// </summary>
        public enum EntityType
        {
            ServiceProvider = 1,
            Entity = 2,
            // A service provider linked to an entity (UserEntity.EntityLinkId).
            Employee = ServiceProvider
        }

        /// <summary>
        /// Its only member equals 1, taken from EntityType.ServiceProvider.
        /// </summary>
        public enum UserType
        {
            // The user entity of a service provider that an entity assigns referrals to.
            Tenant = EntityType.ServiceProvider
        }

        public enum EntitySortVal
        {
            Name = 1,
            Distance = 2
        }

        public enum BoundType
        {
            InBound = 1,
            OutBound = 2
        }

        public enum BoundStatus
        {
            Accepted = 1,
            Rejected = 2,
            Pending = 3,
            Cancelled = 4,
            Requested = 5,
            Contacted = 6,
            NonResponsive = 7,
            Booked = 8,
            NotBooked = 9,
            ServiceCompleted = 10,
            NotCompleted = 11,
            Expired = 12,
            PendingConnection = 13,
            Connected = 14,
            NotConnected = 15,
            Escalated = 16,
            Assigned = 17,
            Declined = 18,
            Failed = 19
        }

        /// <summary>
        /// EntityLocation equals 4 and SpLocation equals 3, so those numbers each carry two names.
        /// </summary>
        public enum EntityRequestType
        {
            All = 0,
            Location = 1,
            Category = 2,
            Individual = 3,
            Entity = 4,
            Speciality = 5,
            // Requests for a new entity or service provider with its location are kept as Entity and Individual requests.
            EntityLocation = Entity,
            SpLocation = Individual
        }

        public enum EntityRequestStatus
        {
            All = 0,
            Pending = 1,
            Accepted = 2,
            Rejected = 3,
            Cancelled = 4,
            Completed = 5,
            AddedTo = 6
        }

        public enum ReferralPathTypes
        {
            Single = 0,
            Defined = 1,
            Multiple = 2
        }

        public enum ReferalStatus
        {
            Referred = 1,
            Booked = 2,
            Visited = 3
        }

        /// <summary>
        /// TrailService.Get casts these to int before filtering, so asking for Customer or Refer
        /// matches the same rows, both 1.
        /// </summary>
        public enum TrailTypes
        {
            Refer = 1,
            Booking = 2,
            Visit = 3,
            CProfile = 4,
            // "Customer Referred": the refer step of the referral path.
            Customer = Refer,
            Referral = 6
        }

        /// <summary>
        /// Differs from TrailTypes by one letter, and 1 here means Notification rather than Refer.
        /// </summary>
        public enum TrailType
        {
            Notification = 1,
            Action = 2
        }

        public enum TrailStatus
        {
            Pending = 1,
            SendNoteToCustomer = 2
        }

        /// <summary>
        /// Shares 1 and 2 with NoteTypeEnum and adds Location 3 and Category 4.
        /// </summary>
        public enum NoteType
        {
            Public = 1,
            Private = 2,
            Location = 3,
            Category = 4
        }

        /// <summary>
        /// Entity equals 1, so it is stored as a public note.
        /// </summary>
        public enum NoteTypeEnum
        {
            Public = 1,
            Private = 2,
            // Notes copied onto a new entity from its request are listed with its public notes.
            Entity = Public
        }

        /// <summary>
        /// SurveyType and SurveyTypes both use 1 and 2 under different names; values convert
        /// between them only by cast.
        /// </summary>
        public enum SurveyType
        {
            RMTSurvey = 1,
            ServiceProviderSurvey = 2
        }

        public enum SurveyTypes
        {
            Feedback = 1,
            ServiceProvider = 2
        }

        public enum TwoFactorAuthenticationTypes
        {
            Email = 1,
            Phone = 2
        }

        /// <summary>
        /// Differs from UserType above by one letter and numbers its own members 1 to 4.
        /// </summary>
        public enum UserTypes
        {
            Admin = 1,
            StandardEntity = 2,
            AdminUser = 3,
            User = 4
        }

        // User.SuperAdminApprovalStatus: 0-Pending, 1-Approved, 2-Declined
        public enum SuperAdminApprovalStatus
        {
            NotApproved = 0,
            Approved = 1,
            Declined = 2
        }

        public enum SearchStates
        {
            City = 1,
            State = 2,
            County = 3
        }

        public enum Gender
        {
            Male = 1,
            Female = 2,
            Other = 3
        }

        public enum LeadSourceBreakdown
        {
            WebForm = 1,
            Phone = 2,
            Email = 3,
            Referral = 4,
            WalkIn = 5,
            Other = 6
        }

        /// <summary>
        /// ResponseCodes, ResponseCode and HttpStatusCode hold the same 200 and 400 as enum, int
        /// constants and enum. An enum value needs a cast to int before it can go into
        /// ResponseType.StatusCode.
        /// </summary>
        public enum ResponseCodes
        {
            Success = 200,
            FailureBadRequest = 400
        }

        public static class ResponseCode
        {
            public const int SUCCESS = 200;
            public const int BAD_REQUEST = 400;
        }

        public enum HttpStatusCode
        {
            Ok = 200,
            BadRequest = 400
        }

        public static class ResponseText
        {
            public const string DeletedSuccessfully = "Deleted successfully";
            public const string LoginSuccessfully = "Login successfully";
            public const string LogoutSuccessfully = "Logout successfully";
            public const string MarkAllAsReadSuccessfully = "All notifications marked as read";
            public const string RegisterFailed = "Registration failed";
            public const string UpdatedSuccessfully = "Updated successfully";
        }

        public static class ExceptionErrors
        {
            public const string AddingDataHasBeenFailed = "Adding data has been failed";
            public const string CategoryNotFound = "Category not found";
            public const string CustomerIsRequired = "Customer is required";
            public const string DataNotFound = "Data not found";
            public const string DeleteFailed = "Delete failed";
            public const string DeletingDataHasBeenFailed = "Deleting data has been failed";
            public const string EmailNotExists = "Email does not exist";
            public const string EmailOrPasswordIsIncorrect = "Email or password is incorrect";
            public const string EntityIsNotAdded = "Entity is not added";
            public const string FileNotFound = "File not found";
            public const string FileShouldBeSelectedAtLatestOne = "At least one file should be selected";
            public const string GenderInvalid = "Gender is invalid";
            public const string InvalidEntityType = "Invalid entity type";
            public const string InvalidInputData = "Invalid input data";
            public const string InvalidOTP = "Invalid OTP";
            public const string InvalidRole = "Invalid role";
            public const string InvitationIsNotAccepted = "Invitation is not accepted";
            public const string PhotoIsRequired = "Photo is required";
            public const string ProfileUpdateFailed = "Profile update failed";
            public const string RequestNotFound = "Request not found";
            public const string ResetPasswordFailed = "Reset password failed";
            public const string ResetPasswordTokenInValid = "Reset password token is invalid";
            public const string RoleAlreadyExist = "Role already exists";
            public const string SomethingGoesWrong = "Something went wrong";
            public const string SpecialtyAtLatestOne = "At least one specialty is required";
            public const string SpecialtyNotFound = "Specialty not found";
            public const string TeamIsNotAdded = "Team member is not added";
            public const string TokenInValid = "Token is invalid";
            public const string Unauthorized = "Unauthorized";
            public const string UpdatingDataHasBeenFailed = "Updating data has been failed";
            public const string UserNotFound = "User not found";
        }

        public static class AllowedFileExtensions
        {
            /// <summary>
            /// Entries are lower case with a leading dot, so a comparison matches mixed-case
            /// extensions only if it ignores case.
            /// </summary>
            public static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".svg" };
            public static readonly string[] OfficeExtensions = { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx" };
            public static readonly string[] OtherExtensions = { ".txt", ".csv", ".zip" };
        }

        /// <summary>
        /// The only class here meant for instances: one access area with its Id and display name.
        /// </summary>
        public class RoleAccessItem
        {
            public int Id { get; set; }
            public string Name { get; set; } = string.Empty;
        }

        public static class RoleAccesses
        {
            /// <summary>
            /// Ids 1 to 12 in menu order. readonly fixes only the reference; the list and its items
            /// can still be changed.
            /// </summary>
            public static readonly List<RoleAccessItem> RoleAccessList = new()
            {
                new() { Id = 1, Name = "Dashboard" },
                new() { Id = 2, Name = "Customers" },
                new() { Id = 3, Name = "Referrals" },
                new() { Id = 4, Name = "My Network" },
                new() { Id = 5, Name = "Categories" },
                new() { Id = 6, Name = "Sent Requests" },
                new() { Id = 7, Name = "Service Locations" },
                new() { Id = 8, Name = "Team" },
                new() { Id = 9, Name = "Roles" },
                new() { Id = 10, Name = "Reports" },
                new() { Id = 11, Name = "Surveys" },
                new() { Id = 12, Name = "Settings" }
            };
        }

        public static class CustomValidationModelBinding
        {
            /// <summary>Turns Identity's errors into the { field: [messages] } shape of model-state errors.</summary>
            public static Dictionary<string, string[]> IdentityValidationModelBinding(IdentityResult result)
            {
                // Errors sharing a Code merge under one key: two "PasswordTooShort" errors give
                // one entry with two messages, and no errors give an empty dictionary.
                return result.Errors
                    .GroupBy(e => e.Code)
                    .ToDictionary(g => g.Key, g => g.Select(e => e.Description).ToArray());
            }
        }
    }
}
