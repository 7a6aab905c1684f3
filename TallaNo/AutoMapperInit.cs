/*
 * Builds the single AutoMapper configuration that maps database entities, DTOs and view models to
 * one another, and returns a mapper created from it. Most pairs are registered through AddMap,
 * which creates both the forward and the reverse map and can apply optional member rules to either
 * side. A few pairs are registered directly with CreateMap, so they map in one direction only, and
 * RoleAccess names are filled in by a custom resolver that reads a constant list. Every map is
 * declared inside one configuration callback, so the configuration is complete before the Mapper
 * is created.
 */
using AutoMapper;
using static Data.Utility.Constants;
using Models.DB;
using Models.DB.CategoriesSpecialty;
using Models.DB.Clients;
using Models.DB.Customers;
using Models.DB.CustomFields;
using Models.DB.Organizations;
using Models.DB.Roles;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.CategoriesSpeciality;
using Models.Dto.Clients;
using Models.Dto.CustomFields;
using Models.Dto.Roles;
using Models.Dto.User;
using Models.VM;
using System.Linq;
using CategoryDto = Models.Dto.CategoriesSpecialty.CategoryDto;
using LocationDto = Models.Dto.User.LocationDto;
using RoleDto = Models.Dto.Roles.RoleDto;

namespace TallaNo
{
    /// <summary>
    /// Holds the mapping setup; InitMappings is meant to be called once to get the shared IMapper.
    /// </summary>
    public class AutoMapperInit
    {
        public static IMapper InitMappings()
        {
            // All registrations must happen inside this lambda, because a MapperConfiguration
            // cannot take new maps once it has been built.
            var config = new MapperConfiguration(cfg =>
            {
                AddMap<Location, LocationDto>(cfg);
                AddMap<Location, LocationVM>(cfg);

                AddMap<Category, CategoryDto>(cfg);

                AddMap<Specialty, SpecialtyDto>(cfg);
                AddMap<Specialty, SpecialtyVM>(cfg);

                AddMap<EmergencyContact, EmergencyContactDto>(cfg);
                // The DTO's ServiceIndustry is filled from the entity's ServiceIndustryId, as
                // their names differ; the reverse CustomerDto to Customer map gets no such rule,
                // because no destination callback is passed.
                AddMap<Customer, CustomerDto>(cfg, map => map.ForMember(dest => dest.ServiceIndustry, opt => opt.MapFrom(src => src.ServiceIndustryId)));
                AddMap<Customer, CustomerVM>(cfg);

                AddMap<User, Me>(cfg);
                AddMap<UserSocialLinks, UserSocialLinksDto>(cfg);

                // The view model is the source here, so AddMap also registers User to ProfileVM as
                // the reverse direction.
                AddMap<ProfileVM, User>(cfg);
                AddMap<Category, CategoriesVM>(cfg);
                AddMap<UserEntity, UserEntityFullDetailsDto>(cfg);
                AddMap<EntitySpecialty, EntitySpecialtyDto>(cfg);

                AddMap<InOutBound, InOutBoundDto>(cfg);

                AddMap<Notification, NotificationDto>(cfg);

                AddMap<Attachments, AttachmentDto>(cfg);

                AddMap<Organization, OrganizationVM>(cfg);
                AddMap<Organization, OrganizationDto>(cfg);

                AddMap<Role, RoleDto>(cfg);
                AddMap<Role, RoleNameOnlyDto>(cfg);
                AddMap<User, TeamDto>(cfg);
                AddMap<User, UserNameOnly>(cfg);
                AddMap<Role, RolesWithDisplayNameDto>(cfg);

                AddMap<Notes, NotesCustomerVM>(cfg);
                AddMap<Notes, NotesEntityVM>(cfg);
                // Registered with CreateMap rather than AddMap, so NotesDto has no reverse map
                // back to Notes.
                cfg.CreateMap<Notes, NotesDto>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                    .ForMember(dest => dest.Note, opt => opt.MapFrom(src => src.Note))
                    .ForMember(dest => dest.NoteType, opt => opt.MapFrom(src => src.NoteType))
                    .ForMember(dest => dest.User, opt => opt.MapFrom(src => src.User))
                    .ForMember(dest => dest.CreatedBy, opt => opt.MapFrom(src => src.CreatedBy));

                AddMap<Notes, NotesVM>(cfg);
                AddMap<User, UserBasicDetails>(cfg);
                AddMap<User, UserMinimalDetails>(cfg);

                AddMap<CoverImages, CoverImagesDto>(cfg);
                AddMap<Settings, SettingsDto>(cfg);
                AddMap<EntityRequest, EntityRequestDto>(cfg);
                AddMap<UserEntity, Request_UserEntityDto>(cfg);
                AddMap<User, Request_UserDto>(cfg);
                AddMap<UserEntity, UserEntityBasicDetails>(cfg, map =>
                {
                    // When Entity is null the Email becomes an empty string, so mapping a
                    // UserEntity without a loaded Entity does not throw.
                    map.ForMember(dest => dest.Email, opt => opt.MapFrom(src => src.Entity != null ? src.Entity.Email : ""));
                });
                AddMap<Appointment, AppointmentVM>(cfg);
                AddMap<Visits, VisitVM>(cfg);
                // Trail maps to TrailDto in one direction only, and each member is listed
                // explicitly.
                cfg.CreateMap<Trail, TrailDto>()
                   .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                   .ForMember(dest => dest.Title, opt => opt.MapFrom(src => src.Title))
                   .ForMember(dest => dest.Date, opt => opt.MapFrom(src => src.Date))
                   .ForMember(dest => dest.Type, opt => opt.MapFrom(src => src.Type))
                   .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.Status))
                   .ForMember(dest => dest.Comments, opt => opt.MapFrom(src => src.Comments))
                   .ForMember(dest => dest.Notes, opt => opt.MapFrom(src => src.Notes));

                AddMap<EntityRequest, RequestDto>(cfg);
                AddMap<User, UserReferDto>(cfg);
                AddMap<UserEntity, ReferralEntityDetails>(cfg);
                AddMap<Materials, MaterialDto>(cfg);
                AddMap<Category, CategoriesReferralDto>(cfg);
                AddMap<Specialty, SpecialtyReferralDto>(cfg);
                AddMap<User, TrailReferUserDetail>(cfg);
                // The source is itself a mapped DTO, so this map can be chained after a UserEntity
                // to UserEntityBasicDetails mapping.
                AddMap<UserEntityBasicDetails, TrailReferUserEntityDetails>(cfg);


                AddMap<CustomFields, CustomFieldVM>(cfg);
                AddMap<CustomFields, CustomFieldActiveVM>(cfg);
                // CustomerCustomFields and EntityCustomFields both target CustomFieldsValueDto, so
                // AddMap also creates a reverse map from that one DTO into each of the two entity
                // types.
                AddMap<CustomerCustomFields, CustomFieldsValueDto>(cfg);
                AddMap<EntityCustomFields, CustomFieldsValueDto>(cfg);
                AddMap<CustomFields, CustomFieldsDto>(cfg);
                AddMap<CustomerCustomFields, CustomerCustomFieldsDto>(cfg);
                AddMap<EntityCustomFields, NetworkCustomFieldsDto>(cfg);

                AddMap<EntityAddress, UserAddressVM>(cfg);
                AddMap<Entity_SPMapDetails, EntityMapDetails>(cfg);

                AddMap<EntityLocation, UserEntityLocationDto>(cfg);

                // Name has no matching source member and is computed by RoleAccessNameResolver
                // from AccessId.
                cfg.CreateMap<RoleAccess, RoleAccessDto>()
                    .ForMember(dest => dest.Name, opt => opt.MapFrom<RoleAccessNameResolver>());

                cfg.CreateMap<EntityAddress, EntityAddressDto>();
            });
            var mapper = new Mapper(config);
            return mapper;
        }

        /// <summary>
        /// Registers TSource to TDest and TDest to TSource, running configureSource on the forward
        /// expression and configureDestination on the reverse one when they are given.
        /// </summary>
        private static AddMapResult<TSource, TDest> AddMap<TSource, TDest>(IMapperConfigurationExpression cfg, Action<IMappingExpression<TSource, TDest>>? configureSource = null, Action<IMappingExpression<TDest, TSource>>? configureDestination = null)
        {
            var sourceExpression = cfg.CreateMap<TSource, TDest>();
            if (configureSource != null)
            {
                configureSource(sourceExpression);
            }
            // The reverse map is created even when configureDestination is null, so any custom
            // rule on the forward map has no counterpart going back.
            var destinationExpression = cfg.CreateMap<TDest, TSource>();
            if (configureDestination != null)
            {
                configureDestination(destinationExpression);
            }
            return new AddMapResult<TSource, TDest>
            {
                Source = sourceExpression,
                Destination = destinationExpression
            };
        }
    }
    /// <summary>
    /// Carries the forward and reverse mapping expressions that one AddMap call created.
    /// </summary>
    internal class AddMapResult<TSource, TDest>
    {
        public required IMappingExpression<TSource, TDest> Source { get; set; }
        public required IMappingExpression<TDest, TSource> Destination { get; set; }
    }
    /// <summary>
    /// Turns a RoleAccess's AccessId into a display name by looking it up in the constant
    /// RoleAccesses list.
    /// </summary>
    internal class RoleAccessNameResolver : IValueResolver<RoleAccess, RoleAccessDto, string>
    {
        public string Resolve(RoleAccess source, RoleAccessDto destination, string destMember, ResolutionContext context)
        {
            // The first entry whose Id equals AccessId wins; if none matches, access is null and
            // the result is an empty string rather than null.
            var access = RoleAccesses.RoleAccessList.FirstOrDefault(ra => ra.Id == source.AccessId);
            return access?.Name ?? string.Empty;
        }
    }
}
