/*
 * Creates customer referrals as InOutBound rows and carries them through their statuses, reports
 * on them, and sends follow-up survey emails once service is completed. Add writes every row of
 * one referral under a new shared GroupId, with each row's first status chosen by
 * GetStatusOnReferralPathType. ChangeStatus, ReferralProceed and the timed 24-hour and 72-hour
 * methods then move rows between PendingConnection, Pending, Accepted, Escalated, Cancelled and
 * the failure statuses, and the private helpers promote or cancel the other rows of the same
 * group. The Customer.IsReferred flag is set when a referral is made and cleared on failure or
 * escalation, and Add refuses a customer whose flag is set. All reads and writes go through the
 * inherited UnitOfWork and are saved with SaveChangesAsync, except CheckAndSendReminders, which
 * resolves its own unit of work from a new scope.
 */
using AutoMapper;
using Data.Services.Contract;
using static Data.Utility.Constants;
using Data.Utility.EnumModels;
using Data.Utility.Helpers;
using Data.Services.BaseServices;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Models;
using Models.DB;
using Models.DB.CategoriesSpecialty;
using Models.DB.Clients;
using Models.DB.Customers;
using Models.DB.Surveys;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.Clients;
using Models.Dto.CustomFields;
using Models.Dto.User;
using Models.Utility.Constants;
using Models.VM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;

namespace Data.Services.Implementation
{
    /// <summary>
    /// UnitOfWork and Mapper are used here without being declared, so they come from BaseService.
    /// Nearly every method works on InOutBound rows that are linked by GroupId.
    /// </summary>
    public class ReferService : BaseService, IReferService
    {
        private readonly ITrailService _trailService;
        private readonly ICustomerService _customerService;
        private readonly IConfiguration _configuration;
        private readonly IHostEnvironment _hostEnvironment;
        private readonly IEmailService _emailService;
        /// <summary>
        /// Used only by CheckAndSendReminders, which queues reminder emails through it instead of
        /// sending them inline.
        /// </summary>
        private readonly IBackgroundJobClient _backgroundJobClient;
        private readonly ISurveyService _surveyService;
        /// <summary>
        /// Lets CheckAndSendReminders open a DI scope and resolve a separate IUnitOfWork for the
        /// tracker updates.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly ITableConfigurationService _tableConfigurationService;
        /// <summary>
        /// Supplies the timezone, date format and time format for the listing methods, and these
        /// replace whatever timezone the caller passes in.
        /// </summary>
        private readonly IJwtService _jwtService;
        public ReferService(
            ITrailService trailService,
            ICustomerService customerService,
            IConfiguration configuration,
            IHostEnvironment hostEnvironment,
            IEmailService emailService,
            IBackgroundJobClient backgroundJobClient,
            ISurveyService surveyService,
            IServiceProvider serviceProvider,
            ITableConfigurationService tableConfigurationService,
            IJwtService jwtService
        )
        {
            _trailService = trailService;
            _customerService = customerService;
            _configuration = configuration;
            _hostEnvironment = hostEnvironment;
            _emailService = emailService;
            _backgroundJobClient = backgroundJobClient;
            _surveyService = surveyService;
            _serviceProvider = serviceProvider;
            _tableConfigurationService = tableConfigurationService;
            _jwtService = jwtService;
        }
        /// <summary>
        /// Returns a tuple of (saved flag, new group id, whether a representative row was chosen,
        /// that row's Id). referralId stays 0 when no row was chosen. A request can hold entities,
        /// entities with service providers and an admin id, and the rows for all of them share one
        /// GroupId.
        /// </summary>
        public async Task<(bool, Guid, bool, long)> Add(CustomerReferVM vm, string userId, string createdBy, Guid tenantId)
        {
            // The customer is read through UnitOfWork.Client, and all later changes to its
            // IsReferred flag go into the same unit of work as the new rows.
            Customer customer = await UnitOfWork.Client.Get(x => x.Id == vm.CustomerId);

            if (customer == null)
            {
                throw new Exception("Customer is not exist");
            }

            // This guard stops a second referral while one is active. ChangeStatus and
            // ExpiredReferralRequestExceed72Hours clear the flag again on failure or escalation.
            if (customer.IsReferred)
            {
                throw new Exception("Customer is already referred");
            }

            // creating referral group id
            Guid groupId = Guid.NewGuid();

            // Becomes true as soon as a trail entry has been added. The final block calls
            // SaveChangesAsync only while this is still false.
            bool isSaved = false;

            long referralId = 0;

            // Holds the row whose Id is returned. Rows that match later overwrite it, so the last
            // matching row wins. For example, with two entities that each have one provider, the
            // second entity's row is kept.
            InOutBound? singleReferralData = null;

            // checking multiple entities has or not
            if (vm.EntitiesIdAddress?.Any() == true)
            {
                // checking for multiple entities exist or not
                bool isMultipleEntities = vm.EntitiesIdAddress.Count() > 1;

                // traversing accordingly
                foreach ((CustomerReferEntityAddressDto val, int i) in vm.EntitiesIdAddress.Select((val, i) => (val, i)))
                {
                    // checking for multiple service provider exist or not
                    if (val.ServiceProviders?.Any() == true)
                    {
                        // checking for multiple entities exist or not
                        bool isMultipleServiceProviders = val.ServiceProviders.Count() > 1;

                        // traversing accordingly
                        foreach ((CustomerReferServiceProviderAddressDto value, int index) in val.ServiceProviders.Select((val, i) => (val, i)))
                        {
                            // getting the status according to the custom conditions
                            int status = GetStatusOnReferralPathType(isMultipleServiceProviders, vm.PathType, index);

                            // creating referral data
                            InOutBound entity = new()
                            {
                                CustomerId = vm.CustomerId,
                                ReferById = userId,
                                ReferToId = value.Id,
                                ReferToAddressId = value.AddressId,
                                CustomerNotes = vm.CustomerNotes,
                                Notes = vm.Notes,
                                GroupId = groupId,
                                Status = status,
                                CreatedById = createdBy,
                                ParentEntityId = val.Id,
                                TenantId = tenantId,
                                PathOrder = value.PathOrder,
                                PathType = vm.PathType
                            };

                            // adding data
                            UnitOfWork.InOutBound.Add(entity);

                            // checking and setting
                            if (!isMultipleServiceProviders || (vm.PathType == 1 && index == 0))
                            {
                                // A row is chosen when its entity has exactly one provider, or
                                // when PathType is 1 and it is the first provider. With PathType 1
                                // and three providers, only index 0 is kept for that entity.
                                singleReferralData = entity;
                            }
                        }

                        // When an entity has providers, only provider rows are written, each with
                        // ParentEntityId set to the entity Id. The entity gets no row of its own.
                        // Reinitiate depends on this when it rebuilds the request by grouping on
                        // ParentEntityId.
                        continue;
                    }

                    // getting the status according to the custom conditions
                    int status2 = GetStatusOnReferralPathType(isMultipleEntities, vm.PathType, i);

                    // creating referral data
                    InOutBound entity2 = new()
                    {
                        CustomerId = vm.CustomerId,
                        ReferById = userId,
                        ReferToId = val.Id,
                        ReferToAddressId = val.AddressId,
                        CustomerNotes = vm.CustomerNotes,
                        Notes = vm.Notes,
                        GroupId = groupId,
                        Status = status2,
                        CreatedById = createdBy,
                        TenantId = tenantId,
                        PathOrder = val.PathOrder,
                        PathType = vm.PathType
                    };

                    // adding data into db
                    UnitOfWork.InOutBound.Add(entity2);

                    // checking and setting
                    if (!isMultipleEntities || (vm.PathType == 1 && i == 0))
                    {
                        // The same choice is made at entity level. A lone entity is always kept.
                        // With several entities, a row is kept only when PathType is 1 and it sits
                        // at index 0. Otherwise no row is chosen, so no trail is written and the
                        // final save block runs.
                        singleReferralData = entity2;
                    }
                }

                // checking for set singal referral data or not
                if (singleReferralData is not null)
                {
                    // getting single entity details
                    UserEntity userEntity = await UnitOfWork.UserEntity.GetQueryable(x => x.EntityId.Equals(singleReferralData.ReferToId)).Include(x => x.Entity).FirstOrDefaultAsync();

                    // exporting refer to name
                    string referToName = userEntity?.Entity?.FirstName + " " + (userEntity?.Entity?.LastName ?? String.Empty);

                    // exporting customer name
                    string customerName = customer?.FirstName + " " + (customer?.LastName ?? String.Empty);

                    // changing customer referal status
                    if (customer is not null)
                    {
                        // The flag is set only in this branch and in the admin and final branches,
                        // all within the same unit of work as the new rows.
                        customer.IsReferred = true;
                    }

                    // exporting refer by details
                    User? user = await UnitOfWork.User.Get(x => x.Id.Equals(userId));

                    // exporting refer by name
                    string referById = user?.FirstName + " " + (user?.LastName ?? String.Empty);

                    // A name part that is missing leaves a lone space. For example, a recipient
                    // with no UserEntity gives referToName " ".
                    string comments = $"{customerName} has been referred by {referById} to the network '{referToName}'";

                    Trail trail = new()
                    {
                        Title = "Customer Referred",
                        CustomerId = vm.CustomerId,
                        ReferById = userId,
                        ReferToId = userEntity?.EntityId,
                        Type = (int)TrailTypes.Customer,
                        Comments = comments,
                        Notes = vm.Notes,
                        Status = (int)TrailStatus.Pending
                    };

                    // The trail entry goes through the trail service. Setting isSaved right after
                    // it makes the method skip its own SaveChangesAsync call further down.
                    await _trailService.Add(trail);

                    isSaved = true;
                }
            }

            // Only the first AdminId element is used. The literal strings "null" and "undefined"
            // in that slot are treated as no admin, so no admin row is written.
            if (vm.AdminId?.Any() == true && vm.AdminId != null && !vm.AdminId[0].Equals("null") && !vm.AdminId[0].Equals("undefined"))
            {
                // The admin row gets the same GroupId as the other rows, status Pending, and no
                // address, parent or PathOrder. Reinitiate later finds it by matching ReferToId
                // against the admin id.
                InOutBound referToAdmin = new()
                {
                    CustomerId = vm.CustomerId,
                    ReferById = userId,
                    ReferToId = vm.AdminId[0],
                    CustomerNotes = vm.CustomerNotes,
                    Notes = vm.Notes,
                    GroupId = groupId,
                    Status = (int)BoundStatus.Pending,
                    CreatedById = createdBy,
                    TenantId = tenantId
                };

                UnitOfWork.InOutBound.Add(referToAdmin);

                string referToId = vm.AdminId[0];

                // getting single entity details
                UserEntity userEntity = await UnitOfWork.UserEntity.GetQueryable(x => x.EntityId.Equals(referToId)).Include(x => x.Entity).FirstOrDefaultAsync();

                // exporting refer to name
                string referToName = userEntity?.Entity?.FirstName + " " + (userEntity?.Entity?.LastName ?? String.Empty);

                // exporting refer by details
                User? user = await UnitOfWork.User.Get(x => x.Id.Equals(userId));

                // exporting refer by name
                string referById = user?.FirstName + " " + (user?.LastName ?? String.Empty);

                // exporting customer name
                string customerName = customer?.FirstName + " " + (customer?.LastName ?? String.Empty);

                // changing customer referal status
                if (customer is not null)
                {
                    customer.IsReferred = true;
                }

                string comments = $"{customerName} has been referred by {referById} to the network '{referToName}'";

                Trail trail = new()
                {
                    Title = "Customer Referred",
                    CustomerId = vm.CustomerId,
                    ReferById = userId,
                    ReferToId = vm.AdminId[0],
                    Type = (int)TrailTypes.Customer,
                    Comments = comments,
                    Notes = vm.Notes,
                    Status = (int)TrailStatus.Pending
                };

                await _trailService.Add(trail);

                isSaved = true;

                // The admin row replaces any row chosen above, so when an admin is present the
                // returned Id is always the admin row's.
                singleReferralData = referToAdmin;
            }

            // This runs only when no trail was added. That happens for an empty request, or for
            // several entities whose PathType is not 1. The customer is still marked as referred,
            // and the rows are saved here.
            if (!isSaved)
            {
                if (customer is not null)
                {
                    customer.IsReferred = true;
                }

                isSaved = await UnitOfWork.SaveChangesAsync();
            }

            if (singleReferralData is not null)
            {
                referralId = singleReferralData.Id;
            }

            // The third item tells the caller whether referralId is meaningful. It is false
            // exactly when referralId is still 0.
            return (isSaved, groupId, (singleReferralData is not null), referralId);
        }

        /// <summary>
        /// Rebuilds a CustomerReferVM from the rows stored under one group, which gives the same
        /// shape that Add accepts. It returns null when the group has no rows. Notes, customer
        /// notes and path type are taken from the first row.
        /// </summary>
        public async Task<CustomerReferVM> Reinitiate(Guid groupId, string adminId)
        {
            // getting referral data
            List<InOutBound> referralData = await UnitOfWork.InOutBound.GetAll(x => x.GroupId.Equals(groupId));

            // checking
            if (!referralData.Any())
            {
                return null;
            }

            // getting customer id
            Guid customerId = referralData.Select(x => x.CustomerId).FirstOrDefault();

            string customerNotes = referralData.Select(x => x.CustomerNotes).FirstOrDefault();
            string note = referralData.Select(x => x.Notes).FirstOrDefault();
            int pathType = referralData.Select(x => x.PathType).FirstOrDefault();

            // returning data when refer to admin
            CustomerReferVM vm = new()
            {
                CustomerId = customerId,
                CustomerNotes = customerNotes,
                Notes = note,
                PathType = pathType
            };

            // If any row of the group was sent to this admin, the result names only the admin and
            // leaves EntitiesIdAddress unset, even if the group also holds entity rows.
            if (referralData.Any(x => x.ReferToId.Equals(adminId)))
            {
                vm.AdminId = [adminId];
            }
            else
            {
                // checking for entities
                List<CustomerReferEntityAddressDto> entities = [];

                // getting referral based on group by parent id
                foreach (IGrouping<string, InOutBound> grp in referralData.GroupBy(x => x.ParentEntityId))
                {
                    // null referby = main referby
                    if (grp.Key is not null)
                    {
                        // getting entity details
                        InOutBound[] serviceProviders = grp.Select(x => x).ToArray();

                        // creating return dto
                        CustomerReferEntityAddressDto entity = new();

                        // Rows that share a non-null ParentEntityId were written by Add as the
                        // service providers of one entity. Each such group becomes one entity DTO,
                        // and only its ServiceProviders array is filled here.
                        List<CustomerReferServiceProviderAddressDto> serviceProvidersList = [];

                        // checking for service providers exist or not
                        if (serviceProviders.Any())
                        {
                            // setting service provider to dto
                            foreach (InOutBound serviceProvider in serviceProviders)
                            {
                                CustomerReferServiceProviderAddressDto serviceProviderDto = new()
                                {
                                    AddressId = serviceProvider.ReferToAddressId,
                                    Id = serviceProvider.ReferToId,
                                    PathOrder = serviceProvider.PathOrder
                                };

                                serviceProvidersList.Add(serviceProviderDto);
                            }

                            // adding service providers to parent entity of dto
                            entity.ServiceProviders = serviceProvidersList.ToArray();
                        }

                        entities.Add(entity);
                    }
                    else
                    {
                        // Rows with a null ParentEntityId were direct entity referrals, and each
                        // one becomes its own entity DTO with its address and PathOrder.
                        InOutBound[] entityValue = grp.Select(x => x).ToArray();

                        // checking
                        if (entityValue is not null && entityValue.Any())
                        {
                            foreach (InOutBound val in entityValue)
                            {
                                CustomerReferEntityAddressDto entity = new()
                                {
                                    AddressId = val.ReferToAddressId,
                                    Id = val.ReferToId,
                                    PathOrder = val.PathOrder
                                };

                                entities.Add(entity);
                            }
                        }
                    }

                }

                // Entities come out in the order in which GroupBy first meets each ParentEntityId
                // value in the loaded rows.
                vm.EntitiesIdAddress = entities.ToArray();
            }

            return vm;
        }

        /// <summary>
        /// Marks every row of the group with IsReinitiate and saves. An unknown group does nothing
        /// and saves nothing.
        /// </summary>
        public async Task MarkDoneReinitiated(Guid groupId)
        {
            // getting referral data
            List<InOutBound> referralData = await UnitOfWork.InOutBound.GetAll(x => x.GroupId.Equals(groupId));

            // checking
            if (!referralData.Any())
            {
                return;
            }

            foreach (InOutBound data in referralData)
            {
                data.IsReinitiate = true;
            }

            await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Only rows sent to userId count, and PendingConnection and Cancelled rows are left out.
        /// With both dates null, all dates pass. With both set, the range includes both ends. With
        /// only one set, the comparison against the null bound is never true, so no rows pass. Each
        /// Count below runs as its own query on this filter.
        /// </summary>
        public ReferralInboundKPIsDto GetInboundKPIs(string userId, DateTime? fromDate, DateTime? toDate)
        {
            IQueryable<InOutBound> query = UnitOfWork.InOutBound.GetQueryable(x => x.Status != (int)BoundStatus.PendingConnection && x.Status != (int)BoundStatus.Cancelled && x.ReferToId.Equals(userId) && ((fromDate == null && toDate == null) || (x.Created_at >= fromDate && x.Created_at <= toDate)));
            // AcceptanceRate holds the number of Accepted rows, not a ratio.
            // ServiceCompletedPercentage is completed rows times 100 divided by the total. For
            // example, 3 completed out of 12 gives 25.0, and an empty set gives 0 without
            // dividing.
            ReferralInboundKPIsDto dto = new()
            {
                TotalCount = query.Count(),
                PendingReferrals = query.Count(x => x.Status == (int)BoundStatus.Pending),
                AcceptanceRate = query.Count(x => x.Status == (int)BoundStatus.Accepted),
                EscalatedReferrals = query.Count(x => x.Status == (int)BoundStatus.Escalated),
                ServiceCompleted = query.Count(x => x.Status == (int)BoundStatus.ServiceCompleted),
                ServiceCompletedPercentage = query.Any() ? query.Count(x => x.Status == (int)BoundStatus.ServiceCompleted) * 100.0 / query.Count() : 0
            };

            return dto;
        }

        /// <summary>
        /// Lists one page of incoming referrals as table rows. On the way it escalates Pending rows
        /// older than 72 hours that appear on the page. Tenant-type users see rows assigned to
        /// their UserEntity; all other users see rows referred to them.
        /// </summary>
        public async Task<SearchPage<InboundReferralSearchFilter>> GetAllInBound(string userId, string adminId, SearchPage<InboundReferralSearchFilter> search, string timezone)
        {
            // Extracting timezone, date, and time format
            timezone = _jwtService.ExtractTimezone();
            // These formats, together with the timezone from the JWT that replaces the parameter,
            // are applied to every Date cell below.
            string dateFormat = _jwtService.ExtractDateFormat();
            string timeFormat = _jwtService.ExtractTimeFormat();

            // create a object of output result
            TableDisplayFieldsDto<InboundDto> table = new();

            // Fetching user details
            var user = (await UnitOfWork.UserEntity.Get(x => x.EntityId == userId));

            // Building base query based on user type
            IQueryable<InOutBound> baseQuery = user is not null && user.EntityType == (int)UserType.Tenant
                ? UnitOfWork.InOutBound.GetQueryable(x => (x.Status != (int)BoundStatus.PendingConnection && x.Status != (int)BoundStatus.Cancelled) && x.AssignToId.Equals(user.Id)).Include(x => x.Customer).Include(x => x.ReferBy).Include(x => x.ReferTo)
                : UnitOfWork.InOutBound.GetQueryable(x => (x.Status != (int)BoundStatus.PendingConnection && x.Status != (int)BoundStatus.Cancelled) && x.ReferToId.Equals(userId)).Include(x => x.Customer).Include(x => x.ReferBy).Include(x => x.ReferTo);

            // Fetch and append custom fields
            await _tableConfigurationService.Get<InboundDto, InOutBound>(CustomFieldsTypes.Inbound, userId, table, includeCustomFields: false);

            // When the user has no incoming rows, the table is returned with only the column setup
            // done by the table configuration service. Totals and paging flags are left untouched.
            if (!baseQuery.Any())
            {
                search.Data = table;
                return search;
            }

            // Filtering needs both a search term and a non-zero FilterBy. Matching is a
            // case-insensitive substring test on the lower-cased term.
            if (!string.IsNullOrEmpty(search.SearchTerm) && search.FilterBy != 0)
            {
                string lowerSearchTerm = search.SearchTerm.ToLower();

                switch (search.FilterBy)
                {
                    case InboundReferralSearchFilter.CustomerName:
                        // Matches when the term appears in the customer's first name, or in the
                        // last name when there is one.
                        baseQuery = baseQuery.Where(x => x.Customer != null && (x.Customer.FirstName.ToLower().Contains(lowerSearchTerm) || (x.Customer.FirstName.ToLower().Contains(lowerSearchTerm) || x.Customer.LastName != null && x.Customer.LastName.ToLower().Contains(search.SearchTerm.ToLower()))));
                        break;

                    case InboundReferralSearchFilter.ReferredBy:
                        baseQuery = baseQuery.Where(x => x.ReferBy != null && (x.ReferBy.FirstName.ToLower().Contains(lowerSearchTerm) || (x.ReferBy.LastName != null && x.ReferBy.LastName.ToLower().Contains(lowerSearchTerm))));
                        break;

                    // Despite its name, the All filter searches only CustomerNotes, so rows
                    // without notes never match.
                    case InboundReferralSearchFilter.All:
                        baseQuery = baseQuery.Where(x => x.CustomerNotes != null && (x.CustomerNotes.ToLower().Contains(search.SearchTerm.ToLower()) || x.CustomerNotes.ToLower().Contains(search.SearchTerm.ToLower())));
                        break;
                }
            }

            // CurrentPage starts at 1. For example, page 3 with PageSize 10 skips 20 rows and
            // takes 10, with the newest first.
            var nonAccepted = await baseQuery.OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync();

            // escalating referrals older than 72 hours
            InOutBound[] expiredReferrals = nonAccepted
              .Where(x => x.Status == (int)BoundStatus.Pending && x.Created_at.AddHours(72) < DateTime.UtcNow)
              .ToArray();

            // Only the rows loaded for this page are checked. A Pending row created 80 hours ago
            // becomes Escalated, while the same row on another page stays Pending until that page
            // is viewed or the 72-hour job runs.
            foreach (var referral in expiredReferrals)
            {
                referral.Status = (int)BoundStatus.Escalated;
            }

            // The save happens only when something was escalated, which avoids an empty round
            // trip.
            if (expiredReferrals.Any())
            {
                await UnitOfWork.SaveChangesAsync();
            }

            // get total count of inbound referrals
            int totalCount = baseQuery.Count();

            search.TotalCount = totalCount;
            // For example, 25 matching rows with PageSize 10 give ceil(2.5) = 3 pages, so page 3
            // has HasNext false and HasPrevious true.
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;

            List<InOutBoundDto> mappedNonAcceptedData = Mapper.Map<List<InOutBoundDto>>(nonAccepted);

            // setting assignee names
            foreach (var referral in mappedNonAcceptedData)
            {
                // This runs one query per row. AssignToId is compared with the numeric UserEntity
                // Id, and the result is an empty string when no entity is assigned.
                referral.AssignToName = UnitOfWork.UserEntity.GetQueryable(x => x.Id == referral.AssignToId)
                    .Include(x => x.Entity)
                    .Select(x => x.Entity != null ? $"{x.Entity.FirstName ?? ""} {x.Entity.LastName ?? ""}".Trim() : "")
                    .FirstOrDefault() ?? "";
            }

            // Retrieve styling details for refer-by entities
            List<string> entityIds = mappedNonAcceptedData.Select(x => x.ReferById).ToList();

            // Get entity-specialty mapping
            List<UserEntity> entityCategory = await UnitOfWork.UserEntity.GetAll(x => entityIds.Contains(x.EntityId));

            // Fetching tenant details
            var tenantDetails = UnitOfWork.User.GetQueryable(x => x.Id.Equals(adminId)).Select(x => x.Tenant).FirstOrDefault();

            // When adminId matches no user, tenant is null, and the admin name and address
            // replacements below are skipped.
            User tenant = UnitOfWork.User.GetQueryable(x => x.Id.Equals(adminId)).Include(x => x.Tenant).FirstOrDefault();

            foreach (var referral in mappedNonAcceptedData)
            {
                if (referral.ReferBy != null)
                {
                    // Handling admin referrals
                    if (tenant != null && tenant.Tenant != null && referral.ReferById.Equals(adminId))
                    {
                        referral.ReferBy.FirstName = tenant.Tenant.Name;
                        referral.ReferBy.LastName = string.Empty;
                    }

                    // If referTo is admin, set tenant address
                    if (referral.ReferToId.Equals(adminId) && tenantDetails != null)
                    {
                        // Index -1 marks the main address, the same marker
                        // GetReferByGroupIdForProceeding uses when it picks an entity's main
                        // address.
                        referral.ReferToAddress = new EntityAddressDto
                        {
                            AddressLine1 = tenantDetails.Address,
                            Latitude = tenantDetails.Latitude,
                            Longitude = tenantDetails.Longitude,
                            AddressLine2 = null,
                            Index = -1
                        };
                    }

                    // Assigning enum status
                    referral.EnumStatusModel = new EnumStatusModel((BoundStatus)referral.Status);

                    // Assigning category or admin color
                    var category = entityCategory.Where(x => x.EntityId.Equals(referral.ReferById)).Select(x => x.Category).FirstOrDefault();
                    // A sender with a category shows that category. An admin sender without one
                    // gets the fixed "Admin" label and colour. Any other sender without a category
                    // keeps whatever the mapper set.
                    if (referral.ReferBy != null)
                    {
                        if (category != null)
                        {
                            referral.ReferBy.Category = Mapper.Map<CategoryDto>(category);
                        }
                        else if (referral.ReferById.Equals(adminId))
                        {
                            referral.ReferBy.Category = new Models.Dto.CategoriesSpecialty.CategoryDto
                            {
                                Name = "Admin",
                                Color = ColorConstant.AdminColor
                            };
                        }
                    }
                }
            }

            // Rows are sorted newest first again, which matches the paging order, before they are
            // projected into table rows.
            mappedNonAcceptedData = [.. mappedNonAcceptedData.OrderByDescending(x => x.Created_at)]; 
            // Date is the creation time converted to the user's timezone and formatted as
            // "dateFormat timeFormat". Expiration is always left empty.
            table.Data = mappedNonAcceptedData.Select(x => new InboundDto()
            {
                Id = x.Id,
                CustomerId = x.CustomerId.ToString(),
                Name = x.Customer is not null ? $"{x.Customer.FirstName} {x.Customer.LastName ?? string.Empty}".Trim() : string.Empty,
                Referred_by = x.ReferBy is not null ? $"{x.ReferBy.FirstName} {x.ReferBy.LastName ?? string.Empty}".Trim() : string.Empty,
                Date = TimeZoneConverter.ConvertToTimezone(x.Created_at, timezone).ToString($"{dateFormat} {timeFormat}"),
                Note = x.Notes ?? string.Empty,
                Expiration = "",
                Status = x.Status,
                Assigned_to = x.AssignToName,
                Assigned_To_Id = x.AssignToId.ToString() ?? string.Empty
            }).ToList();
            search.Data = table;

            return search;
        }

        /// <summary>
        /// Counts rows referred to the user in every status except Accepted and PendingConnection,
        /// so Cancelled and Escalated rows are included.
        /// </summary>
        public int CountInBound(string userId)
        {
            return UnitOfWork.InOutBound.GetQueryable(x => x.ReferToId.Equals(userId)).Where(x => x.Status != (int)BoundStatus.Accepted && x.Status != (int)BoundStatus.PendingConnection).Count();
        }

        /// <summary>
        /// Unlike the inbound KPIs, only Cancelled rows are left out, so PendingConnection rows
        /// appear in TotalCount and in their own counter. The date range follows the same rule:
        /// both null means no filter, and one null bound matches nothing.
        /// </summary>
        public ReferralOutboundKPIsDto GetOutboundKPIs(string userId, DateTime? fromDate, DateTime? toDate)
        {
            IQueryable<InOutBound> query = UnitOfWork.InOutBound.GetQueryable(x => x.Status != (int)BoundStatus.Cancelled && x.ReferById.Equals(userId) && ((fromDate == null && toDate == null) || (x.Created_at >= fromDate && x.Created_at <= toDate)));
            ReferralOutboundKPIsDto dto = new()
            {
                TotalCount = query.Count(),
                PendingReferrals = query.Count(x => x.Status == (int)BoundStatus.Pending),
                PendingConnection = query.Count(x => x.Status == (int)BoundStatus.PendingConnection),
                LateAcceptance = query.Count(x => x.AcceptanceDate != null && x.AcceptanceDate > x.Created_at.AddHours(48) && x.Status == (int)BoundStatus.Accepted),
                AcceptanceRate = query.Count(x => x.Status == (int)BoundStatus.Accepted),
                EscalatedReferrals = query.Count(x => x.Status == (int)BoundStatus.Escalated),
                ServiceCompletedCount = query.Count(x => x.Status == (int)BoundStatus.ServiceCompleted),
                ServiceCompletedPercentage = query.Any() ? query.Count(x => x.Status == (int)BoundStatus.ServiceCompleted) * 100.0 / query.Count() : 0
            };

            return dto;
        }

        // get all the outbound referrals
        public async Task<SearchPage<OutboundReferralSearchFilter>> GetAllOutBound(string userId, string adminId, SearchPage<OutboundReferralSearchFilter> search, string timezone, Guid? customerId)
        {
            // Extracting timezone, date, and time format
            timezone = _jwtService.ExtractTimezone();
            string dateFormat = _jwtService.ExtractDateFormat();
            string timeFormat = _jwtService.ExtractTimeFormat();

            // create a object of output result
            TableDisplayFieldsDto<OutboundDto> table = new();

            // get user referral data
            List<Customer> customer = await UnitOfWork.Client.GetAll(x => x.UserId.Equals(userId));

            // extracting clients ids
            List<Guid> clientIds = customer.Select(x => x.Id).ToList();

            // Cancelled and PendingConnection rows never appear in the outbound list, although
            // GetOutboundKPIs does count PendingConnection rows.
            int[] outboundExcludeStatuses = [(int)BoundStatus.Cancelled, (int)BoundStatus.PendingConnection];

            // get base query
            IQueryable<InOutBound> baseQuery = UnitOfWork.InOutBound
                .GetQueryable(x => !outboundExcludeStatuses.Contains(x.Status) && x.ReferById.Equals(userId))
                .Include(x => x.Customer)
                .Include(x => x.ReferBy)
                .Include(x => x.ReferTo);

            if (customerId.HasValue)
            {
                // With a customer id, only that customer's referrals from this sender remain.
                baseQuery = baseQuery.Where(x => x.CustomerId.Equals(customerId));
            }

            // get query which are not accepted
            IQueryable<InOutBound> nonAcceptedQuery = baseQuery.Where(x => clientIds.Contains(x.CustomerId));

            // Fetch and append custom fields
            await _tableConfigurationService.Get<OutboundDto, InOutBound>(CustomFieldsTypes.Outbound, userId, table);

            // get total non accepted referral count and pagination base query
            if (!baseQuery.Any())
            {
                search.Data = table;
                return search;
            }

            // checking for search term exist or not
            if (!string.IsNullOrEmpty(search.SearchTerm) && search.FilterBy != 0 && (search.FilterBy == OutboundReferralSearchFilter.CustomerName || search.FilterBy == OutboundReferralSearchFilter.ReferredTo
                || search.FilterBy == OutboundReferralSearchFilter.All))
            {
                DateTime parsedDate = DateTime.UtcNow;

                // The parsed date is passed on to ApplyFilter, and the filter cases there do not
                // read it.
                bool isDateValid = DateTime.TryParse(search.SearchTerm, out parsedDate);

                nonAcceptedQuery = await ApplyFilter(nonAcceptedQuery, search, isDateValid, parsedDate);
            }

            // get paginated data
            List<InOutBound> paginatedData = await FetchPagedData(nonAcceptedQuery, search);

            // map the entity
            List<InOutBoundDto> resultList = Mapper.Map<List<InOutBoundDto>>(paginatedData);

            // Retrieve styling details for refer-to entities
            List<string> entityIds = resultList.Select(x => x.ReferToId).ToList();

            // Get entity-specialty mapping
            List<UserEntity> entityCategory = await UnitOfWork.UserEntity.GetAll(x => entityIds.Contains(x.EntityId));

            // Fetching tenant details
            var tenantDetails = UnitOfWork.User.GetQueryable(x => x.Id.Equals(adminId)).Select(x => x.Tenant).FirstOrDefault();

            User tenant = UnitOfWork.User.GetQueryable(x => x.Id.Equals(adminId)).Include(x => x.Tenant).FirstOrDefault();

            foreach (InOutBoundDto item in resultList)
            {
                // checkign predicate collection has the name presented or not
                if (item.ReferTo is not null)
                {
                    // when item referto is admin
                    if (tenant is not null && tenant.Tenant is not null && item.ReferToId.Equals(adminId))
                    {
                        item.ReferTo.FirstName = tenant.Tenant.Name;
                        item.ReferTo.LastName = String.Empty;
                    }

                    // setting referto address when refer toid is admin
                    if (item.ReferToId.Equals(adminId) && tenantDetails is not null)
                    {
                        item.ReferToAddress = new EntityAddressDto()
                        {
                            AddressLine1 = tenantDetails.Address,
                            Latitude = tenantDetails.Latitude,
                            Longitude = tenantDetails.Longitude,
                            AddressLine2 = null,
                            Index = -1
                        };
                    }

                    // createing enum data
                    item.EnumStatusModel = new EnumStatusModel((BoundStatus)item.Status);

                    // Assigning category or admin color
                    Category? category = entityCategory.Where(x => x.EntityId.Equals(item.ReferToId)).Select(x => x.Category).FirstOrDefault();

                    // A recipient with a category shows that category. A recipient without one
                    // gets the "Admin" label only when the sender is the admin.
                    if (item.ReferTo != null)
                    {
                        if (category != null)
                        {
                            item.ReferTo.Category = Mapper.Map<CategoryDto>(category);
                        }
                        else if (item.ReferById.Equals(adminId))
                        {
                            item.ReferTo.Category = new Models.Dto.CategoriesSpecialty.CategoryDto
                            {
                                Name = "Admin",
                                Color = ColorConstant.AdminColor
                            };
                        }
                    }
                }
            }

            // The total comes from the filtered, customer-owned query, so the paging flags match
            // what FetchPagedData pages through. For example, 11 rows with PageSize 5 give 3
            // pages.
            search.TotalCount = nonAcceptedQuery.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
          
            // In the customer mode, search.Data holds a list of at most one raw InOutBoundDto, the
            // newest on the current page, and the table's column setup is not used.
            if (customerId.HasValue) { 
                var singleResult = resultList.OrderByDescending(x => x.Created_at).FirstOrDefault();
                search.Data = singleResult is null
                    ? new List<InOutBoundDto>()
                    : new List<InOutBoundDto> { singleResult };
            }else
            {
                resultList = [.. resultList.OrderByDescending(x => x.Created_at)];
                // The Status cell shows the name from EnumStatusModel, and an empty string when
                // the model is missing.
                table.Data = resultList.Select(x => new OutboundDto()
                {
                    CustomerId = x.CustomerId.ToString(),
                    Name = x.Customer is not null ? $"{x.Customer?.FirstName} {x.Customer?.LastName ?? string.Empty}".Trim() : string.Empty,
                    Referred_to = x.ReferTo is not null ? $"{x.ReferTo?.FirstName} {x.ReferTo?.LastName ?? string.Empty}".Trim() : string.Empty,
                    Date = TimeZoneConverter.ConvertToTimezone(x.Created_at, timezone).ToString($"{dateFormat} {timeFormat}"),
                    Note = x.Notes ?? string.Empty,
                    Expiration = "",
                    Status = x.EnumStatusModel is not null ? ((EnumStatusModel)x.EnumStatusModel).Name : String.Empty,
                }).ToList();
                search.Data = table;
            }

            return search;
        }

        /// <summary>
        /// Counts every row the user sent, whatever its status.
        /// </summary>
        public int CountOutBound(string userId)
        {
            return UnitOfWork.InOutBound.GetQueryable(x => x.ReferById.Equals(userId)).Count();
        }

        /// <summary>
        /// Changes one referral's status as its sender or its recipient, then runs the follow-up
        /// for that status: it frees the customer and promotes the last waiting row on failure,
        /// handles acceptance, or advances a defined path. It returns true and the referral's group
        /// id.
        /// </summary>
        public async Task<(bool, Guid)> ChangeStatus(IOBoundStatusVM vm, string userId)
        {
            // check if that status and boundtype exists
            if (vm.BoundType == (int)BoundType.OutBound)
            {
                // A sender may only cancel. Any other value, including an undefined one, is
                // rejected with InvalidInputData.
                if (!Enum.IsDefined(typeof(BoundStatus), vm.Status) || vm.Status != (int)BoundStatus.Cancelled)
                {
                    throw new Exception(ExceptionErrors.InvalidInputData);
                }
            }
            else if (vm.BoundType == (int)BoundType.InBound)
            {
                // A recipient may set any defined status except Cancelled. BoundType values other
                // than these two skip this check and rely on the IsDefined test further down.
                if (!Enum.IsDefined(typeof(BoundStatus), vm.Status) || vm.Status == (int)BoundStatus.Cancelled)
                {
                    throw new Exception(ExceptionErrors.InvalidInputData);
                }
            }

            // This is the caller's UserEntity Id, used to match AssignToId when the caller is an
            // assigned service provider and not the direct recipient. It is null when the caller
            // has no entity.
            long? entityId = UnitOfWork.UserEntity.GetQueryable(x => x.EntityId == userId).FirstOrDefault()?.Id;

            var query = UnitOfWork.InOutBound.GetQueryable(x => x.Id == vm.Id).AsQueryable();

            if (query == null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            if (vm.BoundType == (int)BoundType.OutBound)
            {
                // A sender can change only referrals it sent. Any other Id ends in DataNotFound
                // below.
                query = query.Where(x => x.ReferById.Equals(userId));
            }
            else if (vm.BoundType == (int)BoundType.InBound)
            {
                // The direct recipient is matched first. Only when that finds nothing is the row
                // matched by assignment to the caller's entity, so an assigned provider can also
                // answer.
                var queryToUserId = query.Where(x => x.ReferToId.Equals(userId));
                if (!queryToUserId.Any())
                {
                    query = query.Where(x => x.AssignToId.Equals(entityId));
                }
                else
                {
                    query = queryToUserId;
                }
            }

            InOutBound data = query.FirstOrDefault();

            if (data == null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            if (Enum.IsDefined(typeof(BoundStatus), vm.Status))
            {
                data.Status = vm.Status;
            }
            else
            {
                throw new Exception(ExceptionErrors.InvalidInputData);
            }

            // setting updated data
            data.Updated_at = DateTime.UtcNow;

            // setting customer status if referral is failed or rejected
            if (vm.Status == (int)BoundStatus.Declined || vm.Status == (int)BoundStatus.Cancelled || vm.Status == (int)BoundStatus.Rejected || vm.Status == (int)BoundStatus.NotConnected || vm.Status == (int)BoundStatus.Failed)
            {
                // On Declined, Cancelled, Rejected, NotConnected or Failed, the customer is freed
                // so that Add accepts a new referral for it.
                data.Customer.IsReferred = false;

                // Cancellation is the sender withdrawing, so no rejection notes are kept and no
                // other row of the group is promoted.
                if (vm.Status != (int)BoundStatus.Cancelled)
                {
                    data.RejectionNotes = vm.RejectionNotes;
                    // This promotes the group's last PendingConnection row to Pending, but only
                    // when exactly one such row is left.
                    await ReferralProceedToLastOne(data.GroupId);
                }
            }

            await UnitOfWork.SaveChangesAsync();

            // updating action based on Bound status
            if (vm.Status == (int)BoundStatus.Accepted)
            {
                data.AcceptanceDate = DateTime.UtcNow;
                // The customer service acts on the accepted row. AcceptanceDate is set just before
                // that call, and GetOutboundKPIs later uses it to measure late acceptance.
                await _customerService.CreateCustomerOnAcceptInBound(data, userId);

                // when multiple path            
                if (data.PathType == (int)ReferralPathTypes.Multiple)
                {
                    // cancelling the referrals to the other entities of the group when you are accepting referral
                    await ChangeReferralStatusForOtherEntities(data.GroupId, vm.Id);
                }
            }

            // On a defined path, completing a step moves the row with the next PathOrder from
            // PendingConnection to Pending.
            if (vm.Status == (int)BoundStatus.ServiceCompleted && data.PathType == (int)ReferralPathTypes.Defined)
            {
                await SendRequestToNextDefinedReferral(vm.Id, data.GroupId);
            }

            return (true, data.GroupId);
        }

        /// <summary>
        /// Assigns one of the admin's linked service providers to a referral the caller received,
        /// and records a trail entry. The result of adding the trail entry is what the method
        /// returns.
        /// </summary>
        public async Task<bool> SetAssignServiceProvider(IOBoundAssignServiceProviderVM vm, string userId, string adminId, string username)
        {
            // setting assignee to service provider 
            UserEntity entity = await UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(adminId) && x.Id.Equals((long)vm.LinkEntityId))
                .Include(x => x.Entity)
                .FirstOrDefaultAsync();

            if (entity is null)
            {
                throw new Exception("Service provider is not found");
            }

            // Only the recipient of the referral can assign it. Another user's Id leads to
            // DataNotFound.
            var query = UnitOfWork.InOutBound.GetQueryable(x => x.Id == vm.Id && x.ReferToId.Equals(userId)).AsQueryable();
            if (query is null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            InOutBound referralData = query.FirstOrDefault();

            if (referralData is null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            // AssignToId holds the UserEntity's numeric id, which is what GetAllInBound's tenant
            // branch and ChangeStatus's fallback match against.
            referralData.AssignToId = vm.LinkEntityId;
            referralData.Updated_at = DateTime.UtcNow;

            Trail data = new()
            {
                Title = "Customer referral status has changed",
                CustomerId = referralData.CustomerId,
                Notes = "",
                Comments = $"{username} has assigned the service provider {entity?.Entity?.FirstName ?? string.Empty} {entity?.Entity?.LastName ?? string.Empty} to this referral.",
                ChangedById = userId,
                Type = (int)TrailTypes.Referral,
                Status = (int)BoundStatus.Assigned
            };


            return await _trailService.Add(data);
        }

        /// <summary>
        /// Counts all rows sent by or to the entity, in any status. A bound type other than the two
        /// handled returns 0.
        /// </summary>
        public int CountIOBoundsOfEntity(string entityId, BoundType boundType)
        {
            int count = 0;

            if (boundType == BoundType.OutBound)
            {
                count = UnitOfWork.InOutBound.GetQueryable(x => x.ReferById.Equals(entityId)).Count();
            }
            else if (boundType == BoundType.InBound)
            {
                count = UnitOfWork.InOutBound.GetQueryable(x => x.ReferToId.Equals(entityId)).Count();
            }

            return count;
        }

        /// <summary>
        /// Loads the customer and recipient details that a group is ready to proceed with. Declined
        /// rows are ignored. It returns null when no rows are left, or when a group of several has
        /// no PendingConnection rows.
        /// </summary>
        public async Task<CustomerReferralDto> GetCustomerReferralsDetails(Guid groupId, string adminId)
        {
            // getting data hoping group referral data
            List<InOutBound> referralData = await UnitOfWork.InOutBound.GetQueryable(x => x.GroupId.Equals(groupId) && x.Status != (int)BoundStatus.Declined).Include(x => x.Customer).Include(x => x.ReferTo).ToListAsync();

            // checking
            if (!referralData.Any())
            {
                return null;
            }

            // getting referal data status is < after referral proceeding
            if (referralData.Count > 1)
            {
                List<InOutBound> outRangeData = referralData.Where(x => x.Status == (int)BoundStatus.PendingConnection).ToList();

                // checking
                if (outRangeData.Any())
                {
                    referralData = outRangeData;
                }
                else
                {
                    return null;
                }
            }

            // The customer and its notes are taken from the first kept row, since every row of a
            // group was written for the same customer.
            InOutBound data = referralData.First();

            // getting customer details
            Customer customer = data.Customer;

            string customerNotes = data.CustomerNotes;

            // mapping customer details
            CustomerDto customerDto = Mapper.Map<CustomerDto>(customer);

            // extracting refer to ids of user entity
            List<string> referralToIds = referralData.Select(x => x.ReferToId).ToList();

            // getting entities detail
            List<UserEntity> entities = await UnitOfWork.UserEntity
                .GetQueryable(x => referralToIds.Contains(x.EntityId))
                .Include(x => x.EntitySpecialties)
                    .ThenInclude(es => es.Specialty)
                .ToListAsync();

            // getting entity ids
            List<string> entitiesIds = entities.Select(x => x.EntityId).ToList();

            // mapping entities to dto
            List<UserEntityBasicDetails> entitiesDto = Mapper.Map<List<UserEntityBasicDetails>>(entities);

            // getting tenant
            List<string> notEntities = referralToIds.Where(x => !entitiesIds.Contains(x)).ToList();

            // These are recipients such as the admin, who have no entity record. Each is shown
            // with its tenant's name and address and is listed after the entities.
            List<User> users = await UnitOfWork.User.GetQueryable(x => notEntities.Contains(x.Id)).Include(x => x.Tenant).ToListAsync();

            foreach (User user in users)
            {
                entitiesDto.Add(new UserEntityBasicDetails()
                {
                    AddressLine1 = user?.Tenant?.Address ?? String.Empty,
                    Entity = new UserBasicDetails()
                    {
                        FirstName = user?.Tenant?.Name ?? String.Empty,
                        LastName = String.Empty,
                        Email = user?.Email
                    }
                });
            }

            return new CustomerReferralDto()
            {
                Customer = customerDto,
                ReferralUsers = entitiesDto,
                CustomerNotes = customerNotes
            };
        }

        // Send notification on 24 hours exceed when referral is not accepted
        public async Task SendFirstReferralRequestExceed24Hours(Guid groupId)
        {
            // getting data hoping group referral data
            List<InOutBound> referralData = await UnitOfWork.InOutBound.GetQueryable(x => x.GroupId.Equals(groupId)).ToListAsync();

            // checking
            if (!referralData.Any())
            {
                return;
            }

            // getting referal data status is < after referral proceeding
            if (referralData.Count > 1)
            {
                // The first row is whatever the query returns first, since no ordering is applied.
                InOutBound data = referralData.FirstOrDefault();

                if (data == null || data.Status != (int)BoundStatus.PendingConnection)
                {
                    return;
                }

                data.Status = (int)BoundStatus.Pending;

                await UnitOfWork.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Escalates one referral that is still Pending at least 72 hours after creation, and frees
        /// its customer so it can be referred again. Rows not Pending, or missing, are ignored.
        /// </summary>
        public async Task ExpiredReferralRequestExceed72Hours(long referralId)
        {
            InOutBound? data = await UnitOfWork.InOutBound.GetQueryable(x => x.Id == referralId && x.Status == (int)BoundStatus.Pending).FirstOrDefaultAsync();

            // checking
            if (data is null)
            {
                return;
            }

            // chekcing if referral exceed 72 hours
            if (data.Created_at.AddHours(72) > DateTime.UtcNow)
            {
                return;
            }

            // setting status to escalated
            data.Status = (int)BoundStatus.Escalated;

            Customer customer = await UnitOfWork.Client.Get(x => x.Id == data.CustomerId);

            // changing customer referal status
            if (customer is not null)
            {
                customer.IsReferred = false;
            }

            await UnitOfWork.SaveChangesAsync();
        }


        /// <summary>
        /// Returns null unless the referral exists and is ServiceCompleted, so the survey email in
        /// SendReferCompleteEmail is only ever built for completed referrals.
        /// </summary>
        public async Task<CustomerReferralCompletedDto> GetCustomerReferralsCompleted(long Id)
        {
            InOutBound? query = await UnitOfWork.InOutBound.GetQueryable(x => x.Id.Equals(Id) && x.Status == (int)BoundStatus.ServiceCompleted).Include(x => x.Customer).Include(x => x.ReferTo).FirstOrDefaultAsync();

            if (query is null)
            {
                return null;
            }

            // get user entity id
            long userEntityId = await UnitOfWork.UserEntity.GetQueryable(x => x.EntityId == query.ReferToId).Select(x => x.Id).FirstOrDefaultAsync();

            return new CustomerReferralCompletedDto()
            {
                CustomerId = query.CustomerId,
                CustomerName = query.Customer.FirstName + " " + query.Customer.LastName,
                CustomerEmail = query.Customer.Email,
                CustomerLanguage = (int)(query.Customer?.PreferredLanguage ?? PreferredLanguage.English),
                UserEntityId = userEntityId
            };
        }

        /// <summary>
        /// Loads one referral with sender, recipient and customer and maps it. When no row matches,
        /// the mapper receives null.
        /// </summary>
        public async Task<InOutBoundDto> Get(long id)
        {
            InOutBound dto = await UnitOfWork.InOutBound
                .GetQueryable(x => x.Id == id)
                .Include(x => x.ReferBy).Include(x => x.ReferTo).Include(x => x.Customer)
                .FirstOrDefaultAsync();

            return Mapper.Map<InOutBoundDto>(dto);
        }

        /// <summary>
        /// Builds the details shown for a group's recipients before proceeding. It returns null for
        /// an empty group, and for a multi-row group with no row still in PendingConnection.
        /// </summary>
        public async Task<List<ReferralEntityDetails>> GetReferByGroupIdForProceeding(Guid groupId)
        {
            // getting previous inout bound
            List<InOutBound> inOutBound = await UnitOfWork.InOutBound.GetAll(x => x.GroupId.Equals(groupId));

            // checking
            if (!inOutBound.Any())
            {
                return null;
            }

            // Checking for group is very first one not any in pending connection state
            if (inOutBound.Count() > 1)
            {
                if (!inOutBound.Any(x => x.Status == (int)BoundStatus.PendingConnection))
                {
                    return null;
                }
            }

            // not all entity is task in database which need to find and added details
            // extracting referby ids
            List<string> allReferTo = inOutBound.Select(x => x.ReferToId).ToList();

            // getting entities
            List<UserEntity> entities = await UnitOfWork.UserEntity.GetQueryable(x => allReferTo.Contains(x.EntityId)).Include(x => x.Entity).Include(x => x.EntityAddresses).Include(x => x.Materials).Include(x => x.EntitySpecialties).Include(x => x.Category).ToListAsync();

            // getting entity ids
            List<long> userEntityId = entities.Select(x => x.Id).ToList();
            List<string> entityId = entities.Select(x => x.EntityId).ToList();

            // getting entities
            List<string> notEntities = allReferTo.Where(x => !entityId.Contains(x)).ToList();

            // Recipients with no UserEntity, such as the admin, are loaded as users with their
            // tenant. Their detail rows use tenant contact data and zero or empty placeholders for
            // entity-only fields.
            List<User> users = await UnitOfWork.User.GetQueryable(x => notEntities.Contains(x.Id)).Include(x => x.Tenant).ToListAsync();

            List<ReferralEntityDetails> dto = [];

            // setting entities
            foreach (UserEntity entity in entities)
            {
                // mapping
                ReferralEntityDetails referralDto = Mapper.Map<ReferralEntityDetails>(entity);

                // getting main address
                EntityAddress? mainAddress = entity.EntityAddresses?.Where(x => x.Index == -1).FirstOrDefault();

                // checking
                if (mainAddress is not null)
                {
                    // setting address
                    referralDto.AddressLine1 = mainAddress.AddressLine1;
                    referralDto.AddressLine2 = mainAddress.AddressLine2;
                }

                // adding to entities list
                dto.Add(referralDto);
            }

            // setting users
            foreach (User user in users)
            {
                dto.Add(new ReferralEntityDetails()
                {
                    AddressLine1 = user?.Tenant?.Address ?? String.Empty,
                    CategoryId = 0,
                    CountryCode = String.Empty,
                    LocationId = 0,
                    NetworkId = String.Empty,
                    Phone = user?.Tenant?.Phone ?? String.Empty,
                    Entity = new UserBasicDetails()
                    {
                        FirstName = user?.Tenant?.Name ?? String.Empty,
                        LastName = String.Empty,
                        Email = user?.Email
                    }
                });
            }

            // getting specialty of entities
            List<EntitySpecialty> specialties = await UnitOfWork.EntitySpecialty.GetQueryable(x => x.UserEntityId != null && userEntityId.Contains((long)x.UserEntityId)).Include(x => x.Specialty).ToListAsync();

            // add specialty
            foreach (ReferralEntityDetails item in dto)
            {
                // Specialties are matched on UserEntityId equal to the detail's Id. The tenant
                // rows built above set no Id, so only entity rows receive specialties.
                List<Specialty> medCategory = specialties.Where(x => x.UserEntityId == item.Id).Select(x => x.Specialty).ToList(); ;

                // checking
                if (medCategory.Any())
                {
                    item.Specialty = Mapper.Map<SpecialtyReferralDto[]>(medCategory);
                }
            }

            return dto;
        }

        /// <summary>
        /// Moves the row sent to referToId within the group onward. A PendingConnection row becomes
        /// Pending and is saved, and the save result is returned. A row in another state only gets
        /// a trail entry, and the method then returns true. A missing or cancelled row throws.
        /// </summary>
        public async Task<bool> ReferralProceed(Guid groupId, string referToId)
        {
            InOutBound? inOutBound = await UnitOfWork.InOutBound.GetQueryable(x => x.GroupId.Equals(groupId) && x.ReferToId.Equals(referToId)).Include(x => x.Customer).Include(x => x.ReferBy).Include(x => x.ReferTo).FirstOrDefaultAsync();

            if (inOutBound is null)
            {
                throw new Exception("Invalid referral request");
            }

            // stop if cancelled
            if (inOutBound.Status == (int)BoundStatus.Cancelled)
            {
                throw new Exception("Referral request has been canceled");
            }

            // changing status of the inbound status
            if (inOutBound.Status == (int)BoundStatus.PendingConnection)
            {
                inOutBound.Status = (int)BoundStatus.Pending;

                return await UnitOfWork.SaveChangesAsync();
            }

            int status = 0;
            string notes = string.Empty;

            // setting referral notes
            string customerName = $"{inOutBound?.Customer?.FirstName} {inOutBound?.Customer?.LastName ?? String.Empty}";
            string referBy = $"{inOutBound?.ReferBy?.FirstName} {inOutBound?.ReferBy?.LastName ?? String.Empty}";
            string referTo = $"{inOutBound?.ReferTo?.FirstName} {inOutBound?.ReferTo?.LastName ?? String.Empty}";

            string comments = $"{customerName} has been referred by {referBy} to the network '{referTo}'";

            // Accepted rows use their notes and declined rows their rejection notes, both with
            // trail status Pending. For any other status the trail gets empty notes and status 0.
            if (inOutBound.Status == (int)BoundStatus.Accepted)
            {
                notes = inOutBound.Notes;
                status = (int)TrailStatus.Pending;
            }
            else if (inOutBound.Status == (int)BoundStatus.Declined)
            {
                notes = inOutBound.RejectionNotes;
                status = (int)TrailStatus.Pending;
            }

            Trail trail = new()
            {

                CustomerId = inOutBound.CustomerId,
                Title = "Customer Referred",
                Type = (int)TrailTypes.Customer,
                ReferById = inOutBound.ReferById,
                ReferToId = inOutBound.ReferToId,
                Notes = notes,
                Comments = comments,
                Status = status
            };

            await _trailService.Add(trail);

            return true;
        }

        /// <summary>
        /// Advances a defined path. The row whose PathOrder is one above the completed row becomes
        /// Pending. The method stops without changes if any row of the group uses the multiple path
        /// type.
        /// </summary>
        private async Task SendRequestToNextDefinedReferral(long refferralId, Guid groupId)
        {
            // get the data by group id
            var query = UnitOfWork.InOutBound.GetQueryable(x => x.GroupId == groupId).AsQueryable();
            if (query is null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            if (query.Any(x => x.PathType == (int)ReferralPathTypes.Multiple))
            {
                return;
            }

            // Rows are loaded in PathOrder order. The next step is found by exact value, so
            // PathOrder values must be consecutive. For example, completing order 0 in a group
            // with orders 0, 1 and 2 makes order 1 Pending, while orders 0 and 2 with no 1 advance
            // nothing.
            var data = await query.OrderBy(x => x.PathOrder).ToListAsync();

            // get the referral by id
            InOutBound? currentReferral = data.FirstOrDefault(x => x.Id == refferralId);

            if (currentReferral == null)
            {
                return;
            }

            int currentOrder = currentReferral.PathOrder;

            // find the next referral by order
            InOutBound nextReferral = data.FirstOrDefault(x => x.PathOrder == currentOrder + 1);

            if (nextReferral == null)
            {
                return;
            }

            // change status
            nextReferral.Status = (int)BoundStatus.Pending;

            await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Picks a new row's first status. A multiple path with more than one recipient gives
        /// PendingConnection for all of them. A defined path gives Pending at index 0 and
        /// PendingConnection after it. Everything else gives Pending, for example a multiple path
        /// with one recipient, or an unknown path type.
        /// </summary>
        private int GetStatusOnReferralPathType(bool isMultipleEntities, int pathType, int index)
        {
            // default status for pending
            int status = (int)BoundStatus.Pending;

            // if referral is multiple and type == multiple path => pending connection
            if (pathType == (int)ReferralPathTypes.Multiple && isMultipleEntities)
            {
                status = (int)BoundStatus.PendingConnection;
            }
            // if referral is defined and at 0 index => pending
            else if (pathType == (int)ReferralPathTypes.Defined && index == 0)
            {
                status = (int)BoundStatus.Pending;
            }
            // if referral is defined and at > 0 => pending connection
            else if (pathType == (int)ReferralPathTypes.Defined && index > 0)
            {
                status = (int)BoundStatus.PendingConnection;
            }

            return status;
        }

        // apply filter for outbound referralss
        private async Task<IQueryable<InOutBound>> ApplyFilter(IQueryable<InOutBound> query, SearchPage<OutboundReferralSearchFilter> search, bool isDateValid, DateTime searchDate)
        {
            string lowerSearchTerm = search.SearchTerm.ToLower();

            switch (search.FilterBy)
            {
                case OutboundReferralSearchFilter.CustomerName:
                    query = query.Where(x => x.Customer != null && (x.Customer.FirstName.ToLower().Contains(lowerSearchTerm) || (x.Customer.LastName != null && x.Customer.LastName.ToLower().Contains(lowerSearchTerm))));
                    break;

                case OutboundReferralSearchFilter.ReferredTo:
                    query = query.Where(x => x.ReferTo != null && (x.ReferTo.FirstName.ToLower().Contains(lowerSearchTerm) || (x.ReferTo.LastName != null && x.ReferTo.LastName.ToLower().Contains(lowerSearchTerm))));
                    break;
            }

            return query;
        }

        // fetch paged data for the output
        private async Task<List<InOutBound>> FetchPagedData(IQueryable<InOutBound> query, SearchPage<OutboundReferralSearchFilter> search)
        {
            return await query
                .OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync();
        }

        // when only a single referral of the group is left waiting for connection, update its status to pending
        private async Task ReferralProceedToLastOne(Guid groupId)
        {
            // getting product group id
            List<InOutBound> data = await UnitOfWork.InOutBound.GetAll(x => x.GroupId.Equals(groupId) && x.Status == (int)BoundStatus.PendingConnection);

            // checking
            if (!data.Any())
            {
                return;
            }

            // checking for multiple referral request or not
            if (data.Count() > 1)
            {
                return;
            }

            if (data[0].Status == (int)BoundStatus.PendingConnection)
            {
                data[0].Status = (int)BoundStatus.Pending;
                await UnitOfWork.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Cancels every row of the group except the accepted one, whatever status those rows had,
        /// and saves.
        /// </summary>
        private async Task ChangeReferralStatusForOtherEntities(Guid referralGroupId, long referralId)
        {
            // getting referral list based on groupid
            List<InOutBound> referralList = await UnitOfWork.InOutBound.GetAll(x => x.Id != referralId && x.GroupId.Equals(referralGroupId));

            // checking
            if (referralList is null)
            {
                return;
            }

            // cancelling all the other referrals
            foreach (InOutBound referral in referralList)
            {
                referral.Status = (int)BoundStatus.Cancelled;
            }

            await UnitOfWork.SaveChangesAsync();
        }

        // dynamic tracker for user
        public async Task CreateSurveyReminderTracker(long InOutBoundId, Guid customerId, Guid tenantId, int frequencyDays, SurveyChannel channel, int ReminderSendTimeHours)
        {
            CustomerSurveyTracker tracker = new()
            {
                CustomerId = customerId,
         
                InOutBoundId = InOutBoundId,
                TenantId = tenantId,
                ReminderFrequencyDays = frequencyDays,
                ReminderChannel = channel,
                IsActive = true,
                NextReminderDueAt = DateTimeOffset.UtcNow.AddHours(ReminderSendTimeHours)
            };

            UnitOfWork.CustomerSurveyTracker.Add(tracker);
            await UnitOfWork.SaveChangesAsync();
        }

        public async Task SendReferCompleteEmail(long Id, Guid tenantId, bool isReminder)
        {


            // getting customer details
            CustomerReferralCompletedDto? referCompleteDto = await GetCustomerReferralsCompleted(Id);

            // Nothing is sent unless GetCustomerReferralsCompleted finds the referral in
            // ServiceCompleted.
            if (referCompleteDto != null)
            {

                // creating url
                string token = EncryptionHelper.Encrypt(JsonConvert.SerializeObject(new CustomerSurveyTokenVM()
                {
                    InboundOutboundId = Id,
                    CustomerId = referCompleteDto.CustomerId,
                    UserEntityId = referCompleteDto.UserEntityId,
                    TenantId = tenantId
                }));


                string url = $"{_configuration["AppBaseUrl"]}/customer-survey?token={Uri.EscapeDataString(token)}";


                // sending email for refer complete
                Dictionary<string, string> emailValues = new()
                {
                    { "apiUrl",  _configuration["ApiBaseUrl"] + "/EmailTemplates" },
                    { "userName", referCompleteDto.CustomerName },
                    { "href", url },
                    { "SURVEY", string.Empty },
                    { "HELLO_USERNAME", string.Empty },
                    { "THANKS_FOR_CHOOSING_SERVICES", string.Empty },
                    { "REFER_COMPLETE_MSG1", string.Empty },
                    { "REFER_COMPLETE_MSG2", string.Empty },
                    { "CLICK_START_TO_SURVEY", string.Empty },
                    { "START_SURVEY", string.Empty },
                    { "REFER_COMPLETE_MSG3", string.Empty }
                };

                // A stored language of 0 falls back to English before it becomes a language code
                // for the email service.
                string code = GeneralHelper.GetLanguageCode(referCompleteDto.CustomerLanguage != 0 ? (PreferredLanguage)referCompleteDto.CustomerLanguage : PreferredLanguage.English);

                // checking for the reminders or not
                if (isReminder)
                {
                    await _emailService.Send(new EmailTemplateData("ENTITY_REFER_COMPLETE_Reminder", referCompleteDto.CustomerEmail, Path.Combine(_hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"), "refer-complete-reminder.html", emailValues), code);
                }
                else
                {
                    await _emailService.Send(new EmailTemplateData("ENTITY_REFER_COMPLETE", referCompleteDto.CustomerEmail, Path.Combine(_hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"), "refer-complete.html", emailValues), code);

                }
            }
        }

        /// <summary>
        /// Sends the survey reminders that are due. Trackers whose customer has completed the
        /// survey are turned off, and every other due tracker gets a queued reminder email and a
        /// later due time. All tracker changes are saved at once through the scoped unit of work.
        /// </summary>
        public async Task CheckAndSendReminders()
        {
            // adding scope
            using (var scope = _serviceProvider.CreateScope())
            {
                // getting unit of service
                IUnitOfWork _unitOfWork = scope.ServiceProvider.GetRequiredService<IUnitOfWork>();


                // Check for customers needing reminders
                var now = DateTimeOffset.UtcNow; // a parameter: SQLite can't evaluate DateTimeOffset.UtcNow
                var trackers = await _unitOfWork.CustomerSurveyTracker.GetQueryable(tracker => tracker.IsActive == true && tracker.NextReminderDueAt <= now).ToListAsync();

                foreach (var tracker in trackers)
                {
                    // Check if the customer has completed the survey
                    if (_surveyService.HasCustomerCompletedSurvey(tracker.CustomerId, tracker.TenantId, tracker.InOutBoundId))
                    {
                        // Customer has completed the survey, disable reminders
                        tracker.IsActive = false;

                    }
                    else
                    {
                        // Send reminder for the survey
                        _backgroundJobClient.Enqueue(() => SendReferCompleteEmail(tracker.InOutBoundId, tracker.TenantId, true));

                        // Reschedule next reminder
                        tracker.NextReminderDueAt = tracker.NextReminderDueAt.AddDays(tracker.ReminderFrequencyDays);
                    }
                }


                // mark all the changes done
                await _unitOfWork.SaveChangesAsync();
            }
        }
    }
}
