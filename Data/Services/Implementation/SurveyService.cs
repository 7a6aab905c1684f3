/*
 * Manages survey templates, the answers customers submit against them, and per-tenant survey
 * settings, all through the inherited UnitOfWork. A template is a Survey row plus SurveyQuestion
 * rows whose answer options are stored as a JSON string array, so writes save the survey first to
 * get its Id before adding questions. A submission carries an encrypted, URL-escaped token that is
 * decrypted into a CustomerSurveyTokenVM to find the tenant, customer and user. Its answers are
 * stored as JSON strings that TransformSurveyQuestions parses back on read. The submission read
 * methods take timezone and date/time formats from the JWT service and fill a SearchPage with
 * paging values.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using static Data.Utility.Constants;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.Surveys;
using Models.Dto.Surveys;
using Models.VM;
using System.Text.Json;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Most queries filter by a tenant id that is passed in or decoded from a token;
    /// GetSurveysByCustomer filters by customer id alone.
    /// </summary>
    public class SurveyService : BaseService, ISurveyService
    {
        /// <summary>
        /// Supplies the timezone and the date and time format strings; only the three
        /// customer-survey read methods use it, and they replace their own Timezone argument with
        /// its value.
        /// </summary>
        private readonly IJwtService _jwtService;
        public SurveyService(IJwtService jwtService) : base()
        {
            _jwtService = jwtService;
        }
        /// <summary>
        /// Add Survey
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<long> Add(SurveyDto dto, Guid tenantId)
        {
            // Title and type are copied from the dto as given; nothing here validates them.
            var survey = new Survey
            {
                Title = dto.Title,
                SurveyType = dto.SurveyType,
                TenantId = tenantId,
            };
            UnitOfWork.Survey.Add(survey);
            // The survey is saved on its own first so the database assigns survey.Id, which each
            // question below needs as its SurveyId.
            await UnitOfWork.SaveChangesAsync();

            // One SurveyQuestion per dto question, in dto order; an empty Questions list gives a
            // survey with no questions, and a null list throws here.
            foreach (var item in dto.Questions)
            {
                // Question types 1 and 4 keep no options and store an empty string; every other
                // type serializes AnswerOptions as a JSON array. Get and GetAll read the empty
                // string back as an empty list.
                var surveyQuestion = new SurveyQuestion
                {
                    Question = item.Question,
                    QuestionType = item.QuestionType,
                    SurveyId = survey.Id,
                    AnswersJSON = (item.QuestionType == 1 || item.QuestionType == 4) ? "" : JsonSerializer.Serialize(item.AnswerOptions)
                };
                UnitOfWork.SurveyQuestion.Add(surveyQuestion);
            }
            // All questions go in one second save, separate from the survey's save.
            await UnitOfWork.SaveChangesAsync();
            // The Id here is the one the first save filled in.
            return survey.Id;
        }
        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="id"></param>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<bool> Delete(long id, Guid tenantId)
        {
            // Matching on both id and tenant makes another tenant's survey look not found;
            // Questions are loaded so they can be removed explicitly.
            var survey = await UnitOfWork.Survey.GetQueryable(x => x.Id == id && x.TenantId == tenantId)
                .Include(x => x.Questions)
                .FirstOrDefaultAsync();
            if (survey != null)
            {
                // Questions are deleted and saved before the survey, so the child rows are gone
                // before the parent row is removed.
                UnitOfWork.SurveyQuestion.DeleteRange(survey.Questions.ToArray());
                await UnitOfWork.SaveChangesAsync();

                UnitOfWork.Survey.Delete(survey);
                // The method returns whatever the second save reports; the result of the question
                // save is not checked.
                return await UnitOfWork.SaveChangesAsync();
            }
            // Unknown id or wrong tenant: nothing is deleted and false is returned.
            return false;
        }
        /// <summary>
        /// Get Survey
        /// </summary>
        /// <param name="id"></param>
        /// <param name="tenantId"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public async Task<SurveyVM> Get(long id, Guid tenantId, string timezone)
        {
            // Same tenant-scoped lookup as Delete, with questions loaded for the projection.
            var survey = await UnitOfWork.Survey.GetQueryable(x => x.Id == id && x.TenantId == tenantId)
                .Include(x => x.Questions)
                .FirstOrDefaultAsync();
            if (survey == null)
            {
                // A missing survey yields a default-constructed SurveyVM rather than null, so
                // callers must inspect its fields to detect not-found.
                return new SurveyVM();
            }
            // Stored timestamps are converted into the given timezone, and Updated_at stays null
            // when it has no value. Blank AnswersJSON becomes an empty list; any other text must
            // be a JSON string array or deserialization throws.
            var response = new SurveyVM
            {
                Id = survey.Id,
                Title = survey.Title,
                SurveyType = survey.SurveyType,
                Created_at = TimeZoneConverter.ConvertToTimezone(survey.Created_at, timezone),
                Updated_at = survey.Updated_at.HasValue ? TimeZoneConverter.ConvertToTimezone(survey.Updated_at.Value, timezone) : null,
                Questions = survey.Questions.Select(q => new Models.Dto.Surveys.SurveyQuestionVM
                {
                    Id = q.Id,
                    Question = q.Question,
                    QuestionType = q.QuestionType,
                    AnswerOptions = string.IsNullOrWhiteSpace(q.AnswersJSON) ? new List<string>() : JsonSerializer.Deserialize<List<string>>(q.AnswersJSON)
                }).ToList()
            };
            return response;
        }
        /// <summary>
        /// Get All Survey
        /// </summary>
        /// <param name="surveyType"></param>
        /// <param name="token"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<List<SurveyVM>> GetAll(int surveyType, object token, string timezone)
        {
            // This random Guid never reaches the query, because both branches below either
            // overwrite it or throw.
            var tenantId = Guid.NewGuid();
            // token is either a tenant Guid or an encrypted, URL-escaped string; any other type
            // fails the string cast inside the try and is reported as Invalid Token.
            if (token is Guid)
            {
                tenantId = (Guid)token;
            }
            else
            {
                var dectoken = string.Empty;
                try
                {
                    // Unescape, then decrypt. Any exception from the cast, a null token,
                    // unescaping or decryption is replaced by a plain Exception with the message
                    // Invalid Token, and the original details are dropped.
                    dectoken = EncryptionHelper.Decrypt(Uri.UnescapeDataString((string)token));
                }
                catch (Exception)
                {
                    throw new Exception("Invalid Token");
                }
                // Deserialization sits outside the try, so malformed JSON raises the serializer's
                // own exception; null comes back only when the decrypted text is the JSON literal
                // null.
                var response = JsonSerializer.Deserialize<CustomerSurveyTokenVM>(dectoken);
                if (response == null)
                {
                    throw new Exception("Invalid Token");
                }
                tenantId = response.TenantId;
            }
            // Loads only surveys of the requested type for the resolved tenant, with their
            // questions; the projection below matches Get's.
            var query = UnitOfWork.Survey.GetQueryable(x => x.TenantId.Equals(tenantId) && x.SurveyType.Equals(surveyType))
                .Include(x => x.Questions).AsQueryable();
            if (query == null)
            {
                return [];
            }
            // Materialized before projecting, so the timezone conversion and JSON parsing run in
            // memory rather than in the database query.
            var surveys = await query.ToListAsync();
            var surveyVMs = surveys.Select(survey => new SurveyVM
            {
                Id = survey.Id,
                Title = survey.Title,
                SurveyType = survey.SurveyType,
                Created_at = TimeZoneConverter.ConvertToTimezone(survey.Created_at, timezone),
                Updated_at = survey.Updated_at.HasValue ? TimeZoneConverter.ConvertToTimezone(survey.Updated_at.Value, timezone) : null,
                Questions = survey.Questions.Select(q => new Models.Dto.Surveys.SurveyQuestionVM
                {
                    Id = q.Id,
                    Question = q.Question,
                    QuestionType = q.QuestionType,
                    AnswerOptions = string.IsNullOrWhiteSpace(q.AnswersJSON) ? new List<string>() : JsonSerializer.Deserialize<List<string>>(q.AnswersJSON)
                }).ToList()
            }).ToList();
            return surveyVMs;
        }
        /// <summary>
        /// Update
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="dto"></param>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<bool> Update(long Id, SurveyDto dto, Guid tenantId)
        {
            // Tenant-scoped lookup; an unknown id or another tenant's survey returns false and
            // changes nothing.
            var survey = await UnitOfWork.Survey.GetQueryable(x => x.Id == Id && x.TenantId == tenantId).Include(x => x.Questions).FirstOrDefaultAsync();
            if (survey == null)
            {
                return false;
            }
            survey.Title = dto.Title;
            survey.SurveyType = dto.SurveyType;
            // Within this service, Update is the only method that sets Updated_at, always in UTC.
            survey.Updated_at = DateTime.UtcNow;
            UnitOfWork.Survey.Update(survey);

            // Questions are replaced wholesale rather than matched. Every existing row for the
            // survey is deleted and the dto's questions are inserted as new rows, so question Ids
            // change on every update.
            var surveyQuestions = await UnitOfWork.SurveyQuestion.GetQueryable(x => x.SurveyId == Id).ToListAsync();
            UnitOfWork.SurveyQuestion.DeleteRange(surveyQuestions.ToArray());

            // Same options rule as Add: types 1 and 4 store an empty string, other types store the
            // JSON array.
            foreach (var item in dto.Questions)
            {
                var surveyQuestion = new SurveyQuestion
                {
                    Question = item.Question,
                    QuestionType = item.QuestionType,
                    SurveyId = survey.Id,
                    AnswersJSON = (item.QuestionType == 1 || item.QuestionType == 4) ? "" : JsonSerializer.Serialize(item.AnswerOptions)
                };
                UnitOfWork.SurveyQuestion.Add(surveyQuestion);
            }
            // One save applies the survey edit, the deletions and the inserts together, and its
            // result is the method's result.
            return await UnitOfWork.SaveChangesAsync();
        }
        /// <summary>
        /// Add Customer Survey
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<long> AddCustomerSurvey(CustomerSurveyVM dto)
        {
            var dectoken = string.Empty;
            try
            {
                // Same token handling as GetAll: a null token, bad escaping or failed decryption
                // all become Invalid Token.
                dectoken = EncryptionHelper.Decrypt(Uri.UnescapeDataString(dto.Token));
            }
            catch (Exception)
            {
                throw new Exception("Invalid Token");
            }
            // The decrypted token supplies every identifying field of the new CustomerSurvey; the
            // dto contributes only the answers.
            var token = JsonSerializer.Deserialize<CustomerSurveyTokenVM>(dectoken);
            if (token == null)
            {
                throw new Exception("Invalid Token");
            }
            var customerSurvey = new CustomerSurvey
            {
                InboundOutboundId = token.InboundOutboundId,
                CustomerId = token.CustomerId,
                UserEntityId = token.UserEntityId,
                TenantId = token.TenantId,
            };
            UnitOfWork.CustomerSurvey.Add(customerSurvey);
            // Saved first so customerSurvey.Id exists before the answer rows reference it.
            await UnitOfWork.SaveChangesAsync();
            // Each section of the submission becomes one CustomerSurveyQuestion row holding its
            // type, review score, feedback and answered questions.
            foreach (var item in dto.Surveys)
            {
                // Each answered question becomes a JSON object string with a Title property and a
                // Questions property holding QuesAns. TransformSurveyQuestions later deserializes
                // these strings into CustomerSurveyWithTitleDto, so the two shapes must stay
                // compatible.
                var surveyQuestions = item.Questions.Select(question =>
                    JsonSerializer.Serialize(new { question.Title, Questions = question.QuesAns }))
                    .ToList();
                var surveyQuestion = new CustomerSurveyQuestion
                {
                    SurveyQuestions = surveyQuestions,
                    SurveyType = item.SurveyType,
                    Reviews = item.Reviews,
                    Feedback = item.Feedback,
                    CustomerSurveyId = customerSurvey.Id,
                };
                UnitOfWork.CustomerSurveyQuestions.Add(surveyQuestion);
            }
            // All answer rows go in one second save.
            await UnitOfWork.SaveChangesAsync();
            return customerSurvey.Id;
        }
        /// <summary>
        /// Get CustomerSurvey
        /// </summary>
        /// <param name="customerSurveyId"></param>
        /// <returns></returns>
        public async Task<CustomerSurveyDto> GetCustomerSurvey(long? customerSurveyId, string Timezone, Guid tenantId)
        {
            // The Timezone argument is overwritten with the JWT value, so whatever the caller
            // passes has no effect; the date and time formats also come from the JWT service.
            Timezone = _jwtService.ExtractTimezone();
            var dateFormat = _jwtService.ExtractDateFormat();
            var timeFormat = _jwtService.ExtractTimeFormat();
            // Scoped to the tenant; the customer, the answer rows and the provider's user are
            // loaded for the projection below.
            var survey = await UnitOfWork.CustomerSurvey.GetQueryable(x => x.Id.Equals(customerSurveyId) && x.TenantId.Equals(tenantId))
                .Include(x => x.Customer)
                .Include(x => x.CustomerSurveyQuestions)
                .Include(x => x.UserEntity).ThenInclude(x => x.User)
                .FirstOrDefaultAsync();
            if (survey == null)
            {
                // Not found yields an empty dto rather than null.
                return new CustomerSurveyDto();
            }
            // Names are first and last joined by one space. Created_at is converted to the JWT
            // timezone and formatted as the date format, a space, then the time format.
            return new CustomerSurveyDto
            {
                Id = survey.Id,
                CustomerEmail = survey.Customer.Email,
                CustomerName = survey.Customer.FirstName + ' ' + survey.Customer.LastName,
                Provider = survey.UserEntity.User.FirstName + ' ' + survey.UserEntity.User.LastName,
                Created_at = TimeZoneConverter.ConvertToTimezone(survey.Created_at, Timezone).ToString(dateFormat + " " + timeFormat),
                Surveys = survey.CustomerSurveyQuestions.Select(c => new CustomerSurveyAnswersDto
                {
                    Id = c.Id,
                    Questions = TransformSurveyQuestions(c.SurveyQuestions),
                    SurveyType = c.SurveyType,
                    Reviews = c.Reviews,
                    Feedback = c.Feedback,
                }).ToList(),
            };
        }
        /// <summary>
        /// Get Customer Surveys
        /// </summary>
        /// <param name="TenantId"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public async Task<SearchPage<int>> GetCustomerSurveys(Guid? TenantId, SearchPage<int> search, string Timezone)
        {
            // Same JWT-sourced timezone and formats as GetCustomerSurvey; the Timezone argument is
            // replaced.
            Timezone = _jwtService.ExtractTimezone();
            var dateFormat = _jwtService.ExtractDateFormat();
            var timeFormat = _jwtService.ExtractTimeFormat();
            var query = UnitOfWork.CustomerSurvey.GetQueryable(x => x.TenantId.Equals(TenantId))
                .Include(x => x.CustomerSurveyQuestions)
                .Include(x => x.UserEntity).ThenInclude(x => x.User)
                .AsQueryable();
            // With no submissions for the tenant at all, search is returned as passed in, with its
            // paging fields and Data left untouched.
            if (!query.Any())
            {
                return search;
            }
            // Case-insensitive substring match against the customer's or provider's first or last
            // name; null last names are skipped explicitly.
            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                var searchTerm = search.SearchTerm.ToLower();
                query = query.Where(x => x.Customer.FirstName.ToLower().Contains(searchTerm) ||
                                         (x.Customer.LastName != null && x.Customer.LastName.ToLower().Contains(searchTerm)) ||
                                         x.UserEntity.User.FirstName.ToLower().Contains(searchTerm) ||
                                         (x.UserEntity.User.LastName != null && x.UserEntity.User.LastName.ToLower().Contains(searchTerm)));
            }
            // Newest first, then one page. CurrentPage is 1-based, so page 3 with PageSize 10
            // skips 20 rows and takes the next 10.
            var customerSurveys = await query
                .OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync();
            // TotalCount counts the whole filtered query, not just this page. For example, 25
            // matches with PageSize 10 give TotalPages = ceil(2.5) = 3, so on page 3 HasNext is
            // false and HasPrevious is true.
            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
            // Customers are fetched in a second query, covering only the customer ids on this
            // page.
            var customerIds = customerSurveys.Select(x => x.CustomerId).AsEnumerable();
            var customers = await UnitOfWork.Client.GetAll(x => customerIds.Contains(x.Id));
            var response = new List<CustomerSurveyDto>();
            foreach (var item in customerSurveys)
            {
                var customer = customers.FirstOrDefault(x => x.Id == item.CustomerId);
                // A submission whose customer is not returned by that lookup is left out of Data,
                // though it still counts in TotalCount.
                if (customer != null)
                {

                    // Provider uses null-conditional access, so a missing user or name gives empty
                    // strings around the single space.
                    var customerSurveyDto = new CustomerSurveyDto
                    {
                        Id = item.Id,
                        CustomerEmail = customer.Email,
                        CustomerName = customer.FirstName + ' ' + customer.LastName,
                        Provider = (item.UserEntity?.User?.FirstName ?? string.Empty) + ' ' + (item?.UserEntity?.User?.LastName ?? string.Empty),
                        Created_at = TimeZoneConverter.ConvertToTimezone(item.Created_at, Timezone).ToString(dateFormat + " " + timeFormat),
                        Surveys = item.CustomerSurveyQuestions.Select(c => new CustomerSurveyAnswersDto
                        {
                            Id = c.Id,
                            Questions = TransformSurveyQuestions(c.SurveyQuestions),
                            SurveyType = c.SurveyType,
                            Reviews = c.Reviews,
                            Feedback = c.Feedback,
                        }).ToList(),
                    };
                    response.Add(customerSurveyDto);
                }
            }
            search.Data = response;
            return search;
        }
        /// <summary>
        /// Get Surveys By Customer
        /// </summary>
        /// <param name="CustomerId"></param>
        /// <param name="SurveyType"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public async Task<SearchPage<int>> GetSurveysByCustomer(Guid CustomerId, int SurveyType, SearchPage<int> search, string Timezone)
        {
            // Same JWT-sourced timezone and formats as the other customer-survey reads.
            Timezone = _jwtService.ExtractTimezone();
            var dateFormat = _jwtService.ExtractDateFormat();
            var timeFormat = _jwtService.ExtractTimeFormat();
            // Filtered by customer id only; no tenant condition is applied here.
            var query = UnitOfWork.CustomerSurvey.GetQueryable(x => x.CustomerId.Equals(CustomerId))
                .Include(x => x.Customer)
                .Include(x => x.CustomerSurveyQuestions)
                .Include(x => x.UserEntity).ThenInclude(x => x.User)
                .AsQueryable();
            // Same early return as GetCustomerSurveys: paging fields and Data stay as passed in.
            if (!query.Any())
            {
                return search;
            }
            // Same case-insensitive name search as GetCustomerSurveys.
            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                var searchTerm = search.SearchTerm.ToLower();
                query = query.Where(x => x.Customer.FirstName.ToLower().Contains(searchTerm) ||
                    (x.Customer.LastName != null && x.Customer.LastName.ToLower().Contains(searchTerm)) ||
                    x.UserEntity.User.FirstName.ToLower().Contains(searchTerm) ||
                    (x.UserEntity.User.LastName != null && x.UserEntity.User.LastName.ToLower().Contains(searchTerm)));
            }
            // Despite its name, this holds the page of CustomerSurvey rows, newest first, with the
            // same 1-based Skip/Take as GetCustomerSurveys.
            var customer = await query
                .OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync();
            // Paging values come from the filtered query, computed as in GetCustomerSurveys.
            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;

            // SurveyType filters the answer rows inside each submission, not the submissions
            // themselves. A submission with no rows of that type still appears with an empty
            // Surveys list and still counts toward TotalCount.
            var response = customer.Select(x => new CustomerSurveyDto
            {
                Id = x.Id,
                CustomerEmail = x.Customer.Email,
                CustomerName = x.Customer.FirstName + ' ' + x.Customer.LastName,
                Provider = x.UserEntity.User.FirstName + ' ' + x.UserEntity.User.LastName,
                Created_at = TimeZoneConverter.ConvertToTimezone(x.Created_at, Timezone).ToString(dateFormat + " " + timeFormat),
                Surveys = x.CustomerSurveyQuestions.Where(e => e.SurveyType == SurveyType).Select(c => new CustomerSurveyAnswersDto
                {
                    Id = c.Id,
                    Questions = TransformSurveyQuestions(c.SurveyQuestions),
                    SurveyType = c.SurveyType,
                    Reviews = c.Reviews,
                    Feedback = c.Feedback,
                }).ToList(),
            }).ToList();
            search.Data = response;
            return search;
        }

        /// <summary>
        /// Counts answer rows, not submissions: every CustomerSurveyQuestion of the tenant is
        /// loaded and tallied in memory. A type-1 row with Reviews 4 adds one each to TotalReviews,
        /// PositiveRMTReviews and FourStarReviews. Star buckets ignore type, and a type-1 or type-2
        /// row with Reviews 0 counts as negative but lands in no star bucket.
        /// </summary>
        public async Task<CustomerSurveyKPIsDto> GetCustomerSurveyKPIs(Guid TenantId)
        {
            // Get all survey questions for the tenant in a single database call
            var allQuestions = await UnitOfWork.CustomerSurvey
                .GetQueryable(x => x.TenantId.Equals(TenantId))
                .Include(x => x.CustomerSurveyQuestions)
                .SelectMany(x => x.CustomerSurveyQuestions)
                .ToListAsync();

            return new CustomerSurveyKPIsDto
            {
                TotalReviews = allQuestions.Count,
                PositiveRMTReviews = allQuestions.Count(a => a.SurveyType == 1 && a.Reviews >= 4),
                PositiveESPReviews = allQuestions.Count(a => a.SurveyType == 2 && a.Reviews >= 4),
                NegativeRMTReviews = allQuestions.Count(a => a.SurveyType == 1 && a.Reviews <= 3),
                NegativeESPReviews = allQuestions.Count(a => a.SurveyType == 2 && a.Reviews <= 3),
                FiveStarReviews = allQuestions.Count(a => a.Reviews == 5),
                FourStarReviews = allQuestions.Count(a => a.Reviews == 4),
                ThreeStarReviews = allQuestions.Count(a => a.Reviews == 3),
                TwoStarReviews = allQuestions.Count(a => a.Reviews == 2),
                OneStarReviews = allQuestions.Count(a => a.Reviews == 1),
            };
        }

        /// <summary>
        /// Seeds a tenant with ten single-question surveys, five per type, and orders each option
        /// list from most to least favourable. Nothing here checks for surveys the tenant already
        /// has.
        /// </summary>
        public async Task AddDefaultSurveyQuestions(Guid tenantId)
        {
            await AddSurveyWithQuestions(tenantId, SurveyType.RMTSurvey, new List<(string, string, List<string>)>
            {
                (
                    "Overall Satisfaction with the Referral Process",
                    "How satisfied are you with the referral service you received?",
                    new List<string> { "Very Satisfied", "Satisfied", "Neutral", "Dissatisfied", "Very Dissatisfied" }
                ),
                (
                    "Ease of Connecting with Service Provider",
                    "Was it easy to connect with the service provider through our referral process?",
                    new List<string> { "Very Easy", "Easy", "Neutral", "Difficult", "Very Difficult" }
                ),
                (
                    "Timeliness of the Referral",
                    "Did you receive the referral and connection in a timely manner?",
                    new List<string> { "Strongly Agree", "Agree", "Neutral", "Disagree", "Strongly Disagree" }
                ),
                (
                    "Clarity of Communication",
                    "How clear and helpful were the instructions and communication provided by our team?",
                    new List<string> { "Very Clear and Helpful", "Clear and Helpful", "Neutral", "Unclear and Unhelpful", "Very Unclear and Unhelpful" }
                ),
                (
                    "Likelihood to Recommend Our Referral Service",
                    "Based on your experience, how likely are you to recommend our referral service to others?",
                    new List<string> { "Very Likely", "Likely", "Neutral", "Unlikely", "Very Unlikely" }
                )
            });

            // Runs after the first call has finished saving its surveys and questions.
            await AddSurveyWithQuestions(tenantId, SurveyType.ServiceProviderSurvey, new List<(string, string, List<string>)>
            {
                (
                    "Overall Satisfaction with the Service Provider",
                    "How satisfied are you with the quality of service?",
                    new List<string> { "Very Satisfied", "Satisfied", "Neutral", "Dissatisfied", "Very Dissatisfied" }
                ),
                (
                    "Professionalism of Service Provider",
                    "Was the service provider professional and courteous during your interactions?",
                    new List<string> { "Strongly Agree", "Agree", "Neutral", "Disagree", "Strongly Disagree" }
                ),
                (
                    "Timeliness of Service",
                    "Did the provider see you in a timely manner?",
                    new List<string> { "Strongly Agree", "Agree", "Neutral", "Disagree", "Strongly Disagree" }
                ),
                (
                    "Satisfaction with Results/Outcome",
                    "Are you satisfied with the results or outcomes of the service you received?",
                    new List<string> { "Very Satisfied", "Satisfied", "Neutral", "Dissatisfied", "Very Dissatisfied" }
                ),
                (
                    "Likelihood to Return to this Provider",
                    "Based on your experience, how likely are you to seek services from this provider again?",
                    new List<string> { "Very Likely", "Likely", "Neutral", "Unlikely", "Very Unlikely" }
                )
            });
        }
        /// <summary>
        /// Each tuple becomes its own Survey titled with the tuple's title, holding exactly one
        /// question of QuestionType 3 whose options are serialized as a JSON array.
        /// </summary>
        private async Task AddSurveyWithQuestions(Guid tenantId, SurveyType surveyType, List<(string Title, string Question, List<string> AnswerOptions)> surveys)
        {
            var surveysToAdd = new List<Survey>();
            var surveyQuestionsToAdd = new List<SurveyQuestion>();

            foreach (var (title, question, answerOptions) in surveys)
            {
                var survey = new Survey
                {
                    Title = title,
                    SurveyType = (int)surveyType,
                    TenantId = tenantId
                };
                // Surveys and questions go into two lists with matching indexes, which the Id copy
                // below relies on.
                surveysToAdd.Add(survey);

                var surveyQuestion = new SurveyQuestion
                {
                    Question = question,
                    QuestionType = 3,
                    AnswersJSON = JsonSerializer.Serialize(answerOptions),
                };
                surveyQuestionsToAdd.Add(surveyQuestion);
            }

            foreach (var survey in surveysToAdd)
            {
                UnitOfWork.Survey.Add(survey);
            }
            // Saving the surveys first fills in their database-assigned Ids.
            await UnitOfWork.SaveChangesAsync();

            for (var i = 0; i < surveysToAdd.Count; i++)
            {
                // Index i pairs each question with the survey built from the same tuple; for
                // example, the second question gets the second survey's Id.
                surveyQuestionsToAdd[i].SurveyId = surveysToAdd[i].Id;
            }

            foreach (var surveyQuestion in surveyQuestionsToAdd)
            {
                UnitOfWork.SurveyQuestion.Add(surveyQuestion);
            }

            // All questions go in one second save.
            await UnitOfWork.SaveChangesAsync();
        }
        /// <summary>
        /// Get Survey Settings
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<SurveySettingsDto> GetSurveySettings(Guid tenantId)
        {
            // Uses the first settings row found for the tenant; with none, a default dto is
            // returned instead of null.
            var settings = await UnitOfWork.SurveySettings.GetQueryable(x => x.TenantId == tenantId).FirstOrDefaultAsync();
            if (settings == null)
            {
                return new SurveySettingsDto();
            }
            return new SurveySettingsDto
            {
                Id = settings.Id,
                InitialSendTimeHours = settings.InitialSendTimeHours,
                ReminderSendTimeHours = settings.ReminderSendTimeHours,
                ReminderChannel = settings.ReminderChannel,
                RepeatFrequency = settings.RepeatFrequency
            };
        }
        /// <summary>
        /// Update Survey Settings
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> UpdateSurveySettings(Guid tenantId, SurveySettingsVM dto)
        {
            // Upsert: creates the tenant's settings row on first call, otherwise overwrites all
            // four values from the dto.
            var settings = await UnitOfWork.SurveySettings.GetQueryable(x => x.TenantId == tenantId).FirstOrDefaultAsync();
            if (settings == null)
            {
                settings = new SurveySettings
                {
                    TenantId = tenantId,
                    InitialSendTimeHours = dto.InitialSendTimeHours,
                    ReminderSendTimeHours = dto.ReminderSendTimeHours,
                    ReminderChannel = dto.ReminderChannel,
                    RepeatFrequency = dto.RepeatFrequency
                };
                UnitOfWork.SurveySettings.Add(settings);
            }
            else
            {
                settings.InitialSendTimeHours = dto.InitialSendTimeHours;
                settings.ReminderSendTimeHours = dto.ReminderSendTimeHours;
                settings.ReminderChannel = dto.ReminderChannel;
                settings.RepeatFrequency = dto.RepeatFrequency;
                UnitOfWork.SurveySettings.Update(settings);
            }
            // One save covers either the insert or the update, and its result is returned.
            return await UnitOfWork.SaveChangesAsync();
        }
        /// <summary>
        /// Has Customer Completed Survey
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="tenantId"></param>
        /// <param name="inboundOutboundId"></param>
        /// <returns></returns>
        public bool HasCustomerCompletedSurvey(Guid customerId, Guid tenantId, long inboundOutboundId)
        {
            // Runs synchronously and is true when any submission exists for this customer, tenant
            // and InboundOutboundId, the same three values AddCustomerSurvey copies from the
            // token.
            return UnitOfWork.CustomerSurvey.GetQueryable(x => x.CustomerId == customerId && x.TenantId == tenantId
                 && x.InboundOutboundId == inboundOutboundId).Any();

        }
        /// <summary>
        /// Transform Survey Questions
        /// </summary>
        /// <param name="surveyQuestions"></param>
        /// <returns></returns>
        private static List<CustomerSurveyWithTitleDto> TransformSurveyQuestions(List<string> surveyQuestions)
        {
            // Null or empty input gives an empty list.
            if (surveyQuestions == null || !surveyQuestions.Any())
            {
                return new List<CustomerSurveyWithTitleDto>();
            }
            var response = new List<CustomerSurveyWithTitleDto>();
            // Each string must be a JSON object in the shape AddCustomerSurvey writes; a string
            // holding JSON null is skipped, while invalid JSON throws.
            foreach (var item in surveyQuestions.Select(json => JsonSerializer.Deserialize<CustomerSurveyWithTitleDto>(json)))
            {
                if (item != null)
                {
                    response.Add(item);
                }
            }
            return response;
        }
    }
}
