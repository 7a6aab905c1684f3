/*
 * Presents a survey with its questions, and GroupedSurveyVM collects such surveys under an
 * optional title. The formatted date properties are computed on each read from the stored DateTime
 * values.
 */
using Models.DB.Surveys;
using System;
using System.Collections.Generic;

namespace Models.Dto.Surveys
{
    public class SurveyVM
    {
        public long Id { get; set; }
        public int SurveyType {  get; set; }
        public DateTime Created_at { get; set; }
        public DateTime? Updated_at { get; set; }
        /// <summary>
        /// The format uses a 12-hour clock with an AM/PM marker, so 14:05:09 gives 02:05:09 PM; the
        /// "/" separator and the marker come from the current culture.
        /// </summary>
        public string FormattedCreatedAt => Created_at.ToString("dd/MM/yyyy hh:mm:ss tt");
        /// <summary>
        /// A null Updated_at yields null here rather than an empty string.
        /// </summary>
        public string? FormattedUpdatedAt => Updated_at?.ToString("dd/MM/yyyy hh:mm:ss tt"); // Format for nullable DateTime
        public string Title { get; set; } = string.Empty;
        public List<SurveyQuestionVM> Questions { get; set; } = new List<SurveyQuestionVM>();

    }

    public class GroupedSurveyVM
    {
        public string? Title { get; set; }
        public List<SurveyVM>? Surveys { get; set; }
    }
}
