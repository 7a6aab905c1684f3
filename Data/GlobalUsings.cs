// The original project's global usings, as far as ProfileService (which has no using lines) needs them.
global using Data.Services.BaseServices;
global using Data.Services.Contract;
global using Data.Utility;
global using Microsoft.AspNetCore.Http;
global using Microsoft.EntityFrameworkCore;
global using Microsoft.Extensions.Configuration;
global using Models.Dto;
global using Models.VM;
global using VM = Models.VM;
global using Attachments = Models.DB.Attachments;
global using UserSocialLinks = Models.DB.Users.UserSocialLinks;
