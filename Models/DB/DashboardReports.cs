/*
 * Records a generated report's title, types, creation time and URL. It declares its own Guid key
 * and holds UserId with no navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models.DB
{
    public class DashboardReport
    {
        [Key]
        public Guid Id { get; set; }

        public string? Title { get; set; }
        public string? ReportTypes { get; set; }

        public DateTime GeneratedAt { get; set; }
        public string? URL { get; set; }

        public Guid UserId { get; set; }
    }
}
