/*
 * Shapes dashboard report requests and results. GenerateReportDto names the report types,
 * organization ids, a format string and a from–to range, and DashboardReport wraps a type, title
 * and generation time around a DashboardKPIsDto that gathers optional customer, referral,
 * category, location, map and entity KPI blocks. ReportGenerationData and ReportGenerationResponse
 * both carry an email-sent flag and a list of generated files that starts empty.
 */
using Models.Dto.Clients;
using Models.Dto.User;
using Models.VM;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Models.Dto.Dashboard
{
    /// <summary>
    /// Pairs a report's Guid with an optional title.
    /// </summary>
    public class UpdateReportDto
    {
        public string? Title { get; set; }

        public Guid Id { get; set; }

    }
    public class GenerateReportDto
    {

        public string? format { get; set; }

        public List<ReportTypes>? reportTypes { get; set; }
        public List<Guid>? organizations { get; set; }

        /// <summary>
        /// from and to are not nullable, so a request that omits them yields DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime from { get; set; }
        public DateTime to { get; set; }
    }
    public class DashboardReport
    {
        public string ReportType { get; set; } = "";
        public string Title { get; set; } = "";
        public string? GeneratedAt { get; set; }
        public DashboardKPIsDto? DashboardKPIsDto { get; set; }
    }

    public class DashboardKPIsDto
    {

        public CustomerKPIsDto? CustomerKPIsDto { get; set; }

        public ReferralInboundKPIsDto? ReferralInboundKPIsDto { get; set; }

        public ReferralOutboundKPIsDto? ReferralOutboundKPIsDto { get; set; }
        public CategoryKPIsDto? CategoryKPIsDto { get; set; }
        public EntityLocationsKPIsDto? EntityLocationsKPIsDto { get; set; }

        public EntityMapKPIsVM? EntityMapKPIsVM { get; set; }

        public EntityKPIsDto? EntityKPIsDto { get; set; }

        /// <summary>
        /// SPKPIsDto reuses the EntityKPIsDto type but is a separate block from the EntityKPIsDto
        /// property above.
        /// </summary>
        public EntityKPIsDto? SPKPIsDto { get; set; }

    }
    public class ReportGenerationData
    {
        public bool IsEmailSent { get; set; }
        public int formatsDone { get; set; }
        public string? baseFileName { get; set; }

        public List<GeneratedFile> GeneratedFiles { get; set; } = new List<GeneratedFile>();
    } 
    public class ReportGenerationResponse
    {
        public int StatusCode { get; set; }
        /// <summary>
        /// The message starts as a success text, so a caller that reports a failure has to
        /// overwrite it.
        /// </summary>
        public string message { get; set; } = "Reports generated successfully!";
        public string? BaseName { get; set; }
        public bool IsEmailSent { get; set; }

        public List<GeneratedFile> GeneratedFiles { get; set; } = new List<GeneratedFile>();
    }
}
