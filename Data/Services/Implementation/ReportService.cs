/*
 * Builds dashboard KPI reports as CSV and/or PDF files, records each generation in the
 * DashboardReports table, emails the user, and lets users list, rename and delete their records.
 * GenerateReport fetches KPIs once and passes the same one-item report list to the CSV generator
 * and then the PDF generator. It stores both returned paths as one comma-joined string through
 * AddDashboardReportRecord, then calls SendReportGenerationEmail. Renaming moves the stored
 * objects, named by title plus extension, before the row is changed, and undoes a half-done
 * rename. Times are stored in UTC and shown using the timezone, date format and time format read
 * from jwtService.
 */
using AutoMapper;
using CsvHelper;
using Data.Services.Contract;
using Data.Utility;
using Data.Utility.Helpers;
using Database;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Storage.v1;
using Google.Apis.Storage.v1.Data;
using Google.Cloud.Storage.V1;
using Hangfire;
using Hangfire.Server;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MimeKit;
using MimeKit.Utils;
using Models;
using Models.DB;
using Models.Dto.Dashboard;
using Models.Dto.User;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Transactions;

namespace Data.Services.Implementation
{
    public class ReportService : IReportService
    {
        /// <summary>
        /// Entity Framework context for the DashboardReports and Users sets that these methods read
        /// and write.
        /// </summary>
        private readonly ApplicationDbContext _context;
        private readonly IGoogleCloudStorageService _objectStorageService;
        private readonly IJwtService jwtService;
        private readonly IDashboardService dashboardService;
        private readonly ICsvReportGenerator _csvReportGenerator;
        private readonly IPdfReportGenerator _pdfReportGenerator;
        private readonly IEmailService _emailService;
        private readonly Microsoft.Extensions.Hosting.IHostEnvironment _hostEnvironment;

        /// <summary>
        /// Most parameters share their field's name, so those assignments need the this. prefix;
        /// emailService and hostEnvironment have different names and need none.
        /// </summary>
        public ReportService(ApplicationDbContext _context, IGoogleCloudStorageService _objectStorageService, IJwtService jwtService, IDashboardService dashboardService, ICsvReportGenerator _csvReportGenerator, IPdfReportGenerator _pdfReportGenerator,
            IEmailService emailService, Microsoft.Extensions.Hosting.IHostEnvironment hostEnvironment)
        {
            _emailService = emailService;
            _hostEnvironment = hostEnvironment;
            this._context = _context;
            this._objectStorageService = _objectStorageService;
            this.jwtService = jwtService;
            this.dashboardService = dashboardService;
            this._csvReportGenerator = _csvReportGenerator;
            this._pdfReportGenerator = _pdfReportGenerator;
        }
        /// <summary>
        /// UserId is parsed to a Guid for the stored record and the email, and an unparseable value
        /// becomes Guid.Empty; UserIdOrParentId, AdminId and TenantId are used only to scope the
        /// KPI query.
        /// </summary>
        public async Task<ResponseModel> GenerateReport(GenerateReportDto req, Guid userId, string UserId, string UserIdOrParentId, string AdminId, Guid TenantId)
        {
            var timezone = jwtService.ExtractTimezone();
            var dateFormat = jwtService.ExtractDateFormat();
            var timeFormat = jwtService.ExtractTimeFormat();

            var reports = new List<Models.Dto.Dashboard.DashboardReport>();

            var generatedFiles = new List<GeneratedFile>();
            // Gives Referral_Report_<from>_<to> with both dates in the user's format. The same
            // base name becomes both file names and the stored title, and UpdateReportName relies
            // on that to find objects as Title plus extension.
            var baseFileName = $"Referral_Report_{req.from.ToString(dateFormat)}_{req.to.ToString(dateFormat)}";

            int formatsDone = 0;

            string filePath = "";

            string savedFilePath = "";

            var isEmailSent = false;

            // The "custom" period makes the KPI query use the requested from/to range.
            var kpis = await dashboardService.DashboardKPIs(UserIdOrParentId, AdminId, TenantId, UserId, "custom", from: req.from, to: req.to);

            // The list always holds exactly this one report, so each ForEach below stamps only
            // that item.
            reports.Add(new Models.Dto.Dashboard.DashboardReport
            {
                DashboardKPIsDto = kpis
            });

            // Formats are matched by case-insensitive substring, so "CSV,PDF" produces both files.
            // A value containing neither still writes a record with URL "," and still sends the
            // email.
            if (req.format.ToLower().Contains("csv"))
            {
                reports.ForEach(r =>
                {
                    r.Title = $"{baseFileName}.csv";
                    // GeneratedAt holds a display string in the user's timezone and formats, not a
                    // DateTime.
                    r.GeneratedAt = TimeZoneConverter.ConvertToTimezone(DateTime.UtcNow, timezone).ToString(dateFormat + " " + timeFormat);
                });

                var stream = new MemoryStream();

                // filePath stays "" when CSV is not requested, which leaves the CSV side of the
                // stored URL empty.
                filePath = await _csvReportGenerator.GenerateAndUploadCsvReport(reports, "", req.reportTypes, $"{baseFileName}.csv", fromUser: true);

                generatedFiles.Add(new()
                {
                    Name = baseFileName,
                    Path = filePath,
                    Type = "csv"
                });
                formatsDone++;
            }
            if (req.format.ToLower().Contains("pdf"))
            {
                reports.ForEach(r =>
                {
                    r.Title = $"{baseFileName}.pdf";
                    r.GeneratedAt = TimeZoneConverter.ConvertToTimezone(DateTime.UtcNow, timezone).ToString(dateFormat + " " + timeFormat);
                });

                var stream = new MemoryStream();

                // Unlike the CSV generator, the PDF generator also receives the caller's UserId.
                savedFilePath = await _pdfReportGenerator.GenerateAndUploadPdfReport(reports, "", req.reportTypes, $"{baseFileName}.pdf", UserId);

                generatedFiles.Add(new()
                {
                    Name = baseFileName,
                    Path = savedFilePath,
                    Type = "pdf"
                });

                formatsDone++;
            }

            var reportName = baseFileName;

            // The URL is stored as "csvPath,pdfPath", so a PDF-only request stores ",<pdfPath>".
            // UpdateReportName rebuilds it in the same csv-then-pdf order.
            await AddDashboardReportRecord(filePath + "," + savedFilePath, req.reportTypes, reportName, Guid.TryParse(UserId, out Guid g) ? g : Guid.Empty);

            // This takes the time stamped by the last format branch that ran. If no format
            // matched, GeneratedAt is null and an unformatted UTC time is used instead.
            var generatedAt = reports.FirstOrDefault()?.GeneratedAt ?? DateTime.UtcNow.ToString();
            var reportTypesStr = req.reportTypes.Select(r => r.ToString()).ToList();
            // An email failure does not fail the generation; it shows only as IsEmailSent false in
            // the response.
            isEmailSent = await SendReportGenerationEmail(Guid.TryParse(UserId, out Guid userGuid) ? userGuid : Guid.Empty, baseFileName, reportTypesStr, generatedAt);

            return new ResponseModel
            {
                Data = new ReportGenerationData
                {
                    GeneratedFiles = generatedFiles,
                    IsEmailSent = isEmailSent,
                    formatsDone = formatsDone,
                    baseFileName = baseFileName
                },
                StatusCode = 200,
                Title = "Report Generated Successfully!"
            };
        }
        /// <summary>
        /// Report types are stored as comma-joined enum names, and GeneratedAt is stored in UTC.
        /// Returns true when at least one row was saved.
        /// </summary>
        public async Task<bool> AddDashboardReportRecord(string filePath, List<ReportTypes> reportTypes, string title, Guid userId)
        {
            _context.DashboardReports.Add(new()
            {
                GeneratedAt = DateTime.UtcNow,
                Id = Guid.NewGuid(),
                ReportTypes = string.Join(",", reportTypes.Select(r => r.ToString())),
                Title = title,
                URL = filePath,
                UserId = userId
            });

            return await _context.SaveChangesAsync() > 0;
        }
        public async Task<ResponseModel> GetAllReports(Guid userId, int pageNo = 1, int pageSize = 10, int filterBy = 0, string searchTerm = "")
        {
            try
            {
                var timezone = jwtService.ExtractTimezone();
                var dateFormat = jwtService.ExtractDateFormat();
                var timeFormat = jwtService.ExtractTimeFormat();

                // pageNo 3 with pageSize 10 gives skip 20. A pageNo of 0 or less would make skip
                // negative, so it is clamped to 0 below.
                var skip = (pageNo - 1) * pageSize;

                if (pageNo <= 1)
                {
                    skip = 0;
                }

                var temp = _context.DashboardReports.Where(x => x.UserId == userId).AsQueryable();

                // The search applies only when a term is given and filterBy is 1 (title) or 2
                // (report types). Any other filterBy value ignores the term.
                if (!string.IsNullOrEmpty(searchTerm) && filterBy != 0)
                {
                    switch (filterBy)
                    {
                        case 1:
                            {
                                temp = temp.Where(q => q.Title.Contains(searchTerm));
                            }
                            break;
                        case 2:
                            {
                                // ReportTypes is the comma-joined string, so this matches a
                                // substring of any type name.
                                temp = temp.Where(q => q.ReportTypes.Contains(searchTerm));
                            }
                            break;
                    }
                }

                // Newest first; only the rows of the requested page are converted to the user's
                // timezone and format.
                var reports = await temp.OrderByDescending(q => q.GeneratedAt).Skip(skip).Take(pageSize).Select(q => new
                {
                    q.Id,
                    q.Title,
                    q.ReportTypes,
                    GeneratedAt = TimeZoneConverter.ConvertToTimezone(q.GeneratedAt, timezone).ToString(dateFormat + " " + timeFormat),
                    q.URL
                }).ToListAsync();

                // With 25 matching rows, pageNo 2 and pageSize 10, skip is 10, hasNext is 25 > 20
                // = true, and pages is ceil(2.5) = 3.
                var hasNext = temp.Count() > (skip + pageSize);
                var hasPrev = pageNo > 1;
                var totalCount = temp.Count();

                var pages = (int)Math.Ceiling((double)(temp.Count()) / pageSize);

                return new ResponseModel
                {
                    Data = new
                    {
                        hasNext,
                        hasPrev,
                        pageNo,
                        totalItems = totalCount,
                        pages,
                        pageSize,
                        data = reports
                    },
                    StatusCode = 200,
                    Title = "Success"
                };
            }
            catch (Exception)
            {
                // Any exception in the query or the paging ends up here as a 500 with no data.
                return new ResponseModel
                {
                    Data = null,
                    StatusCode = 500,
                    Title = "Some Error Occured!"
                };
            }
            
        }
        /// <summary>
        /// Returns false when the user is not found or sending throws, so callers only get a flag.
        /// The body is the report-generated.html template under wwwroot/EmailTemplates, filled with
        /// the four placeholder values.
        /// </summary>
        public async Task<bool> SendReportGenerationEmail(Guid userId, string baseFileName, List<string> reportTypes, string generatedAt)
        {
            try
            {
                // Users is keyed by the string form of the Guid, so Guid.Empty from a failed parse
                // simply finds no user.
                var user = await _context.Users.FindAsync(userId.ToString());
                if (user == null)
                {
                    return false;
                }

                // A user with no email is passed an empty recipient string; any resulting
                // exception is caught below.
                await _emailService.Send(new Models.Dto.EmailTemplateData("Your report is ready", user.Email ?? string.Empty,
                    Path.Combine(_hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"), "report-generated.html", new Dictionary<string, string>
                    {
                        { "userName", $"{user.FirstName} {user.LastName}" },
                        { "reportName", baseFileName },
                        { "reportTypes", string.Join(", ", reportTypes) },
                        { "generatedAt", generatedAt }
                    }));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public async Task<ResponseModel> UpdateReportName(UpdateReportDto updateReportDto, Guid userId)
        {
            try
            {
                var timezone = jwtService.ExtractTimezone();
                var dateFormat = jwtService.ExtractDateFormat();
                var timeFormat = jwtService.ExtractTimeFormat();

                // The report must belong to userId; otherwise the method returns 404 and changes
                // nothing in storage.
                var report = await _context.DashboardReports.Where(x => x.UserId == userId).FirstOrDefaultAsync(r => r.Id == updateReportDto.Id);

                if (report == null)
                {
                    return new ResponseModel
                    {
                        Title = "No report found against given Id",
                        StatusCode = 404,
                        Data = null
                    };
                }

                // Uniqueness is checked against every user's reports by exact title. Choosing the
                // report's current title also returns 409.
                var exist = await _context.DashboardReports.Where(r => r.Title == updateReportDto.Title).FirstOrDefaultAsync();

                if (exist != null)
                {
                    return new ResponseModel
                    {
                        Title = "This name is already being used by another report! Please choose a different name.",
                        StatusCode = 409,
                        Data = null
                    };
                }

                // Both extensions are renamed whatever formats the report was created with. The
                // results are dynamic, so StatusCode and Url are read at run time.
                dynamic pdfRes = await _objectStorageService.RenameObject("", report.Title + ".pdf", updateReportDto.Title + ".pdf", isPublic: true);
                dynamic csvRes = await _objectStorageService.RenameObject("", report.Title + ".csv", updateReportDto.Title + ".csv", isPublic: true);

                // If either rename did not return 200, or returned null, the one that succeeded is
                // renamed back so object names keep matching the unchanged stored title.
                if (pdfRes?.StatusCode != 200 || csvRes?.StatusCode != 200)
                {
                    if (pdfRes?.StatusCode == 200)
                        await _objectStorageService.RenameObject("", updateReportDto.Title + ".pdf", report.Title + ".pdf", isPublic: true);
                    if (csvRes?.StatusCode == 200)
                        await _objectStorageService.RenameObject("", updateReportDto.Title + ".csv", report.Title + ".csv", isPublic: true);
                    return new ResponseModel
                    {
                        Title = "Some Error Occured! please try again later!",
                        StatusCode = 500,
                        Data = null
                    };
                }

                string pdfUrl = "";
                // The rename result is cast to a string-keyed dictionary, and a missing "Url" key
                // leaves that half of the URL empty.
                var pdfResult = (IDictionary<string, object>)pdfRes;
                if (pdfResult.ContainsKey("Url"))
                {
                    pdfUrl = pdfResult["Url"] as string ?? "";
                }

                string csvUrl = "";
                var csvResult = (IDictionary<string, object>)csvRes;
                if (csvResult.ContainsKey("Url"))
                {
                    csvUrl = csvResult["Url"] as string ?? "";
                }

                report.Title = updateReportDto.Title;
                // Same "csv,pdf" order as GenerateReport, now pointing at the renamed objects.
                report.URL = csvUrl + "," + pdfUrl;

                await _context.SaveChangesAsync();

                // Same shape and time formatting as the items listed by GetAllReports.
                var updatedReport = new
                {
                    report.Id,
                    report.Title,
                    report.ReportTypes,
                    GeneratedAt = TimeZoneConverter.ConvertToTimezone(report.GeneratedAt, timezone).ToString(dateFormat + " " + timeFormat),
                    report.URL
                };

                return new ResponseModel
                {
                    Data = updatedReport,
                    Title = "Report Name updated Successfully!",
                    StatusCode = 200
                };
            }
            catch (Exception)
            {
                return new ResponseModel
                {
                    StatusCode = 500,
                    Title = "Some Error Occured! Please try in a while!"
                };
            }
        }
        public async Task<ResponseModel> DeleteReport(Guid id, Guid userId)
        {
            try
            {
                // ExecuteDeleteAsync issues the DELETE straight to the database without the change
                // tracker and returns the number of rows removed. An id that is missing or owned
                // by another user both give 0.
                var res = await _context.DashboardReports.Where(x => x.UserId == userId).Where(r => r.Id == id).ExecuteDeleteAsync();

                // Only the database row is affected here; no storage call is made for the report's
                // files.
                if (res == 0)
                {
                    return new ResponseModel
                    {
                        Title = "No report found against given Id to delete",
                        StatusCode = 404,
                        Data = null
                    };
                }

                await _context.SaveChangesAsync();

                return new ResponseModel
                {
                    Data = $"{res} report deleted with Id {id}",
                    Title = "Report deleted Successfully!",
                    StatusCode = 200
                };
            }
            catch (Exception)
            {
                return new ResponseModel
                {
                    StatusCode = 500,
                    Title = "Some Error Occured! Please try in a while!"
                };
            }
        }
    }
}
