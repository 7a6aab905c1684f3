/*
 * Contract for attachment records and their files: adding, reading by id or entity, deleting, and
 * uploading a user image or an attachment under a server path, returning the new record's id.
 */
using Microsoft.AspNetCore.Http;
using Models.DB;
using Models.Dto;

namespace Data.Services.Contract
{
    public interface IAttachmentService
    {
        Task<long> Add(Attachments model);
        Task<Attachments> GetById(long id);
        Task<AttachmentDto> GetByEntityId(string entityId);
        Task<bool> Delete(long id);
        Task<long> UploadUserImg(IFormFile file, string serverPath, string? userId = null, int organizationId = 0);
        Task<long> AddAttachment(IFormFile file, string serverPath, string? userId = null, int organizationId = 0);
        Task DeleteAttachment(Attachments model, string serverPath);
    }
}
