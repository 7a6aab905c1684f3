/*
 * Serves referral links: one endpoint lists the referred entities of a referral group, and the
 * other records a customer's choice to proceed with one of them. Before the list is returned, each
 * entity's material links are replaced with signed Google Cloud Storage URLs valid for 30 minutes.
 * An entity without a profile image gets an avatar URL from the ui-avatars.com service, built from
 * its name or email.
 */
using Data.Services;
using Data.Services.Contract;
using Data.Utility;
using static Data.Utility.Constants;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Models;
using Models.Dto.User;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TallaNo.Controllers
{
    /// <summary>
    /// The class carries no [Authorize] attribute of its own.
    /// </summary>
    [Route("api/public")]
    public class PublicController : BaseController
    {
        private readonly IReferService referService;
        private readonly IConfiguration configuration;
        private readonly IGoogleCloudStorageService googleCloudStorageService;
          

        public PublicController(IReferService referService, IConfiguration configuration, IGoogleCloudStorageService googleCloudStorageService)
        {
            this.referService = referService;
            this.configuration = configuration;
            this.googleCloudStorageService = googleCloudStorageService;
        }

        [HttpGet]
        [Route("referral/{groupId}")]
        public async Task<IActionResult> ReferralDetail([FromRoute] Guid groupId)
        {
            // An empty group id is rejected up front with 400.
            if (groupId == Guid.Empty)
            {
                return BadRequest(new ResponseModel() { StatusCode = 400, Errors = "Group id is empty" });
            }

            var data = await referService.GetReferByGroupIdForProceeding(groupId);

            // A null result returns HTTP 200 with 204 in the body.
            if (data == null)
            {
                return Ok(new ResponseModel() { StatusCode = 204, Errors = "There is not refer members" });
            }


            // Items without an Entity are returned unchanged, including their materials.
            foreach (ReferralEntityDetails item in data)
            {
                if(item.Entity != null)
                {
                    if (item.Materials?.Any() == true)
                    {
                        foreach (var material in item.Materials)
                        {
                            // Links are regenerated from the stored private Path on every request,
                            // so each expires 30 minutes after this call.
                            material.Link = await googleCloudStorageService.GetSignedUrlAsync(material.Path, isPrivate: true, timeOutInMinutes: 30);
                        }
                    }

                    if (string.IsNullOrEmpty(item.Entity.ProfileImage))
                    {
                       // With a first name, "Ana Maria" and a null last name give "Ana%20Maria+".
                       // Without a first name, the escaped text before the first @ of the email is
                       // used. The avatar is requested at size 330.
                       string fName = item.Entity.FirstName != null ? Uri.EscapeDataString(item.Entity.FirstName) + "+" + Uri.EscapeDataString(item.Entity.LastName ?? string.Empty) : Uri.EscapeDataString(item.Entity?.Email?.Split("@")[0] ?? string.Empty);
                        item.Entity.ProfileImage = "https://ui-avatars.com/api/?name=" + fName + "&size=330";
                    }
                }

            }



            return Ok(new ResponseModel()
            {
                StatusCode = 200,
                Data = data
            });

        }

        /// <summary>
        /// The guid constraint means a group segment that is not a GUID does not match this route
        /// at all. referToId may be any non-empty string.
        /// </summary>
        [HttpGet]
        [Route("referral/proceed/{groupId:guid}/{referToId}")]
        public async Task<IActionResult> ReferralCustomerProceedRequest([FromRoute] Guid groupId, [FromRoute] string referToId)
        {

            if (groupId == Guid.Empty || string.IsNullOrEmpty(referToId))
            {
                return BadRequest(new ResponseModel() { StatusCode = 400, Errors = "Invalid input values" });
            }

            try
            {
                // A false result and any exception both become 400, the latter carrying the
                // exception message.
                var isOk = await referService.ReferralProceed(groupId, referToId);
                if (!isOk)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = 400,
                        Errors = "Proceed request failed"
                    });
                }

                return Ok(new ResponseModel()
                {
                    StatusCode = 200,
                    Data = true
                });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = 400,
                    Errors = ex.Message
                });
            }

        }
    }
}
