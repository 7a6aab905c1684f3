/*
 * Manages a user's customer records. It creates each customer with a generated unique reference,
 * and it updates and deletes customers along with their dependent rows. It also returns detail and
 * paged list views, computes dashboard KPIs, and copies a customer with its related data to a new
 * owner when an inbound referral is accepted. All persistence goes through the inherited
 * UnitOfWork repositories, and changes last only once SaveChangesAsync runs, so several methods
 * save early to get a generated Id before adding rows that reference it. Most reads and writes are
 * scoped by the owning userId, while Details and the single-argument Get look a customer up by Id
 * alone. Display-oriented methods read the timezone and date or time formats from the JWT service
 * and convert stored times before formatting them.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.Clients;
using Models.DB.CustomFields;
using Models.DB.CategoriesSpecialty;
using Models.DB.Customers;
using Models.Dto.Clients;
using Models.Dto.CustomFields;
using Models.VM;
using System.Linq.Expressions;
using System.Linq;
using Models.DB;
using Models.Utility.Constants;
using System;
using Microsoft.AspNetCore.Http;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Implements ICustomerService on top of BaseService, whose UnitOfWork and Mapper members the
    /// methods here use. Instances hold no per-customer state, only the two injected services.
    /// </summary>
    public class CustomerService : BaseService, ICustomerService
    {
        /// <summary>
        /// Supplies the timezone, date format and time format used by Details and
        /// GetAllWithCustomField.
        /// </summary>
        private readonly IJwtService _jwtService;
        /// <summary>
        /// Provides the custom-field values, the custom-field definitions and the built-in column
        /// list that GetAllWithCustomField renders.
        /// </summary>
        private readonly ITableConfigurationService _tableConfigurationService;

        public CustomerService(IJwtService jwtService, ITableConfigurationService tableConfigurationService)
        {
            _jwtService = jwtService;
            _tableConfigurationService = tableConfigurationService;
        }

        /// <summary>
        /// True only when a customer with this Id exists and belongs to userId. A customer owned by
        /// someone else reports false, just like a missing one.
        /// </summary>
        public bool IsExist(Guid customerId, string userId)
        {
            return UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId) && x.Id.Equals(customerId)).Any();
        }

        /// <summary>
        /// Creates a customer for userId, records createdById as its creator, and returns the new
        /// Id. The client row is saved before the specialty links are added because each
        /// EntitySpecialty needs the generated model.Id. If the second save fails, the client stays
        /// stored without its specialties.
        /// </summary>
        public async Task<Guid> Add(CustomerVM vm, string userId, string createdById)
        {
            string refId = string.Empty;
            bool isExist = false;
            do
            {
                // Each attempt is "ERP" followed by a 5-character random string. The loop looks
                // for an existing client with that reference and retries until none is found. The
                // lookup has no owner filter, so the reference is unique across all users.
                refId = $"ERP{(GeneralHelper.GenerateRandomAlphanumericString(5))}";

                var existingClientWithCRef = await UnitOfWork.Client.Get(x => x.ClientRefId.Equals(refId));

                isExist = existingClientWithCRef is not null;

            } while (isExist);

            // Copies the view model field by field. ReferralSource is fixed to WebJotForm for
            // every customer created here, and a ServiceIndustry of 0 is stored as null, so 0
            // means no industry. PreferredLanguage and PreferredContact are cast directly to their
            // enums.
            var model = new Customer
            {
                AddressLine1 = vm.AddressLine1,
                AddressLine2 = vm.AddressLine2,
                CommunicationChannels = vm.CommunicationChannels,
                CountryCode = vm.CountryCode,
                Email = vm.Email,
                Phone = vm.Phone,
                CountryCode2 = vm.CountryCode2,
                CreatedById = createdById,
                DOB = vm.DOB,
                FirstName = vm.FirstName,
                Gender = vm.Gender,
                InquiryDate = vm.InquiryDate,
                UserId = userId,
                ClientRefId = refId,
                PrivacyRegulation = vm.PrivacyRegulation,
                PreferredLanguage = (PreferredLanguage)vm.PreferredLanguage,
                InquiryDetails = vm.InquiryDetails,
                PreferredContact = (PreferredContact)vm.PreferredContact,
                ServiceInquiryInfo = vm.ServiceInquiryInfo,
                ServiceInquiryInfoWebsite = vm.ServiceInquiryInfoWebsite,
                Phone2 = vm.Phone2,
                ServiceIndustryId = vm.ServiceIndustry == 0 ? null : vm.ServiceIndustry,
                MiddleName = vm.MiddleName,
                LastName = vm.LastName,
                IPLogging = vm.IPLogging,
                ReferralSource = ReferralSourceType.WebJotForm
            };

            // Coordinates are set only when both strings parse as decimals with the current
            // culture. If either is missing or malformed, both stay unset: Latitude "40.7" with an
            // empty Longitude leaves both empty.
            if (decimal.TryParse(vm.Latitude, out decimal latitude) && decimal.TryParse(vm.Longitude, out decimal longitude))
            {
                model.Latitude = latitude;
                model.Longitude = longitude;
            }

            // CountryCode is split on "-" and only the last piece is kept, with a "+" prefix:
            // "US-1" gives "+1", so with Phone "5551234" the stored value is "+1 5551234".
            // CountryCode must be non-null here, whereas CountryCode2 below is null-guarded.
            var phoneWithCountryCode = model.CountryCode.Split("-").Select(x => "+" + x).LastOrDefault();
            model.PhoneWithCountryCode = $"{phoneWithCountryCode} {model.Phone}";

            // For the optional second number, a null CountryCode2 or Phone2 becomes an empty
            // string, so with both null the stored value is a single space.
            var phoneWithCountryCode2 = model?.CountryCode2?.Split("-").Select(x => "+" + x).LastOrDefault();
            model.PhoneWithCountryCode2 = $"{phoneWithCountryCode2 ?? String.Empty} {model.Phone2 ?? String.Empty}";

            UnitOfWork.Client.Add(model);

            // This save assigns model.Id, which the specialty links below reference.
            await UnitOfWork.SaveChangesAsync();

            // Each entry in ServiceSpecialty, duplicates included, is added as its own link row.
            // The second save runs only when there is at least one id.
            if (vm.ServiceSpecialty != null && vm.ServiceSpecialty.Any())
            {
                foreach (var item in vm.ServiceSpecialty)
                {
                    UnitOfWork.EntitySpecialty.Add(new EntitySpecialty
                    {
                        CustomerId = model.Id,
                        SpecialtyId = item
                    });
                }
                await UnitOfWork.SaveChangesAsync();
            }

            return model.Id;
        }

        /// <summary>
        /// Overwrites an owned customer's fields from vm and returns its Id, or returns null when
        /// no customer with this Id belongs to userId. Unlike Add, it leaves ClientRefId, UserId,
        /// CreatedById and ReferralSource untouched. The single save at the end commits everything,
        /// including the specialty replacement.
        /// </summary>
        public async Task<Guid?> Update(Guid id, CustomerVM vm, string userId)
        {
            var customer = await UnitOfWork.Client.Get(x => x.Id == id && x.UserId.Equals(userId));

            if (customer is null)
                return null;

            // Coordinates change only when both new values parse; otherwise the stored pair is
            // kept as it was.
            if (decimal.TryParse(vm.Latitude, out decimal latitude) && decimal.TryParse(vm.Longitude, out decimal longitude))
            {
                customer.Latitude = latitude;
                customer.Longitude = longitude;
            }

            customer.FirstName = vm.FirstName;
            customer.MiddleName = vm.MiddleName;
            customer.LastName = vm.LastName;
            customer.DOB = vm.DOB;
            customer.Gender = vm.Gender;
            customer.Phone = vm.Phone;
            customer.CountryCode = vm.CountryCode;
            customer.Phone2 = vm.Phone2;
            customer.CountryCode2 = vm.CountryCode2;
            customer.Email = vm.Email;
            customer.AddressLine1 = vm.AddressLine1;
            customer.AddressLine2 = vm.AddressLine2;

            // Rebuilt the same way as in Add: only the last "-"-separated part of CountryCode is
            // used, and CountryCode must not be null.
            var phoneWithCountryCode = customer.CountryCode.Split("-").Select(x => "+" + x).LastOrDefault();
            customer.PhoneWithCountryCode = $"{phoneWithCountryCode} {customer.Phone}";

            // The second combined number is recomputed only when vm.Phone2 has text; otherwise
            // PhoneWithCountryCode2 keeps its stored value.
            if(!String.IsNullOrEmpty(vm.Phone2))
            {
                var phoneWithCountryCode2 = customer.CountryCode2?.Split("-").Select(x => "+" + x).LastOrDefault();
                customer.PhoneWithCountryCode2 = $"{phoneWithCountryCode2 ?? String.Empty} {customer.Phone2}";
            }

            customer.PrivacyRegulation = vm.PrivacyRegulation;
            customer.CommunicationChannels = vm.CommunicationChannels;
            customer.IPLogging = vm.IPLogging;
            customer.ServiceInquiryInfo = vm.ServiceInquiryInfo;
            customer.ServiceInquiryInfoWebsite = vm.ServiceInquiryInfoWebsite;
            customer.InquiryDate = vm.InquiryDate;
            // As in Add, 0 maps to no industry.
            customer.ServiceIndustryId = vm.ServiceIndustry == 0 ? null : vm.ServiceIndustry;
            customer.InquiryDetails = vm.InquiryDetails;
            customer.PreferredContact = (PreferredContact)vm.PreferredContact;
            customer.PreferredLanguage = (PreferredLanguage)vm.PreferredLanguage;

            UnitOfWork.Client.Update(customer);

            // Specialties are replaced as a whole: every existing link is deleted and the given
            // ids are added. This happens only when vm supplies at least one id, so a null or
            // empty list leaves the current links in place.
            if(vm.ServiceSpecialty is not null && vm.ServiceSpecialty.Any())
            {
                var currentClientSpecialties = await UnitOfWork.EntitySpecialty.GetAll(x => x.CustomerId == customer.Id);

                foreach (var item in currentClientSpecialties)
                {
                    UnitOfWork.EntitySpecialty.Delete(item);
                }

                foreach (var item in vm.ServiceSpecialty)
                {
                    UnitOfWork.EntitySpecialty.Add(new EntitySpecialty
                    {
                        CustomerId = customer.Id,
                        SpecialtyId = item
                    });
                }
            }

            await UnitOfWork.SaveChangesAsync();

            return customer.Id;
        }

        /// <summary>
        /// Maps the DTO to a new EmergencyContact through AutoMapper, saves it, and returns the Id
        /// that the save assigned.
        /// </summary>
        public async Task<int> AddEmergencyContact(EmergencyContactDto vm)
        {
            var model = Mapper.Map<EmergencyContact>(vm);

            UnitOfWork.EmergencyContact.Add(model);
            await UnitOfWork.SaveChangesAsync();

            return model.Id;
        }

        /// <summary>
        /// Finds the emergency contact by its ClientId rather than by any id in the DTO, copies
        /// four fields, and stamps Updated_at with the current UTC time. Returns false when the
        /// client has no contact; otherwise it returns whatever SaveChangesAsync reports.
        /// </summary>
        public async Task<bool> UpdateEmergencyContact(EmergencyContactDto vm, Guid clientId)
        {
            var ecModel = await UnitOfWork.EmergencyContact.Get(x => x.ClientId.Equals(clientId));

            if (ecModel is null)
                return false;

            ecModel.FullName = vm.FullName;
            ecModel.Phone = vm.Phone;
            ecModel.CountryCode = vm.CountryCode;
            ecModel.RelationshipWithInsured = vm.RelationshipWithInsured;
            ecModel.Updated_at = DateTime.UtcNow;

            UnitOfWork.EmergencyContact.Update(ecModel);

            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Deletes an owned customer together with its emergency contact, materials, notes and
        /// specialty links, and returns the deleted customer's first and last name. Returns null
        /// when the customer is missing or owned by someone else. While the customer is referred it
        /// throws before anything is removed. All removals are staged first and committed by one
        /// save at the end, so the dependents and the customer go together.
        /// </summary>
        public async Task<string> DeleteNew(Guid id, string userId)
        {
            var model = await UnitOfWork.Client.Get(x => x.UserId.Equals(userId) && x.Id.Equals(id));

            if (model == null)
                return null;

            if (model.IsReferred)
                throw new Exception("The customer cannot be deleted because they are currently in a referred state");

            // The contact is removed only when the EmergencyContact navigation is populated on the
            // loaded model.
            if (model.EmergencyContact is not null)
            {
                UnitOfWork.EmergencyContact.Delete(model.EmergencyContact);
            }

            // Null and empty results are both skipped before DeleteRange.
            var materials = await UnitOfWork.Materials.GetAll(x => x.CustomerId.Equals(id));
            if (materials is not null && materials.Any())
            {
                UnitOfWork.Materials.DeleteRange(materials.ToArray());
            }

            var notes = await UnitOfWork.Notes.GetAll(x => x.CustomerId.Equals(id));
            if (notes is not null && notes.Any())
            {
                UnitOfWork.Notes.DeleteRange(notes.ToArray());
            }

            // The customer's specialties (CustomerVM.ServiceSpecialty) go with it.
            UnitOfWork.EntitySpecialty.DeleteRange((await UnitOfWork.EntitySpecialty.GetAll(x => x.CustomerId == id)).ToArray());

            UnitOfWork.Client.Delete(model);
            await UnitOfWork.SaveChangesAsync();

            // The name is read from the entity after deletion. A null LastName gives the first
            // name followed by a trailing space.
            return model.FirstName + " " + model.LastName;
        }

        /// <summary>
        /// Builds the display DTO for a customer by Id alone, with no owner check, and returns null
        /// when the customer does not exist. Nullable strings become empty strings. DOB and
        /// InquiryDate are converted to the JWT timezone and formatted with its date format, and
        /// enum values are returned as ints, with null treated as 0.
        /// </summary>
        public async Task<CustomerDto> Details(Guid id)
        {
            var timezone = _jwtService.ExtractTimezone();
            var dateFormat = _jwtService.ExtractDateFormat();
            var timeFormat =_jwtService.ExtractTimeFormat();

            // ServiceSpecialty is included so the customer's selected specialty links are
            // available for the name lookup below.
            var model = await UnitOfWork.Client.GetQueryable(x => x.Id.Equals(id))
                .Include(x => x.ServiceSpecialty).FirstOrDefaultAsync();

            if (model is null)
                return null;

            var customer = new CustomerDto
            {
                AddressLine1 = model.AddressLine1 ?? string.Empty,
                AddressLine2 = model.AddressLine2 ?? string.Empty,
                CountryCode = model.CountryCode ?? string.Empty,
                Email = model.Email ?? string.Empty,
                Phone = model.Phone ?? string.Empty,
                ClientRefId = model.ClientRefId ?? string.Empty,
                CommunicationChannels = model.CommunicationChannels,
                Phone2 = model.Phone2 ?? string.Empty,
                CountryCode2 = model.CountryCode2 ?? string.Empty,
                Created_at = model.Created_at,
                DOB = TimeZoneConverter.ConvertToTimezone(model.DOB, timezone).ToString(dateFormat),
                FirstName = model.FirstName ?? string.Empty,
                MiddleName = model.MiddleName ?? string.Empty,
                LastName = model.LastName ?? string.Empty,
                Gender = model.Gender,
                Id = model.Id,
                InquiryDate = model.InquiryDate is null ? string.Empty : TimeZoneConverter.ConvertToTimezone(model.InquiryDate.Value, timezone).ToString(dateFormat),
                InquiryDetails = model.InquiryDetails ?? string.Empty,
                IPLogging = model.IPLogging,
                Latitude = model.Latitude,
                Longitude = model.Longitude,
                PhoneWithCountryCode = model.PhoneWithCountryCode ?? string.Empty,
                PhoneWithCountryCode2 = model.PhoneWithCountryCode2 ?? string.Empty,
                PreferredContact = (int)model.PreferredContact.GetValueOrDefault(),
                PreferredLanguage = (int)model.PreferredLanguage.GetValueOrDefault(),
                PrivacyRegulation = model.PrivacyRegulation,
                ServiceIndustry = model.ServiceIndustryId,
                ServiceInquiryInfo = model.ServiceInquiryInfo,
                ServiceInquiryInfoWebsite = model.ServiceInquiryInfoWebsite,
                IsReferred = model.IsReferred
            };

            // Loads the industry category with its specialty list. When ServiceIndustryId is null,
            // no category is found.
            var serviceSpecialties = UnitOfWork.Category.GetQueryable(x => x.Id == model.ServiceIndustryId).Include(x => x.Specialties)
                .ToList();

            // Names are filled only when an industry above 0 is set, the customer has specialty
            // links, and the category was found. Only specialties in that industry's list are
            // named: if the customer links ids 3 and 9 but the industry lists 3 and 4,
            // ServiceSpecialtyName holds just the name of 3. Otherwise both name fields keep their
            // DTO defaults.
            if(model is not null && model.ServiceIndustryId > 0)
            {
                if (model.ServiceSpecialty is not null && model.ServiceSpecialty.Any() == true)
                {
                    var serviceIndustry = serviceSpecialties.FirstOrDefault(x => x.Id == model.ServiceIndustryId);
                    if (serviceIndustry?.Specialties is not null)
                    {
                        var selectedServiceSpecialties = serviceIndustry.Specialties.Where(specialty => model.ServiceSpecialty.Any(z => z.SpecialtyId == specialty.Id));
                        customer.ServiceSpecialtyName = selectedServiceSpecialties.Select(specialty => specialty.Name).ToArray();
                        customer.ServiceIndustryName = serviceIndustry.Name;
                    }
                }
            }

            return customer;
        }

        /// <summary>
        /// Owner-scoped lookup mapped through AutoMapper. Returns null when the customer is missing
        /// or belongs to another user.
        /// </summary>
        public async Task<CustomerDto?> Get(Guid id, string userId)
        {
            var customer = await UnitOfWork.Client.Get(x => x.Id == id && x.UserId.Equals(userId));

            if (customer is null)
                return null;

            return Mapper.Map<CustomerDto>(customer);
        }

        /// <summary>
        /// Same as the overload above but with no owner check, so any existing customer Id
        /// resolves.
        /// </summary>
        public async Task<CustomerDto?> Get(Guid id)
        {
            var customer = await UnitOfWork.Client.Get(x => x.Id == id);

            if (customer is null)
                return null;

            return Mapper.Map<CustomerDto>(customer);
        }

        /// <summary>
        /// Counts every customer owned by userId, with no filter.
        /// </summary>
        public int Count(string userId)
        {
            return UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId)).Count();
        }

        /// <summary>
        /// Returns one page of an owner's customers, newest first, optionally filtered by
        /// search.SearchTerm according to the integer FilterBy. It fills the paging fields on the
        /// same search object it returns. Created_at is shifted into the supplied timezone after
        /// mapping.
        /// </summary>
        public async Task<SearchPage<int>> GetAll(string userId, SearchPage<int> search, string timezone)
        {
            var query = UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId));

            // When the owner has no customers, the search object comes back untouched, so Data and
            // the paging counts keep whatever the caller sent.
            if (query is null || !query.Any())
                return search;

            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                // FilterBy selects the field: 1 is first or last name, 2 is email, 3 is the
                // combined phone, and 4 is the creator's first or last name. Any other value
                // applies no filter. Matching is a case-insensitive substring test, so "ann"
                // matches "Joanne".
                switch (search.FilterBy)
                {
                    case 1:
                        query = query.Where(x => x.FirstName.ToLower().Contains(search.SearchTerm.ToLower()) ||
                        (x.LastName != null && x.LastName.ToLower().Contains(search.SearchTerm.ToLower())));
                        break;
                    case 2:
                        query = query.Where(x => x.Email.ToLower().Contains(search.SearchTerm.ToLower()));
                        break;
                    case 3:
                        query = query.Where(x => x.PhoneWithCountryCode != null && x.PhoneWithCountryCode.ToLower().Contains(search.SearchTerm.ToLower()));
                        break;
                    case 4:
                        query = query.Where(x => x.CreatedBy != null &&
                                            (x.CreatedBy.FirstName.ToLower().Contains(search.SearchTerm.ToLower()) ||
                                            (x.CreatedBy.LastName != null &&
                                            x.CreatedBy.LastName.ToLower().Contains(search.SearchTerm.ToLower()))));
                        break;
                }
            }

            // Paging uses a 1-based CurrentPage: page 3 with PageSize 10 skips 30 rows and takes
            // the next 10.
            var list = await query.OrderByDescending(x => x.Created_at).Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize).ToListAsync();

            // TotalCount counts the whole filtered query, not just this page. With 45 matches and
            // PageSize 10, TotalPages is ceil(4.5) = 5; on page 5 HasNext is false and HasPrevious
            // is true.
            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;

            var result = Mapper.Map<List<CustomerDto>>(list);

            foreach (var item in result)
            {
                // The conversion is done on the mapped DTOs, so the loaded entities are not
                // modified.
                item.Created_at = TimeZoneConverter.ConvertToTimezone(item.Created_at, timezone);
            }

            search.Data = result;

            return search;
        }

        /// <summary>
        /// Builds the configurable customer table. It returns one page of an owner's customers,
        /// each rendered as an ExpandoObject whose keys are the built-in columns the user enabled
        /// plus every custom field. Filtering covers the built-in fields and, through the default
        /// case, custom-field values. Dates and times are converted with the timezone from the JWT
        /// service and formatted with its date and time formats.
        /// </summary>
        public async Task<SearchPage<CustomerProfileSearchFilter>> GetAllWithCustomField(string userId, SearchPage<CustomerProfileSearchFilter> search, string timezone)
        {
            var timezone2 = _jwtService.ExtractTimezone();
            var dateFormat = _jwtService.ExtractDateFormat();
            var timeFormat = _jwtService.ExtractTimeFormat();

            var dataList = new TableDisplayFieldsDto<System.Dynamic.ExpandoObject>();

            // The creator, the specialty links with their Specialty, and the industry with its
            // specialty list are eager-loaded because both the filters and the column rendering
            // below read them.
            var query = UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId))
                    .Include(x => x.CreatedBy)
                    .Include(x => x.ServiceSpecialty)
                    .ThenInclude(x => x.Specialty)
                    .Include(x => x.ServiceIndustry)
                    .ThenInclude(x => x.Specialties)
                    .AsQueryable();

            // The three results drive everything that follows. customerCustomFields holds the
            // stored values for each customer and is used by the default filter and for cell
            // values. customFields lists the custom columns to emit. columns lists the built-in
            // columns, each identified by its Id.
            var (customerCustomFields, customFields, columns) = await _tableConfigurationService.Get(CustomFieldsTypes.Customer, userId, dataList, query, true);

            // When the owner has no customers, dataList is returned as Data with no rows added
            // here, and the paging fields are not filled.
            if (!query.Any())
            {
                search.Data = dataList;
                return search;
            }

            // Filtering applies only when the term is non-empty and FilterBy is not 0. Any
            // FilterBy value without its own case falls to the default, which searches
            // custom-field values for the term.
            if (!string.IsNullOrEmpty(search.SearchTerm) && search.FilterBy != 0)
            {
                switch (search.FilterBy)
                {
                    case CustomerProfileSearchFilter.CustomerName:
                        query = query.Where(x => x.FirstName.ToLower().Contains(search.SearchTerm.ToLower()) ||
                    (x.LastName != null && x.LastName.ToLower().Contains(search.SearchTerm.ToLower())));
                        break;
                    case CustomerProfileSearchFilter.Address:
                        // The term is split on spaces, and every piece must occur in AddressLine1
                        // or AddressLine2, in any order; AddressLine1 must also be present. So
                        // "main 12" matches "12 Main St". A term made only of spaces yields no
                        // pieces, so All is true and every customer with an AddressLine1 passes.
                        var terms = search.SearchTerm.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        query = query
                            .Where(x => x.AddressLine1 != null && terms
                            .All(term => (x.AddressLine1 != null && x.AddressLine1.ToLower().Contains(term.ToLower())) ||
                            (x.AddressLine2 != null && x.AddressLine2.ToLower().Contains(term.ToLower()))));
                        break;
                    case CustomerProfileSearchFilter.Email:
                        query = query.Where(x => x.Email.ToLower().Contains(search.SearchTerm.ToLower()));
                        break;
                    case CustomerProfileSearchFilter.Phone:
                        query = query.Where(x => x.PhoneWithCountryCode != null && x.PhoneWithCountryCode.ToLower().Contains(search.SearchTerm.ToLower()));
                        break;
                    case CustomerProfileSearchFilter.ReferralSource:
                        // Searches the string form of the enum, and null sources never match.
                        query = query.Where(x => (x.ReferralSource != null) && (x.ReferralSourceString.ToLower().Contains(search.SearchTerm.ToLower())));
                        break;
                    case CustomerProfileSearchFilter.ServiceSpecialty:
                        // Matches when any linked specialty's name contains the term.
                        query = query
                            .Where(client => client.ServiceSpecialty != null &&
                                client.ServiceSpecialty.Any(clientAssignedSpecialty =>
                                    clientAssignedSpecialty.Specialty != null && clientAssignedSpecialty.Specialty.Name.ToLower().Contains(search.SearchTerm.ToLower())
                                ));
                        break;
                    case CustomerProfileSearchFilter.ServiceIndustry:
                        query = query
                            .Where(client => client.ServiceIndustry != null && client.ServiceIndustry.Name.ToLower().Contains(search.SearchTerm.ToLower()));
                        break;
                    case CustomerProfileSearchFilter.PrefLanguage:
                        query = query
                            .Where(x => x.PreferredLanguage != null && x.PreferredLanguageString.ToLower().Contains(search.SearchTerm.ToLower()));
                        break;
                    case CustomerProfileSearchFilter.PrefMedium:
                        query = query
                            .Where(x => x.PreferredContact != null && x.PreferredContactString.ToLower().Contains(search.SearchTerm.ToLower()));
                        break;
                    case CustomerProfileSearchFilter.CreatedBy:
                        // Same all-pieces rule as Address, applied to the creator. Each
                        // space-separated piece must occur in the first or last name, so "jo smi"
                        // matches a creator named Jo Smith.
                        var createdBy = search.SearchTerm.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        query = query.Where(x => x.CreatedBy != null &&
                        createdBy.All(term => (x.CreatedBy.FirstName != null && x.CreatedBy.FirstName.ToLower().Contains(term.ToLower())) ||
                        (x.CreatedBy.LastName != null && x.CreatedBy.LastName.ToLower().Contains(term.ToLower()))));
                        break;
                    default:
                        // Customer Ids whose stored custom-field value contains the term are
                        // collected in memory from customerCustomFields and then used as an Id
                        // list in the query. The search covers the values of all custom fields,
                        // not a single field.
                        var customerIds = customerCustomFields
                                    .Where(x => x.Value != null && x.Value.ToLower().Contains(search.SearchTerm.ToLower()))
                                    .Select(x => x.ClientId).ToList();

                        query = query.Where(x => customerIds.Contains(x.Id));
                        break;
                }
            }

            // Same 1-based paging and totals as GetAll: with 45 matches and PageSize 10, page 5
            // skips 40 rows, TotalPages is 5 and HasNext is false.
            var list = await query.OrderByDescending(x => x.Created_at).Skip((search.CurrentPage - 1) * search.PageSize)
                    .Take(search.PageSize).ToListAsync();

            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;

            var dataListItem = new List<System.Dynamic.ExpandoObject>();

            foreach (var item in list)
            {
                if (item == null)
                    continue;

                var expando = new System.Dynamic.ExpandoObject();

                // id, name and isReferred are added to every row regardless of the column
                // configuration. The name joins first, middle and last with single spaces, so a
                // missing middle name leaves two spaces between first and last.
                _ = expando.TryAdd("id", item.Id);
                _ = expando.TryAdd("name", $"{item.FirstName} {(item?.MiddleName ?? string.Empty)} {(item?.LastName ?? string.Empty)}");
                _ = expando.TryAdd("isReferred", item.IsReferred);

                // Each enabled built-in column adds its keys, chosen by column.Id, and an Id with
                // no case adds nothing. Because TryAdd is used, the first value wins if a key
                // repeats.
                foreach (var column in columns)
                {
                    switch (column.Id)
                    {
                        case -13:
                            // Created_at shows both date and time, with the two formats joined by
                            // a space.
                            expando.TryAdd("created_at", TimeZoneConverter.ConvertToTimezone(item.Created_at, timezone2).ToString(dateFormat + " " + timeFormat));
                            break;
                        case -12:
                            // The creator's first and last names are joined by two spaces; a
                            // missing creator gives just those two spaces.
                            expando.TryAdd("created_by", (item?.CreatedBy?.FirstName ?? string.Empty) + "  " + (item?.CreatedBy?.LastName ?? string.Empty));
                            break;
                        case -11:
                            expando.TryAdd("inquiryDetails", item.InquiryDetails);
                            break;
                        case -10:
                            // Names and ids come from the industry's own specialty list, filtered
                            // to the linked ids, so a linked specialty outside the current
                            // industry is left out. Both arrays stay empty when no industry above
                            // 0 is set, when there are no links, or when the industry's
                            // specialties were not loaded.
                            string[] specialtiesName = Array.Empty<string>();
                            int[] specialtiesIds = Array.Empty<int>();

                            if (item?.ServiceIndustryId > 0 && item.ServiceSpecialty != null && item.ServiceSpecialty.Any() == true)
                            {
                                if (item.ServiceIndustry?.Specialties is not null)
                                {
                                    var selectedServiceSpecialties = item.ServiceIndustry?.Specialties.Where(specialty => item.ServiceSpecialty.Any(z => z.SpecialtyId == specialty.Id));
                                    specialtiesName = selectedServiceSpecialties.Select(specialty => specialty.Name).ToArray();
                                    specialtiesIds = selectedServiceSpecialties.Select(specialty => specialty.Id).ToArray();
                                }
                            }

                            expando.TryAdd("serviceSpecialtiesName", specialtiesName);
                            expando.TryAdd("serviceSpecialty", specialtiesIds);

                            break;
                        case -9:
                            // The industry name is empty for a null or 0 id; the raw id is
                            // returned alongside it.
                            string industryName = string.Empty;

                            if (item?.ServiceIndustryId != null && item?.ServiceIndustryId != 0)
                            {
                                industryName = item?.ServiceIndustry?.Name;
                            }
                            expando.TryAdd("serviceIndustryName", industryName);
                            expando.TryAdd("serviceIndustry", item?.ServiceIndustryId);

                            break;
                        case -8:
                            // InquiryDate shows the date only, or an empty string when it is
                            // absent.
                            expando.TryAdd("inquiryDate", item.InquiryDate != null ? TimeZoneConverter.ConvertToTimezone((DateTime)item.InquiryDate, timezone2).ToString(dateFormat) : string.Empty);
                            break;
                        case -7:
                            // A null or zero enum value is shown as "N/A"; otherwise its name is
                            // passed through AddSpaceBeforeCapitalLetter.
                            var preferredContactName = "N/A";

                            if (item is not null && item.PreferredContact is not null)
                            {
                                if (item.PreferredContact != 0)
                                    preferredContactName = item.PreferredContact.ToString().AddSpaceBeforeCapitalLetter();
                            }

                            expando.TryAdd("preferredContact", preferredContactName);
                            break;
                        case -6:
                            // Same "N/A" rule as preferredContact, applied to the language.
                            var preferredLanguageName = "N/A";

                            if (item is not null && item.PreferredLanguage is not null)
                            {
                                if (item.PreferredLanguage != 0)
                                    preferredLanguageName = item.PreferredLanguage.ToString().AddSpaceBeforeCapitalLetter();
                            }

                            expando.TryAdd("preferredLanguage", preferredLanguageName);
                            break;
                        case -5:
                            // Gender is cast to the Data.Utility.Constants.Gender enum to get its
                            // display name; a null gender gives an empty string.
                            expando.TryAdd("gender", item?.Gender != null ? ((Data.Utility.Constants.Gender)item.Gender).ToString().AddSpaceBeforeCapitalLetter() : string.Empty);
                            break;
                        case -4:
                            // An AddressLine2 that is empty or holds the literal text "null" is
                            // treated as blank. The cell is AddressLine2, a space, then
                            // AddressLine1.
                            var address = item?.AddressLine2 != null && (string.IsNullOrEmpty(item.AddressLine2) || item.AddressLine2.Equals("null")) ? string.Empty : item?.AddressLine2;
                            expando.TryAdd("address", address + " " + (item?.AddressLine1 ?? string.Empty));
                            break;
                        case -3:
                            // Built from CountryCode and Phone rather than from the stored
                            // PhoneWithCountryCode, using the last "-" part: "US-1" with "5551234"
                            // gives "+1 5551234".
                            var phoneCode = item.CountryCode.Split("-");
                            expando.TryAdd("phone", "+" + phoneCode.LastOrDefault() + " " + item.Phone);
                            break;
                        case -2:
                            expando.TryAdd("email", item.Email);
                            break;
                        case -14:
                            // The enum name of the referral source, or "N/A" when it is null or 0.
                            expando.TryAdd("referralSource", item != null && item.ReferralSource != null ? ((item.ReferralSource != 0) ? item.ReferralSource.ToString() : "N/A") : "N/A");
                            break;
                    }
                }

                // Every custom field yields a key, even when this customer has no value, so all
                // rows share the same custom columns. The key is the field name lowercased with
                // spaces turned into underscores, so "Policy Number" becomes "policy_number".
                foreach (var customItem in customFields)
                {
                    object value = null;
                    var customField = customerCustomFields.FirstOrDefault(x => x.ClientId.Equals(item.Id) && x.CustomFieldsId == customItem.Id);

                    if (customField is not null)
                    {
                        if (customField.CustomFields is not null && customField.CustomFields.Type.Equals("tel"))
                        {
                            // Phone-type values are stored as a country code and a number joined
                            // by "_", and are formatted like the built-in phone column:
                            // "US-1_5551234" becomes "+1 5551234". When the last piece is the
                            // literal "null", value stays null and the cell falls back to "N/A"
                            // below.
                            var phone = customField.Value.Split("_");
                            var ext = phone.LastOrDefault() ?? "null";

                            if (phone != null && phone is not null && phone.Any() && !ext.Equals("null"))
                            {
                                var phoneCode = phone[0].Split("-");
                                value = "+" + phoneCode.LastOrDefault() + " " + phone[1];
                            }
                        }
                        else if (customField.CustomFields is not null && customField.CustomFields.Type.Equals("time"))
                        {
                            // Time and date values are parsed with DateTime.Parse, converted to
                            // the JWT timezone, and formatted with the time or the date format.
                            value = TimeZoneConverter.ConvertToTimezone(DateTime.Parse(customField.Value), timezone2).ToString(timeFormat);
                        }
                        else if (customField.CustomFields is not null && customField.CustomFields.Type.Equals("date"))
                        {
                            value = TimeZoneConverter.ConvertToTimezone(DateTime.Parse(customField.Value), timezone2).ToString(dateFormat);
                        }
                        else if (customField.CustomFields is not null && customField.CustomFields.Type.Equals("checkbox"))
                        {
                            // Only the exact lowercase text "true" shows as "Yes"; anything else,
                            // including "True", shows as "No".
                            value = customField.Value.Equals("true") ? "Yes" : "No";
                        }
                        else
                        {
                            value = customField.Value;
                        }
                    }

                    // Missing values default to "No" for checkbox fields and "N/A" for every other
                    // type.
                    if (customField is null || value is null)
                    {
                        if (customItem.Type.Equals("checkbox"))
                        {
                            value = "No";
                        }
                        else
                        {
                            value = "N/A";
                        }
                    }
                    _ = expando.TryAdd(customItem.Name.Replace(" ", "_").ToLower(), value);
                }

                dataListItem.Add(expando);
            }

            // The rows are attached to the same dataList that was passed to the table
            // configuration service, and that list becomes the page's Data.
            dataList.Data = dataListItem;
            search.Data = dataList;

            return search;
        }

        /// <summary>
        /// Computes dashboard figures for an owner's customers. The customers can be limited to a
        /// Created_at window whose bounds are inclusive, applied unless both dates are null.
        /// Returns an empty DTO when nothing matches. Survey figures come from the questions of
        /// surveys linked to these customers, and the remaining figures are the most frequent value
        /// among the customers.
        /// </summary>
        public async Task<CustomerKPIsDto?> GetCustomerKPIs(string userId, DateTime? fromDate, DateTime? toDate)
        {
            var customers = UnitOfWork.Client
                .GetQueryable(x => x.UserId.Equals(userId) && ((fromDate == null && toDate == null) ? true : x.Created_at >= fromDate && x.Created_at <= toDate));

            if (!customers.Any())
                return new CustomerKPIsDto();

            var customerList = await customers.OrderByDescending(x => x.Created_at).ToListAsync();

            var customerIds = customerList.Select(x => x.Id).ToList();

            // Flattens all questions of the matching customers' surveys into one query; each count
            // below runs against it separately.
            var customerSurveyQuestions = UnitOfWork.CustomerSurvey
                .GetQueryable(x => customerIds.Contains(x.CustomerId))
                .SelectMany(x => x.CustomerSurveyQuestions)
                .AsQueryable();

            // Among SurveyType 1 questions with a review of at least 1, reviews of 1-2 count as
            // dissatisfied, 3 as neutral and 4-5 as satisfied. Reviews of 1, 2, 3, 4 and 5 give 2,
            // 1 and 2, with an average of 3. With no such questions the average is 0.
            var customerSurveyLike = customerSurveyQuestions.Where(s => s.SurveyType == 1 && s.Reviews >= 1);
            var customerSurveyDissatisfied = customerSurveyLike.Count(s => s.Reviews >= 1 && s.Reviews <= 2);
            var customerSurveyNeutral = customerSurveyLike.Count(s => s.Reviews == 3);
            var customerSurveySatisfied = customerSurveyLike.Count(s => s.Reviews >= 4 && s.Reviews <= 5);
            var avgCustomerSatis = customerSurveyLike.Any() ? customerSurveyLike.Average(s => s.Reviews) : 0;

            // For SurveyType 2 questions with a review of at least 1, this is the percentage that
            // score 4 or more: reviews of 5, 4 and 2 give 2 / 3 * 100 ≈ 66.67. With no such
            // questions it is 0.
            var customerSurveyRecommended = customerSurveyQuestions.Where(s => s.SurveyType == 2 && s.Reviews >= 1);
            var recommendedCount = customerSurveyRecommended.Count(s => s.Reviews >= 4);
            var likelyHoodToRecommendReferral = customerSurveyRecommended.Count() > 0 ? ((double)recommendedCount / customerSurveyRecommended.Count()) * 100 : 0;

            // Customers are grouped by ServiceInquiryInfo, and each key is named through the
            // LeadSourceBreakdown enum; an undefined value gets an empty name. The largest group
            // wins. On a tie, the group whose key appears first in the newest-first list wins,
            // because GroupBy keeps first-appearance order and OrderByDescending is stable.
            var results = customerList
                .GroupBy(c => c.ServiceInquiryInfo)
                .Select(g => new
                {
                    LeadSourceName = Enum.GetName(typeof(Data.Utility.Constants.LeadSourceBreakdown), g.Key) ?? string.Empty,
                    Count = g.Count()
                });

            var leadSourceBreakDownResult = results.OrderByDescending(x => x.Count)?.FirstOrDefault();

            // Same most-frequent rule for PreferredContact, with a null key named as an empty
            // string; its winner feeds PreferredContactMethod.
            var preferredContactCount = customerList
                .GroupBy(c => c.PreferredContact)
                .Select(g => new
                {
                    LeadSourceName = g.Key == null ? string.Empty : Enum.GetName(typeof(PreferredContact), g.Key) ?? string.Empty,
                    Count = g.Count()
                });

            var languageResults = preferredContactCount.OrderByDescending(x => x.Count)?.FirstOrDefault();

            // Same rule for PreferredLanguage, whose winner feeds LanguagePreference.
            var preferredLanguagCount = customerList
               .GroupBy(c => c.PreferredLanguage)
               .Select(g => new
               {
                   LeadSourceName = g.Key == null ? string.Empty : Enum.GetName(typeof(PreferredLanguage), g.Key) ?? string.Empty,
                   Count = g.Count()
               });

            var preferredLanguageResult = preferredLanguagCount.OrderByDescending(x => x.Count)?.FirstOrDefault();

            // ActiveCustomers is the number of customers in the window. LikelihoodReturnProvider
            // is always 0, and ProviderServiceSatisfication repeats the recommendation percentage.
            var customerDto = new CustomerKPIsDto
            {
                ActiveCustomers = customerList.Count,
                SatisfiedCustomers = customerSurveySatisfied,
                DissatisfiedCustomers = customerSurveyDissatisfied,
                NeutralCustomers = customerSurveyNeutral,
                AvgCustomerSatisfication = avgCustomerSatis,
                LikelihoodRecommendReferral = (decimal)likelyHoodToRecommendReferral,
                LikelihoodReturnProvider = 0,
                LeadSourceBreakdown = leadSourceBreakDownResult?.LeadSourceName ?? string.Empty,
                PreferredContactMethod = languageResults?.LeadSourceName ?? string.Empty,
                LanguagePreference = preferredLanguageResult?.LeadSourceName ?? string.Empty,
                ProviderServiceSatisfication = likelyHoodToRecommendReferral
            };

            return customerDto;
        }

        /// <summary>
        /// Copies a referred customer into a new customer owned by currentUserOrParentId, along
        /// with its specialty links, custom-field values, NoteType 1 notes, materials and trail
        /// entries. Returns true without copying when a customer with the same ClientRefId already
        /// belongs to model.ReferToId, and throws when the source customer does not exist. The copy
        /// keeps the source's ClientRefId and Created_at, so both records share the reference.
        /// </summary>
        public async Task<bool> CreateCustomerOnAcceptInBound(InOutBound model, string currentUserOrParentId)
        {
            var clientAccepting = await UnitOfWork.Client.GetQueryable(x => x.Id.Equals(model.CustomerId))
                .AsQueryable()
                .Include(x => x.CustomerCustomFields)
                    .ThenInclude(x => x.CustomFields)
                .Include(x => x.ServiceSpecialty)
                .Include(x => x.Trails)
                .Include(x => x.Notes)
                .Include(x => x.Materials)
                .FirstOrDefaultAsync();

            if (clientAccepting is null)
                throw new Exception("Client not found");

            var isExists = await UnitOfWork.Client.Get(x => x.ClientRefId.Equals(clientAccepting.ClientRefId) && x.UserId.Equals(model.ReferToId));

            if(isExists is not null)
                return true;

            var newClient = new Customer
            {
                AddressLine1 = clientAccepting.AddressLine1 ?? string.Empty,
                AddressLine2 = clientAccepting.AddressLine2 ?? string.Empty,
                CountryCode = clientAccepting.CountryCode ?? string.Empty,
                Email = clientAccepting.Email ?? string.Empty,
                Phone = clientAccepting.Phone ?? string.Empty,
                ClientRefId = clientAccepting.ClientRefId ?? string.Empty,
                CommunicationChannels = clientAccepting.CommunicationChannels,
                Phone2 = clientAccepting.Phone2 ?? string.Empty,
                CountryCode2 = clientAccepting.CountryCode2 ?? string.Empty,
                Created_at = clientAccepting.Created_at,
                DOB = clientAccepting.DOB,
                FirstName = clientAccepting.FirstName ?? string.Empty,
                MiddleName = clientAccepting.MiddleName ?? string.Empty,
                LastName = clientAccepting.LastName ?? string.Empty,
                Gender = clientAccepting.Gender,
                InquiryDate = clientAccepting.InquiryDate,
                InquiryDetails = clientAccepting.InquiryDetails ?? string.Empty,
                IPLogging = clientAccepting.IPLogging,
                Latitude = clientAccepting.Latitude,
                Longitude = clientAccepting.Longitude,
                PhoneWithCountryCode = clientAccepting.PhoneWithCountryCode ?? string.Empty,
                PhoneWithCountryCode2 = clientAccepting.PhoneWithCountryCode2 ?? string.Empty,
                PreferredContact = clientAccepting.PreferredContact,
                PreferredLanguage = clientAccepting.PreferredLanguage,
                PrivacyRegulation = clientAccepting.PrivacyRegulation,
                ServiceIndustryId = clientAccepting.ServiceIndustryId,
                ServiceInquiryInfo = clientAccepting.ServiceInquiryInfo,
                ServiceInquiryInfoWebsite = clientAccepting.ServiceInquiryInfoWebsite,
                IsReferred = clientAccepting.IsReferred,
                UserId = currentUserOrParentId
            };

            // The new customer is saved first so that newClient.Id exists for every copied child
            // row.
            UnitOfWork.Client.Add(newClient);

            await UnitOfWork.SaveChangesAsync();

            var currentServiceSpecialties = clientAccepting.ServiceSpecialty?.ToList();

            if (currentServiceSpecialties is not null && currentServiceSpecialties.Any())
            {
                foreach (var item in currentServiceSpecialties)
                {
                    UnitOfWork.EntitySpecialty.Add(new EntitySpecialty
                    {
                        CustomerId = newClient.Id,
                        SpecialtyId = item.SpecialtyId
                    });
                }
            }

            // For each copied value, the receiving owner's custom field with the same Name and
            // TargetType is reused. If there is none, one is created from the source definition
            // and saved right away so its Id is available, and a later value for the same field
            // then finds it. Each value row is saved on its own, so a failure part way through
            // leaves the earlier ones stored.
            var currentCustomerCustomFields = clientAccepting.CustomerCustomFields?.ToList();

            if(currentCustomerCustomFields is not null && currentCustomerCustomFields.Any())
            {
                foreach (var item in currentCustomerCustomFields)
                {
                    var customField = item.CustomFields;

                    if(customField is not null)
                    {
                        var cfModel = await UnitOfWork.CustomFields.Get(x => x.UserId.Equals(currentUserOrParentId) && x.Name.Equals(customField.Name) && x.TargetType == customField.TargetType);
                        if (cfModel is null)
                        {
                            cfModel = new Models.DB.CustomFields.CustomFields
                            {
                                Name = customField.Name,
                                Type = customField.Type,
                                UserId = currentUserOrParentId,
                                OrderNo = customField.OrderNo,
                                TargetType = customField.TargetType,
                                IsRequired = customField.IsRequired
                            };
                            UnitOfWork.CustomFields.Add(cfModel);
                            await UnitOfWork.SaveChangesAsync();
                        }

                        var customerCF = new CustomerCustomFields
                        {
                            ClientId = newClient.Id,
                            CustomFieldsId = cfModel.Id,
                            Value = item.Value
                        };

                        _ = UnitOfWork.CustomerCustomFields.Add(customerCF);
                        _ = await UnitOfWork.SaveChangesAsync();
                    }
                }
            }

            if (clientAccepting.Notes != null && clientAccepting.Notes.Any())
            {
                foreach (var notes in clientAccepting.Notes)
                {
                    // Only notes with NoteType 1 are copied; other note types remain only on the
                    // source customer.
                    if (notes.NoteType == 1)
                    {
                        UnitOfWork.Notes.Add(new Notes
                        {
                            CustomerId = newClient.Id,
                            Note = notes.Note,
                            NoteType = notes.NoteType,
                            UserId = currentUserOrParentId,
                            CreatedById = notes.CreatedById
                        });
                    }
                }
            }

            if (clientAccepting.Materials != null && clientAccepting.Materials.Any())
            {
                // Materials are copied as new rows that point at the same Path; no file content is
                // touched here.
                foreach (var material in clientAccepting.Materials)
                {
                    UnitOfWork.Materials.Add(new Materials
                    {
                        CustomerId = newClient.Id,
                        Path = material.Path,
                        UserId = currentUserOrParentId,
                        CreatedBy = material.CreatedBy,
                        Name = material.Name,
                        FileExtension = material.FileExtension
                    });
                }
            }

            // Trail entries are copied with their original dates, titles and statuses, now
            // attached to the new customer.
            var currentTrail = clientAccepting.Trails?.ToList();

            if (currentTrail is not null && currentTrail.Any())
            {
                foreach (var item in currentTrail)
                {
                    UnitOfWork.Trail.Add(new Trail
                    {
                        CustomerId = newClient.Id,
                        Notes = item.Notes,
                        ChangedById = item.ChangedById,
                        Comments = item.Comments,
                        Date = item.Date,
                        ReferById = item.ReferById,
                        ReferToId = item.ReferToId,
                        Type = item.Type,
                        Title = item.Title,
                        Status = item.Status,
                    });
                }
            }

            // Commits the staged specialty links, notes, materials and trail rows together and
            // returns the result of the save.
            return await UnitOfWork.SaveChangesAsync();
        }
    }
}
