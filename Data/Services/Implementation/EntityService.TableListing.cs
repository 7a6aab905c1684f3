/*
 * Returns one page of user-entity rows owned by an admin, of either the entity or the individual
 * type, shaped for table display. It builds a filtered EF Core query, fills the table's
 * display-field configuration, applies an optional name or category search, then orders and pages
 * the results. For the loaded page it batch-loads related rows once instead of per row:
 * specialties for every type, plus linked providers for entities, or linked addresses, address
 * specialties and sibling rows for individuals. Each row is then mapped with a localized creation
 * time, flattened address fields, an avatar fallback and an average rating. Paging totals are
 * written into the same search object that is returned.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Models;
using Models.DB.CustomFields;
using Models.DB.Users;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.CustomFields;
using Models.Dto.Roles;
using Models.Dto.User;
using Models.Utility.Constants;
using Models.VM;
using CustomFieldsTypes = Models.Utility.Constants.CustomFieldsTypes;

namespace Data.Services.Implementation;

public partial class EntityService : BaseService, IEntityService
{
	public async Task<SearchPage<EntitySPSearchFilter>> SPEntitiesLists(string adminId, Data.Utility.Constants.EntityTypes entityType, int? userStatus, string entityId,
		bool isEntity, SearchPage<EntitySPSearchFilter> search)
	{
		try
		{
			// The timezone and the date and time formats come from the current token and are only
			// used to render Created_at for each row.
			var timezone = _jwtService.ExtractTimezone();
			var dateFormat = _jwtService.ExtractDateFormat();
			var timeFormat = _jwtService.ExtractTimeFormat();

			var commonCfDto = new TableDisplayFieldsDto<UserEntityBasicDetails>();

			// The query keeps rows owned by adminId with the requested type and excludes deleted
			// entities; split-query mode issues separate SQL for each included collection.
			IQueryable<UserEntity?> query = UnitOfWork.UserEntity
				.GetQueryable(x => x.UserId.Equals(adminId) && x.Entity.Status != (int)Data.Utility.Constants.UserStatus.Deleted && x.EntityType == (int)entityType)
				.Include(x => x.Entity)
				.Include(x => x.EntityAddresses).ThenInclude(x => x.EntityAddressSpecialties).ThenInclude(x => x.EntitySpecialty)
				.Include(x => x.Category)
				.Include(x => x.CreatedBy)
				.Include(x => x.EntitySpecialties).ThenInclude(x => x.Specialty)
				.Include(x => x.CustomerSurvey).ThenInclude(x => x.CustomerSurveyQuestions)
				.AsNoTracking()
				.AsSplitQuery();


			if (userStatus.HasValue)
				query = query.Where(x => x.Entity != null && x.Entity.Status == (int)userStatus);

			// The row whose EntityId equals entityId is excluded from the list.
			if (isEntity)
				query = query.Where(x => !x.EntityId.Equals(entityId));

			// Fills commonCfDto with the display fields for the custom-field type matching
			// entityType; it runs before the empty check, so even an empty result carries this
			// configuration.
			await _tableConfigurationService.Get<UserEntityBasicDetails, UserEntity>(
				entityType == Data.Utility.Constants.EntityTypes.Entity ? CustomFieldsTypes.Entity : CustomFieldsTypes.Individual, 
				entityId,
				commonCfDto, query, true);

			// This is a synchronous database call; an empty match returns early with only the
			// display-field configuration, and count and paging values stay as they came in.
			if (!query.Any())
			{
				search.Data = commonCfDto;
				return search;
			}

			if (!string.IsNullOrEmpty(search.SearchTerm))
			{
				switch (search.FilterBy)
				{
					case EntitySPSearchFilter.Name:
						{
							// The term is lowered and trimmed, then matched against the first
							// name, the last name, or "first last"; for example "ann lee" matches
							// FirstName "Ann", LastName "Lee" only through the combined form.
							var searchTerm = search.SearchTerm.ToLower().Trim();
							query = query.Where(x => x.Entity != null && ((x.Entity.FirstName != null && x.Entity.FirstName.ToLower().Contains(searchTerm)) ||
													 (x.Entity.LastName != null && x.Entity.LastName.ToLower().Contains(searchTerm)) ||
													 (x.Entity.FirstName != null && x.Entity.LastName != null && (x.Entity.FirstName.ToLower().Trim() + " " + x.Entity.LastName.ToLower().Trim())
														 .Contains(searchTerm))));
							break;
						}
					case EntitySPSearchFilter.Category:
						// Category matching lowercases both sides but does not trim the term.
						query = query.Where(x => x.Category != null && x.Category.Name.ToLower().Contains(search.SearchTerm.ToLower()));
						break;
				}
			}

			// Statuses rank 1→0, 2→1, 3→3, 4→4 and any other value→2, so statuses 3, 7 and 1 sort
			// as 1, 7, 3; ties are broken by first name.
			var userEntities =
				query.OrderBy(x => (x.Entity.Status == 1 ? 0 : x.Entity.Status == 2 ? 1 : x.Entity.Status == 3 ? 3 : x.Entity.Status == 4 ? 4 : 2))
					.ThenBy(x => x.Entity.FirstName)
					.Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize);

			var userEntitiesList = await userEntities.ToListAsync();

			var userEntityBasicDetails = new List<UserEntityBasicDetails>();

			// The ids of the loaded page drive the batch queries below, which become IN filters
			// rather than one query per row.
			var userEntityIds = userEntitiesList.Select(x => x.Id);

			var spEntityActiveMultipleSpecialties = (await UnitOfWork.EntitySpecialty
				.GetQueryable(x => x.UserEntityId != null &&
								   userEntityIds.Contains((long)x.UserEntityId))
				.AsNoTracking()
				.Include(x => x.Specialty)
				.AsQueryable()
				.ToListAsync());

			var serviceProviders = Array.Empty<long>();

			var spLinkedEntityAddress = Array.Empty<SPLinkedEntityAddress>();
			var spLinkedEntityAddressSpecialty = Array.Empty<SPLinkedEntityAddressSpecialty>();

			var entityLinkedServiceProviders = new List<UserEntity>();
			var spLinkedEntityEntity = new List<UserEntity>();

			if (entityType == Data.Utility.Constants.EntityTypes.Entity)
			{
				var entityIds = userEntitiesList.Select(x => x.EntityId);

				entityLinkedServiceProviders = UnitOfWork.UserEntity
					.GetQueryable(x =>
						entityIds.Contains(x.EntityLinkId))
					.AsNoTracking()
					.Include(x => x.Entity)
					.ToList();
			}
			else if (entityType == Data.Utility.Constants.EntityTypes.Individual)
			{
				// Service-provider ids here are the UserEntity Ids of the page's individual rows.
				serviceProviders = userEntitiesList.Select(x => x.Id).ToArray();

				spLinkedEntityAddress = UnitOfWork.SPLinkedEntityAddress
					.GetQueryable(x => serviceProviders.Contains(x.ServiceProviderId))
					.Include(x => x.EntityAddress)
					.AsNoTracking()
					.ToArray();

				spLinkedEntityAddressSpecialty = UnitOfWork.SPLinkedEntityAddressSpecialty
					.GetQueryable(x => spLinkedEntityAddress.Select(a => a.Id).Contains(x.SPLinkedEntityAddressId))
					.AsNoTracking()
					.Include(x => x.ServiceProviderSpecialty).ThenInclude(x => x.Specialty)
					.ToArray();

				var spEntitiesLinkedIds = userEntitiesList.Select(x => x.EntityId);

				spLinkedEntityEntity = UnitOfWork.UserEntity
					.GetQueryable(x => spEntitiesLinkedIds.Contains(x.EntityId))
					.AsNoTracking()
					.Include(x => x.Entity)
					.ToList();
			}

			foreach (var item in userEntitiesList)
			{
				var mapped = Mapper.Map<UserEntityBasicDetails>(item);
				mapped.Created_at = TimeZoneConverter.ConvertToTimezone(item.Created_at, timezone)
					.ToString(dateFormat + " " + timeFormat);

				if (item.EntityType == (int)Data.Utility.Constants.EntityTypes.Entity)
				{
					// Addresses are ordered by Index, and the first address of Type 1 supplies the
					// flat address fields; City, State and County fall back to 0 when there is
					// none.
					mapped.EntityAddresses = item.EntityAddresses.OrderBy(c => c.Index).Select(x => Mapper.Map<EntityAddressDto>(x)).ToArray();
					mapped.AddressLine1 = mapped.EntityAddresses.FirstOrDefault(x => x.Type == 1)?.AddressLine1;
					mapped.AddressLine2 = mapped.EntityAddresses.FirstOrDefault(x => x.Type == 1)?.AddressLine2;
					mapped.Latitude = mapped.EntityAddresses.FirstOrDefault(x => x.Type == 1)?.Latitude;
					mapped.Longitude = mapped.EntityAddresses.FirstOrDefault(x => x.Type == 1)?.Longitude;
					mapped.City = mapped.EntityAddresses.FirstOrDefault(x => x.Type == 1)?.City ?? 0;
					mapped.State = mapped.EntityAddresses.FirstOrDefault(x => x.Type == 1)?.State ?? 0;
					mapped.County = mapped.EntityAddresses.FirstOrDefault(x => x.Type == 1)?.County ?? 0;
					// Collects the status of each provider whose EntityLinkId points at this
					// entity, as strings.
					mapped.EntityServiceProviders = entityLinkedServiceProviders.Where(x => x.EntityLinkId == item.EntityId).Select(x => x.Entity)
						.Select(c => c.Status.ToString()).ToArray();
				}
				else if (item.EntityType == (int)Data.Utility.Constants.EntityTypes.Individual)
				{
					mapped.EntityLinkId = item.EntityLinkId;

					List<SPEntityAddressSpecialtyVM> SPLinkedEntityEntityAddressSpecialtyList = new();
					// Each linked address of this provider becomes one entry holding its
					// EntityAddressId, or 0, and the specialty ids attached to that link.
					foreach (var linkedItem in spLinkedEntityAddress.Where(x => x.ServiceProviderId.Equals(item.Id)))
					{
						var specialtyIds = spLinkedEntityAddressSpecialty.Where(x => x.SPLinkedEntityAddressId.Equals(linkedItem.Id))
							.Select(x => x.ServiceProviderSpecialty).Select(x => x.SpecialtyId).ToArray();

						SPLinkedEntityEntityAddressSpecialtyList.Add(new SPEntityAddressSpecialtyVM()
						{
							LinkEntityAddressId = linkedItem.EntityAddressId ?? 0,
							SpecialtyId = specialtyIds.ToArray()
						});
					}

					mapped.LinkEntityAddressesIds = SPLinkedEntityEntityAddressSpecialtyList.ToArray();

					// The first linked address supplies the flat address fields; without one, the
					// mapped values are left as they are.
					var eAddress = spLinkedEntityAddress.FirstOrDefault(x => x.ServiceProviderId.Equals(item.Id))?.EntityAddress;

					if (eAddress != null)
					{
						mapped.AddressLine1 = eAddress?.AddressLine1 ?? "hello";
						mapped.AddressLine2 = eAddress?.AddressLine2;
						mapped.Latitude = eAddress?.Latitude;
						mapped.Longitude = eAddress?.Longitude;
						mapped.City = eAddress?.City ?? 0;
						mapped.State = eAddress?.State ?? 0;
						mapped.County = eAddress?.County ?? 0;
					}

					mapped.ServiceProviderEntity = spLinkedEntityEntity.Where(x => x.EntityId == item.EntityId).Select(x => x.Entity).Select(c => c.Status.ToString())
						.FirstOrDefault();
				}

				// Without a profile image an avatar URL is built from the name: for entity rows,
				// spaces in the first name become '+', and the last name is appended with a
				// leading '+', so "Ann Marie" "Lee" gives "Ann+Marie+Lee". A null first name uses
				// the email's local part instead. The entity is untracked, so this change is not
				// saved here.
				if (string.IsNullOrEmpty(item.Entity.ProfileImage))
				{
					var firstName = item.EntityType == (int)Data.Utility.Constants.EntityTypes.Entity
						? item?.Entity?.FirstName?.Replace(" ", "+")
						: item.Entity.FirstName;
					var lastName = item?.Entity.LastName != null ? "+" + item?.Entity.LastName : string.Empty;

					var avatarName = item.Entity.FirstName != null ? firstName + lastName : item?.Entity.Email?.Split("@")[0];
					item.Entity.ProfileImage = $"https://ui-avatars.com/api/?name={avatarName}&size=330";
				}

				// Entity Basic
				mapped.Category = Mapper.Map<CategoryDto>(item.Category);
				// EntitySpecialties is set only when the batch query found specialties for this
				// row.
				var specialties = spEntityActiveMultipleSpecialties.Where(x => x.UserEntityId == item.Id);
				if (specialties.Any()) mapped.EntitySpecialties = Mapper.Map<EntitySpecialtyDto[]>(specialties);

				// Each survey contributes the Reviews value of its first question; null values and
				// surveys without questions are dropped. Reviews of 4, 5 and null average to 4.5,
				// capped at 5, and no reviews gives 0.
				var ratingList = item.CustomerSurvey?.Select(x => x.CustomerSurveyQuestions.FirstOrDefault()).ToList()?.Select(x => x?.Reviews)
					.Where(x => x != null).Select(x => (int)x).ToList();
				var rating = ratingList != null && ratingList.Any() ? Math.Min(ratingList.Average(), 5) : 0;
				mapped.Rating = rating;
				mapped.TotalRating = rating;

				userEntityBasicDetails.Add(mapped);
			}

			// Count runs a second query over the full filtered set; 23 rows with a page size of 10
			// give 3 pages, and on page 3 HasNext is false.
			search.TotalCount = query.Count();
			search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
			search.HasNext = search.CurrentPage < search.TotalPages;
			search.HasPrevious = search.CurrentPage > 1;
			// This re-sort orders only the current page, after paging, by profile image
			// descending.
			userEntityBasicDetails = userEntityBasicDetails.OrderByDescending(x => x.Entity.ProfileImage).ToList();
			commonCfDto.Data = userEntityBasicDetails;
			search.Data = commonCfDto;
			return search;
		}
		catch (Exception)
		{
			// Rethrows unchanged, keeping the original stack trace.
			throw;
		}
	}
}
