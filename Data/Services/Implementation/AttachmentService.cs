/*
 * Stores uploaded files through the injected file service and records each one as an Attachments
 * row through the shared unit of work, returning the new row's key. The upload methods first hand
 * the file to the file service, then pass the returned path to Add, so a row is written only after
 * the upload call returns. DeleteAttachment does the reverse: it removes the file under the given
 * server path, then the row through Delete.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Models.DB;
using Models.Dto;
using System.Linq.Expressions;

namespace Data.Services.Implementation
{
    public class AttachmentService(IFileService fileService) : BaseService, IAttachmentService
    {
        private readonly IFileService fileService = fileService;
        public async Task<long> Add(Attachments model)
        {
            UnitOfWork.Attachments.Add(model);
            await UnitOfWork.SaveChangesAsync();
            return model.Id;
        }

        public async Task<Attachments> GetById(long id)
        {
            var att = await UnitOfWork.Attachments.Get(x => x.Id == id);
            return att;
        }

        /// <summary>
        /// The lookup is by the UserId column, so entityId has to be a user id; the matching row is
        /// mapped to AttachmentDto.
        /// </summary>
        public async Task<AttachmentDto> GetByEntityId(string entityId)
        {
             var result = await UnitOfWork.Attachments.Get(x => x.UserId == entityId);
            return Mapper.Map<AttachmentDto>(result);
        }

        public async Task<bool> Delete(long id)
        {
            // A missing row returns false before any save is attempted.
            Attachments? attachment = await UnitOfWork.Attachments.Get(x => x.Id == id);
            if (attachment == null)
            {
                return false; // File not found
            }
            UnitOfWork.Attachments.Delete(attachment);
            return await UnitOfWork.SaveChangesAsync(); // Returns true if deleted successfully
        }
        public async Task<long> UploadUserImg(IFormFile file, string serverPath, string? userId = null, int organizationId = 0)
        {
            var image = await fileService.Upload(file, serverPath);
            var attachment = new Attachments
            {
                Path = image
            };
            // A null or empty userId leaves UserId unset, so the attachment is stored without an
            // owner.
            if (!string.IsNullOrEmpty(userId))
            {
                attachment.UserId = userId;
            }
            return await Add(attachment);
        }
        public async Task<long> AddAttachment(IFormFile file, string serverPath, string? userId = null, int organizationId = 0)
        {
            var image = await fileService.Upload(file, serverPath);
            var attachment = new Attachments
            {
                Path = image
            };
            if (!string.IsNullOrEmpty(userId))
            {
                attachment.UserId = userId;
            }
            return await Add(attachment);
        }
        public async Task DeleteAttachment(Attachments model, string serverPath)
        {
            if (model != null)
            {
                // The stored Path is joined to serverPath to find the file, which is removed
                // before the row; a null model does nothing.
                fileService.Delete(Path.Combine(serverPath, model.Path));
                await Delete(model.Id);
            }
        }
    }
}
