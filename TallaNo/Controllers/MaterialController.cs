/*
 * Manages file attachments ("materials") for two kinds of owner: entities identified by a string
 * id and scoped by AdminId, and customers identified by a Guid and scoped by UserIdOrParentId. An
 * upload is checked in order for model state, owner id, file present, owner validity, size and
 * extension. The file is then written to cloud storage under a path from BuildMaterialObjectPath,
 * and that same path is recorded through the material service. Downloads resolve the stored path
 * through the service and return a signed URL rather than the file. Deletes remove the record and
 * then the stored object at the path the service returns. Each action catches all exceptions and
 * answers 400 with the exception message as Title and Errors.
 */
using System.Dynamic;
using System.ComponentModel.DataAnnotations;

using Data.Services.Contract;
using Data.Utility;
using static Data.Utility.Constants;
using Data;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Models;
using Models.VM;

namespace TallaNo.Controllers
{
    [Route("api/materials")]
    [Authorize]
    public class MaterialController : BaseController
    {
        /// <summary>
        /// Records materials and resolves material ids to stored object paths; the controller uses
        /// those paths for every storage call.
        /// </summary>
        private readonly IMaterialService materialService;
        /// <summary>
        /// Read here only for the ApiBaseUrl setting, which is passed to both list queries.
        /// </summary>
        private readonly IConfiguration configuration;
        /// <summary>
        /// Used here only to check a customerId against UserIdOrParentId before a customer upload.
        /// </summary>
        private readonly ITrailService trailService;
        /// <summary>
        /// Uploads, signs and deletes stored objects by the path string the material service keeps.
        /// </summary>
        private readonly IGoogleCloudStorageService googleCloudStorageService;
        /// <summary>
        /// Typed as IEntityService and used to confirm that entityId exists for AdminId before an
        /// entity upload.
        /// </summary>
        private readonly IEntityService referralService;
        private readonly IHostEnvironment hostEnvironment;
        private readonly ICustomerService customerService;

        public MaterialController(IMaterialService materialService, IConfiguration configuration,
            ITrailService trailService,
            IGoogleCloudStorageService googleCloudStorageService,
            IEntityService referralService,
            IHostEnvironment hostEnvironment,
            ICustomerService customerService)
        {
            this.materialService = materialService;
            this.configuration = configuration;
            this.trailService = trailService;
            this.googleCloudStorageService = googleCloudStorageService;
            this.referralService = referralService;
            this.hostEnvironment = hostEnvironment;
            this.customerService = customerService;
        }

        /// <summary>
        /// Entity download. It is an overload of the customer download and is told apart by the
        /// "entity" route segment and the string id.
        /// </summary>
        [HttpGet]
        [Route("google/entity/{entityId}/{materialId:long}")]

        public async Task<IActionResult> GetFromGoogle(long materialId, string entityId)
        {
            try
            {
                // The service resolves materialId and entityId to a stored path within AdminId.
                // Null means no such material for that entity and is answered with DataNotFound.
                var filePath = await materialService.GetEntityMaterialPathById(materialId, entityId, AdminId);
                if (filePath == null)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.DataNotFound,
                        Errors = ExceptionErrors.DataNotFound
                    });
                }
                // The client receives a signed URL to the stored object instead of the file bytes;
                // the two arguments after the path are passed straight to the storage service.
                var path = await googleCloudStorageService.GetSignedUrlAsync(filePath, true, 30);
                return Ok(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.Success,
                    Data = path
                });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ex.Message,
                    Errors = ex.Message,
                });
            }
        }

        [HttpGet]
        [Route("entity/{entityId}")]
        public async Task<IActionResult> Get([FromRoute] string entityId, int pageNo = 1, int pageSize = 10)
        {
            try
            {
                // pageNo and pageSize come from the query string with defaults 1 and 10 and are
                // wrapped in SearchPage<int>. A missing ApiBaseUrl setting is passed as an empty
                // string.
                var res = await materialService.GetEntityMaterials(entityId, AdminId, configuration["ApiBaseUrl"] ?? "", Timezone,
                            new SearchPage<int>()
                            {
                                CurrentPage = pageNo,
                                PageSize = pageSize
                            });
                return Ok(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.Success,
                    Data = res
                });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Errors = ex.Message,
                    Title = ex.Message,
                });
            }
        }

        /// <summary>
        /// Entity upload. The file arrives as multipart form data in MaterialVM.Material.
        /// </summary>
        [HttpPost]
        [Route("entity/{entityId}")]
        public async Task<IActionResult> Add([FromForm] MaterialVM vm, [FromRoute] string entityId)
        {
            try
            {
                // The checks run from cheapest to costliest, so a request without a file is
                // refused before the entity lookup touches the service.
                if (!ModelState.IsValid)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Data = ModelState,
                        Title = ExceptionErrors.InvalidInputData
                    });
                }
                if (string.IsNullOrEmpty(entityId))
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.UserNotFound
                    });
                }
                if (vm.Material == null)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.FileShouldBeSelectedAtLatestOne
                    });
                }
                // IsExistEntity is a synchronous call scoped by AdminId; an unknown entity gets
                // InvalidInputData in Title.
                bool isValidReferral = referralService.IsExistEntity(entityId, AdminId);
                if (!isValidReferral)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.InvalidInputData
                    });
                }
                // Integer division measures the size in whole megabytes, so only files from 16 MiB
                // up are refused. For example, 15,900,000 bytes gives 15,527, then 15, and is
                // accepted; 16,777,216 bytes gives 16,384, then 16, and is refused.
                long MAX_FILE_SIZE = vm.Material.Length / 1024 / 1024;
                if (MAX_FILE_SIZE > 15)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Errors = "Max file size is 15mb"
                    });
                }
                if (vm.Material != null)
                {
                    // The extension keeps its dot and is lower-cased, so "Report.PDF" gives
                    // ".pdf". It must then exactly equal an entry in the image, other or office
                    // list.
                    var fileExtension = Path.GetExtension(vm.Material.FileName).ToLower();
                    if (!AllowedFileExtensions.ImageExtensions.Any(x => x.Equals(fileExtension)) &&
                        !AllowedFileExtensions.OtherExtensions.Any(x => x.Equals(fileExtension)) &&
                        !AllowedFileExtensions.OfficeExtensions.Any(x => x.Equals(fileExtension)))
                    {
                        // The refusal message lists every allowed extension from the three lists,
                        // joined by commas.
                        var allAllowedExtensions = AllowedFileExtensions.ImageExtensions.Concat(AllowedFileExtensions.OfficeExtensions).Concat(AllowedFileExtensions.OtherExtensions);
                        return BadRequest(new ResponseModel()
                        {
                            StatusCode = (int)ResponseCodes.FailureBadRequest,
                            Title = $"Only image file extension is allowed " + string.Join(",", allAllowedExtensions)
                        });
                    }
                }
                // The file is uploaded before the record is added, so the path passed to
                // materialService.Add names the object just written.
                string googleFilePath = BuildMaterialObjectPath(vm.Material.FileName);
                ExpandoObject fileUploadResponse = await googleCloudStorageService.UploadFileAsync(vm.Material, googleFilePath, null);

                // The record is stored against entityId with AdminId and UserName. Its bool result
                // chooses between SomethingGoesWrong and the success title.
                bool IsAdded = await materialService.Add(vm, entityId, googleFilePath, AdminId, UserName);
                IActionResult actionResult;
                if (!IsAdded)
                {
                    actionResult = BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.SomethingGoesWrong,
                    });
                }
                else
                {
                    actionResult = Ok(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.Success,
                        Title = "Material successfully added",
                    });
                }
                return actionResult;
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ex.Message,
                    Errors = ex.Message,
                });
            }
        }

        /// <summary>
        /// Entity delete. Scoping is by AdminId, and the materialId route segment must be an
        /// integer.
        /// </summary>
        [HttpDelete]
        [Route("entity/{entityId}/{materialId:int}")]
        public async Task<IActionResult> Delete([FromRoute] int materialId, [FromRoute] string entityId)
        {
            try
            {
                // A zero materialId or an empty entityId is refused before any service or storage
                // call.
                if (materialId == 0 || string.IsNullOrEmpty(entityId))
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.InvalidInputData
                    });
                }

                // materialId is widened to long for the service. The returned string is then used
                // as the storage path to delete, and an empty or null string gives
                // SomethingGoesWrong.
                string res = await materialService.Delete((long)materialId, entityId, AdminId);
                await googleCloudStorageService.DeleteFileAsync(res, true);
                IActionResult actionResult;
                if (string.IsNullOrEmpty(res))
                {
                    actionResult = BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.SomethingGoesWrong,
                    });
                }
                else
                {
                    actionResult = Ok(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.Success,
                        Title = "Material successfully deleted"
                    });
                }
                return actionResult;
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ex.Message,
                    Errors = ex.Message,
                });
            }
        }

        /// <summary>
        /// Customer download. It mirrors the entity version, but the :guid constraint parses
        /// customerId and the lookup is scoped by UserIdOrParentId instead of AdminId.
        /// </summary>
        [HttpGet]
        [Route("google/customer/{customerId:guid}/{materialId:long}")]
        public async Task<IActionResult> GetFromGoogle(long materialId, Guid customerId)
        {
            try
            {
                // A null path means the material is not found for this customer and scope, and is
                // answered with DataNotFound.
                var filePath = await materialService.GetCustomerMaterialPathById(materialId, customerId, UserIdOrParentId);
                if (filePath == null)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.DataNotFound,
                        Errors = ExceptionErrors.DataNotFound
                    });
                }
                var path = await googleCloudStorageService.GetSignedUrlAsync(filePath, true, 30);
                return Ok(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.Success,
                    Data = path
                });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ex.Message,
                    Errors = ex.Message,
                });
            }
        }

        /// <summary>
        /// Customer list. It is paged the same way as the entity list but also tells the service
        /// whether the caller acts with admin rights.
        /// </summary>
        [HttpGet]
        [Route("customer/{customerId}")]
        public async Task<IActionResult> Get([FromRoute] Guid customerId, int pageNo = 1, int pageSize = 10)
        {
            try
            {
                // IsAdmin is true when either the caller's RoleName or ParentRoleName equals
                // AdminRole.
                bool IsAdmin = RoleName.Equals(RolesConstant.AdminRole) || ParentRoleName.Equals(RolesConstant.AdminRole);
                var res = await materialService.GetCustomerMaterials(customerId, UserIdOrParentId, configuration["ApiBaseUrl"] ?? "", Timezone, IsAdmin,
                            new SearchPage<int>()
                            {
                                CurrentPage = pageNo,
                                PageSize = pageSize
                            });
                return Ok(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.Success,
                    Data = res
                });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Errors = ex.Message,
                    Title = ex.Message,
                });
            }
        }

        /// <summary>
        /// Customer upload. It follows the same validation, upload and record sequence as the
        /// entity upload, scoped by UserIdOrParentId.
        /// </summary>
        [HttpPost]
        [Route("customer/{customerId}")]
        public async Task<IActionResult> Add([FromForm] MaterialVM vm, [FromRoute] Guid customerId)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Data = ModelState,
                        Title = ExceptionErrors.InvalidInputData
                    });
                }
                if (customerId == Guid.Empty)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.UserNotFound
                    });
                }
                if (vm.Material == null)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.FileShouldBeSelectedAtLatestOne
                    });
                }
                // CheckCustomer validates customerId against UserIdOrParentId. A false result
                // refuses the request with InvalidInputData placed in Errors rather than Title.
                bool isValid = trailService.CheckCustomer(customerId, UserIdOrParentId);
                if (!isValid)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Errors = ExceptionErrors.InvalidInputData
                    });

                }
                // Same whole-megabyte rule as the entity upload: after integer division, any value
                // above 15 is refused.
                long MAX_FILE_SIZE = vm.Material.Length / 1024 / 1024;
                if (MAX_FILE_SIZE > 15)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Errors = "Max file size is 15mb"
                    });
                }
                if (vm.Material != null)
                {
                    var fileExtension = Path.GetExtension(vm.Material.FileName).ToLower();
                    if (!AllowedFileExtensions.ImageExtensions.Any(x => x.Equals(fileExtension)) &&
                        !AllowedFileExtensions.OtherExtensions.Any(x => x.Equals(fileExtension)) &&
                        !AllowedFileExtensions.OfficeExtensions.Any(x => x.Equals(fileExtension)))
                    {
                        var allAllowedExtensions = AllowedFileExtensions.ImageExtensions.Concat(AllowedFileExtensions.OfficeExtensions).Concat(AllowedFileExtensions.OtherExtensions);
                        return BadRequest(new ResponseModel()
                        {
                            StatusCode = (int)ResponseCodes.FailureBadRequest,
                            Title = $"Only image file extension is allowed " + string.Join(",", allAllowedExtensions)
                        });
                    }
                }
                // The stored path is built and uploaded first, then the record is saved under
                // customerId with UserIdOrParentId and UserName.
                string googleFilePath = BuildMaterialObjectPath(vm.Material.FileName);
                ExpandoObject fileUploadResponse = await googleCloudStorageService.UploadFileAsync(vm.Material, googleFilePath, null);
                bool IsAdded = await materialService.Add(vm, customerId, googleFilePath, UserIdOrParentId, UserName);
                IActionResult actionResult;
                if (!IsAdded)
                {
                    actionResult = BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.SomethingGoesWrong,
                    });
                }
                else
                {
                    actionResult = Ok(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.Success,
                        Title = "Attachments successfully uploaded"
                    });
                }
                return actionResult;
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ex.Message,
                    Errors = ex.Message,
                });
            }
        }

        /// <summary>
        /// Customer delete. It has the same shape as the entity delete, with customerId bound as a
        /// Guid.
        /// </summary>
        [HttpDelete]
        [Route("customer/{customerId}/{materialId:int}")]
        public async Task<IActionResult> Delete([FromRoute] int materialId, [FromRoute] Guid customerId)
        {
            try
            {
                if (materialId == 0 || customerId == Guid.Empty)
                {
                    return BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.InvalidInputData
                    });
                }

                // Deletes the record within UserIdOrParentId. The returned string is used as the
                // storage path, and an empty result yields SomethingGoesWrong.
                string res = await materialService.Delete((long)materialId, customerId, UserIdOrParentId);
                await googleCloudStorageService.DeleteFileAsync(res, true);
                IActionResult actionResult;
                if (string.IsNullOrEmpty(res))
                {
                    actionResult = BadRequest(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.FailureBadRequest,
                        Title = ExceptionErrors.SomethingGoesWrong,
                    });
                }
                else
                {
                    actionResult = Ok(new ResponseModel()
                    {
                        StatusCode = (int)ResponseCodes.Success,
                        Title = "Attachments successfully deleted"
                    });
                }
                return actionResult;
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ex.Message,
                    Errors = ex.Message,
                });
            }
        }

        /// <summary>
        /// Backslashes become slashes so Path.GetFileName drops any client-side folder whichever
        /// separator was used. A fresh 32-hex-digit Guid prefix then keeps uploads with the same
        /// name apart: "C:\docs\plan.pdf" gives "materials/&lt;guid&gt;_plan.pdf". A null name is
        /// treated as empty.
        /// </summary>
        private static string BuildMaterialObjectPath(string fileName)
        {
            string name = Path.GetFileName((fileName ?? string.Empty).Replace('\\', '/'));
            return "materials/" + Guid.NewGuid().ToString("N") + "_" + name;
        }
    }
}
