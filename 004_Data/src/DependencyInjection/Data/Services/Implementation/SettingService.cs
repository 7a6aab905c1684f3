using AutoMapper;
using Data.Repositories.Contract;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Models.BaseModel;
using Models.DB;
using Models.DB.WorkFlow;
using Models.Dto;
using Models.Dto.Notification;
using Models.Dto.UploadFile;
using Models.Dto.Workflow;
using Models.Dto.Workflow.Enums;
using Models.SignalRHubs;
using Models.Templates.WorkFlow;
using Models.VM;
using Models.VM.Settings;
using Newtonsoft.Json;
using Services.Utility.Excel;
using System;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    public class SettingService : BaseService, ISettingService
    {
        public async Task<SettingsDto> Get(string userId)
        {
            var settings = await UnitOfWork.Settings.Get(x => x.UserId.Equals(userId));
            return Mapper.Map<SettingsDto>(settings);
        }

        public async Task<bool> Add(SettingsDto settingsDto, string userId)
        {
            UnitOfWork.Settings.Add(new Settings
            {
                Timezone = settingsDto.Timezone,
                DateFormat = settingsDto.DateFormat,
                TimeFormat = settingsDto.TimeFormat,
                UserId = userId,
            });

            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<bool> Update(SettingsDto settingsDto, string userId)
        {
            var settings = await UnitOfWork.Settings.Get(x => x.UserId.Equals(userId));

            if(settings == null)
            {
                return false;
            }

            if (settings.Timezone != settingsDto.Timezone || settings.DateFormat != settingsDto.DateFormat || settings.TimeFormat != settingsDto.TimeFormat)
            {
                settings.Timezone = settingsDto.Timezone;
                settings.DateFormat = settingsDto.DateFormat;
                settings.TimeFormat = settingsDto.TimeFormat;

                return await UnitOfWork.SaveChangesAsync();
            }

            return true;
        }


    }
}
