/*
 * Each reminder frequency value is the repeat interval in days, with zero meaning no repeat;
 * SurveyChannel picks email, SMS or both.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Models.DB.Clients;

namespace Models.DB.Surveys;

public enum ReminderFrequency
{
    DontRepeat = 0,
    Everyday = 1,
    EveryThreeDays = 3,
    EverySevenDays = 7,
    EveryFourteenDays = 14
}

public enum SurveyChannel
{
    EmailAndSms = 0,
    EmailOnly = 1,
    SmsOnly = 2
}
