/*
 * Reads, creates and updates a user's timezone, date-format and time-format settings. Records are
 * looked up by user id through the unit of work, and Get maps them to a DTO. Add and Update report
 * whether the save succeeded as a bool.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Models.DB;
using Models.Dto;
using Models.VM;
using Newtonsoft.Json;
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

        /// <summary>
        /// Only the three format fields are copied from the DTO, and the owner comes from the
        /// userId argument rather than the DTO.
        /// </summary>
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

            // Update never creates a record, so with no settings row for this user it returns
            // false and Add is needed first.
            if(settings == null)
            {
                return false;
            }

            // When all three values already match, the save is skipped and true is returned
            // without touching the database.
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
