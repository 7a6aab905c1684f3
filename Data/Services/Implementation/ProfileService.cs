/*
 * Reads and updates a user's profile settings: the cover image catalog grouped by kind, social
 * links, profile and cover images, MFA flags, and the MFA and auto-logout timeouts. Each method
 * loads entities through the inherited UnitOfWork, changes tracked properties in place and commits
 * them with SaveChangesAsync. The first four methods let exceptions reach the caller. The MFA and
 * session methods catch any exception and return it as a ResponseType with status 500 and the
 * exception's message.
 */
namespace Data.Services.Implementation;

public class ProfileService: BaseService, IProfileService
{
    /// <summary>
    /// Stores uploaded profile photos and returns the path that is then saved on the user.
    /// </summary>
    private readonly Contract.IFileService fileService;
    private readonly Contract.IAttachmentService attachmentService;
    /// <summary>
    /// Supplies "ApiBaseUrl", which is put in front of each cover image's stored relative path.
    /// </summary>
    private readonly IConfiguration configuration;
    public ProfileService(Contract.IFileService fileService, Contract.IAttachmentService attachmentService, IConfiguration configuration)
    {
        this.fileService = fileService;
        this.attachmentService = attachmentService;
        this.configuration = configuration;
    }
    public IEnumerable<CoverImagesWithType> GetAllCoverImages()
    {
        // Loads the catalog once and then filters it in memory three times, so every group comes
        // from the same snapshot.
        var data = UnitOfWork.CoverImages.GetAll();
        // Builds exactly three groups in the fixed order Gradient, Texture, Solid, matching
        // ImageType by case-sensitive ordinal comparison. An image with any other type string
        // appears in no group, and a null ImageType throws. With base "X" and Path "covers/a.png",
        // Path becomes "X/covers/a.png"; if "ApiBaseUrl" is not set, the indexer yields null and
        // the result is "/covers/a.png".
        return new List<CoverImagesWithType>{
            new CoverImagesWithType(){
                ImageType="Gradient",Images=data.Where(x=>x.ImageType.Equals("Gradient")).Select(x=>new CoverImagesDto(){Color=x.Color,Id=x.Id,ImageType=x.ImageType,Path=configuration["ApiBaseUrl"]+"/"+x.Path}).ToArray()},
            new CoverImagesWithType(){
                ImageType="Texture",Images=data.Where(x=>x.ImageType.Equals("Texture")).Select(x=>new CoverImagesDto(){Color=x.Color,Id=x.Id,ImageType=x.ImageType,Path=configuration["ApiBaseUrl"]+"/"+x.Path}).ToArray()
            },
            new CoverImagesWithType(){
                ImageType="Solid",Images=data.Where(x=>x.ImageType.Equals("Solid")).Select(x=>new CoverImagesDto(){Color=x.Color,Id=x.Id,ImageType=x.ImageType,Path=configuration["ApiBaseUrl"]+"/"+x.Path}).ToArray()
            }
        };
    }
    /// <summary>
    /// Upserts the user's single social-links row, using Get to find an existing one. It returns
    /// SaveChangesAsync's result.
    /// </summary>
    public async Task<bool> AddNUpdateSocialLinks(UserSocialLinksDto dto,string userId){
        var socialLinks=await UnitOfWork.UserSocialLinks.Get(x=>x.UserId.Equals(userId));
        if(socialLinks==null){
            // On insert, the whole dto is mapped and then UserId is forced to the caller's id, so
            // a UserId inside the dto cannot attach links to another user.
            var createSocialLink=Mapper.Map<UserSocialLinks>(dto);
            createSocialLink.UserId=userId;
            UnitOfWork.UserSocialLinks.Add(createSocialLink);
        }
        else{
            // On update, only these four link fields are copied and any other dto values are
            // ignored.
            socialLinks.WebLink=dto.WebLink;
            socialLinks.FacebookLink=dto.FacebookLink;
            socialLinks.TwitterLink=dto.TwitterLink;
            socialLinks.LinkedInLink=dto.LinkedInLink;
            UnitOfWork.UserSocialLinks.Update(socialLinks);
        }
        return await UnitOfWork.SaveChangesAsync();
    }
    public async Task<bool> UpdateProfileImg(VM.ProfileImgVM vm, string serverPath, string userId)
    {
        // The user is checked before uploading, so no file is written for an unknown id.
        var user=await UnitOfWork.User.Get(x=>x.Id.Equals(userId));
        if(user==null){
            throw new Exception(Data.Utility.Constants.ExceptionErrors.UserNotFound);
        }
        // Saves the photo under serverPath/uploads. The returned path is used three times: on an
        // Attachments record, and on both ProfileImage and ProfileImagePath.
        var filePath = await fileService.Upload(vm.Photo, Path.Combine(serverPath, "uploads"));
        await attachmentService.Add(new Attachments(){Path=filePath, UserId=userId});
        user.ProfileImage=filePath;
        user.ProfileImagePath=filePath;
        return await UnitOfWork.SaveChangesAsync();
    }
    public async Task<bool> UpdateProfileCover(VM.ProfileCoverVM vm, string userId)
    {
        var user=await UnitOfWork.User.Get(x=>x.Id.Equals(userId));
        if(user==null){
            throw new Exception(Data.Utility.Constants.ExceptionErrors.UserNotFound);
        }
        // Selects a cover from the catalog by id. The id is validated even when it equals the
        // current one, so an unknown id throws before any comparison.
        var coverImage=await UnitOfWork.CoverImages.Get(x=>x.Id==vm.CoverPhoto);
        if(coverImage==null){
            throw new Exception("Cover Image not found");
        }
        bool hasUserImageChanged=false;        
        if(user.CoverImagesId != vm.CoverPhoto){
            hasUserImageChanged=true;
            user.CoverImagesId=vm.CoverPhoto;
        }
        // Returns true without touching the database when the selected cover is already the
        // user's. Otherwise it returns the save result.
        return hasUserImageChanged? await UnitOfWork.SaveChangesAsync() : true;
    }

    /// <summary>
    /// Toggles enforced MFA for an admin and all users under that admin based on the request.
    /// </summary>
    /// <param name="request">The request containing information on whether to enable or disable enforced MFA.</param>
    /// <returns>A task that returns a ResponseType object indicating the result of the operation.</returns>
    public async Task<ResponseType> ToggleEnforcedMfa(ToggleMfaRequest request)
    {
        try
        {
            // request.userId names the admin whose setting is enforced.
            var admin= await UnitOfWork.User.Get(x=>x.Id.Equals(request.userId));
            if(admin==null){
                throw new Exception(Data.Utility.Constants.ExceptionErrors.UserNotFound);
            }
            admin.Is2FaEnabled=request.IsMfa;
            // Only users whose ParentId is this admin's id are affected; users below those
            // children are not changed.
            var users = await UnitOfWork.User.GetQueryable(query => query.ParentId == admin.Id).ToListAsync();
            if(users.Count > 0){
                foreach(var user in users){
                    user.Is2FaEnabled = request.IsMfa;
                }
                // When children exist, the admin and all the children are committed here, and the
                // next save then commits whatever is left. When there are no children, only the
                // next save runs.
                await UnitOfWork.SaveChangesAsync();
            }
            await UnitOfWork.SaveChangesAsync();
            // Reports 200 whenever both saves complete without throwing; the boolean results of
            // SaveChangesAsync are not checked.
            return new ResponseType()
            {
                StatusCode = StatusCodes.Status200OK,
                Message = request.IsMfa ? "You have successfully turned on the MFA for all users!" : "You have successfully turned off the MFA for all users!"
            };
        }
        catch (Exception ex)
        {
            // Any failure, including the user-not-found exception above, becomes a 500 whose
            // message is the exception text.
            return new ResponseType()
            {
                StatusCode = StatusCodes.Status500InternalServerError,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Enables Multi-Factor Authentication (MFA) for a user based on the provided request.
    /// </summary>
    /// <param name="request">The request containing the user ID.</param>
    /// <returns>A task that returns a <see cref="ResponseType"/> object indicating the success or failure of the operation.</returns>
    public async Task<ResponseType> EnableMfa(EnableDisableMfaRequest request)
    {
        try
        {
            var user= await UnitOfWork.User.Get(x=>x.Id.Equals(request.userId));
            if(user==null){
                throw new Exception(Data.Utility.Constants.ExceptionErrors.UserNotFound);
            }
            // Sets IsAdmin2FaConfigured, not Is2FaEnabled, so the enforcement flag set by
            // ToggleEnforcedMfa is left as it is.
            user.IsAdmin2FaConfigured=true;
            await UnitOfWork.SaveChangesAsync();
            return new ResponseType()
            {
                StatusCode = StatusCodes.Status200OK,
                Message = "You have successfully enabled the MFA"
            };
        }
        catch (Exception ex)
        {
            return new ResponseType()
            {
                StatusCode = StatusCodes.Status500InternalServerError,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Disables the Multi-Factor Authentication (MFA) for a user.
    /// </summary>
    /// <param name="request">The request containing the user ID.</param>
    /// <returns>A task that returns a ResponseType indicating the success or failure of the operation.</returns>
    public async Task<ResponseType> DisableMfa(EnableDisableMfaRequest request)
    {
        try
        {
            var user= await UnitOfWork.User.Get(x=>x.Id.Equals(request.userId));
            if(user==null){
                throw new Exception(Data.Utility.Constants.ExceptionErrors.UserNotFound);
            }
            // Clears only IsAdmin2FaConfigured; Is2FaEnabled is not changed here.
            user.IsAdmin2FaConfigured=false;
            await UnitOfWork.SaveChangesAsync();
            return new ResponseType()
            {
                StatusCode = StatusCodes.Status200OK,
                Message = "You have successfully disabled the MFA"
            };
        }
        catch (Exception ex)
        {
            return new ResponseType()
            {
                StatusCode = StatusCodes.Status500InternalServerError,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Configures the MFA (Multi-Factor Authentication) session for a user.
    /// </summary>
    /// <param name="request">The request object containing the user ID and the MFA timeout type.</param>
    /// <returns>A task that returns a <see cref="ResponseType"/> indicating the result of the configuration operation.</returns>
    public async Task<ResponseType> ConfigureMfaSessionAsync(ConfigureMfaSessionRequest request)
    {
        try
        {
            var user= await UnitOfWork.User.Get(x=>x.Id.Equals(request.userId));
            if(user==null){
                throw new Exception(Data.Utility.Constants.ExceptionErrors.UserNotFound);
            }
            // TimeoutType 0 gives Never and every other value gives TimeBased. The timeout itself
            // is stored only when the value is exactly 1, so a value of 2 results in TimeBased
            // with a null MfaTimeout.
            user.MfaTimeoutType=request.TimeoutType==0?TimeoutTypeEnum.Never : TimeoutTypeEnum.TimeBased;
            if(request.TimeoutType==1){
                // Timeout is stored as its string form; for example, 30 becomes "30".
                user.MfaTimeout=request.Timeout.ToString();
            }else{
                // Clears any earlier timeout so that a Never setting carries no stale value.
                user.MfaTimeout=null;
            }
            await UnitOfWork.SaveChangesAsync();

            return new ResponseType()
            {
                StatusCode = StatusCodes.Status200OK,
                Message = "MFA session timeout setting updated successfully!"
            };
        }
        catch (Exception ex)
        {
            return new ResponseType()
            {
                StatusCode = StatusCodes.Status500InternalServerError,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Configures the logout session for a user.
    /// </summary>
    /// <param name="request">The request containing user ID and logout session configuration details.</param>
    /// <returns>A task that returns a response indicating the status of the operation.</returns>
    public async Task<ResponseType> ConfigureLogoutSessionAsync(ConfigureLogoutSessionRequest request)
    {
        try
        {
            var user= await UnitOfWork.User.Get(x=>x.Id.Equals(request.userId));
            if(user==null){
                throw new Exception(Data.Utility.Constants.ExceptionErrors.UserNotFound);
            }
            // This uses the same 0/1 scheme as the MFA timeout. Any value other than 0 becomes
            // TimeBased, but hour and minute are kept only for 1.
            user.LogoutTimeoutType=request.LogoutTimeoutType==0?LogoutTimeoutTypeEnum.Never : LogoutTimeoutTypeEnum.TimeBased;
            if(request.LogoutTimeoutType==1){
                // Hour and minute are stored separately as strings; for example, Hour 2 and Minute
                // 15 are saved as "2" and "15".
                user.LogoutTimeoutHour=request.Hour.ToString();
                user.LogoutTimeoutMinute=request.Minute.ToString();
            }else{
                // Both parts are cleared together, so a non-timed setting leaves neither an hour
                // nor a minute behind.
                user.LogoutTimeoutHour=null;
                user.LogoutTimeoutMinute=null;
            }
            await UnitOfWork.SaveChangesAsync();

            return new ResponseType()
            {
                StatusCode = StatusCodes.Status200OK,
                Message = "Auto logout (for inactivity) settings updated successfully!"
            };
        }
        catch (Exception ex)
        {
            // Errors are returned as a 500 response rather than thrown, matching the other MFA and
            // session methods.
            return new ResponseType()
            {
                StatusCode = StatusCodes.Status500InternalServerError,
                Message = ex.Message
            };
        }
    }
}
