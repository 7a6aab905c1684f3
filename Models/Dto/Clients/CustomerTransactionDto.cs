/*
 * Holds one trail entry: a long id, title, optional date, integer type and status codes, comment
 * and note text, and a creation time kept as a string.
 */
using System;

namespace Models.Dto.Clients
{
    public class TrailDto
    {
        public long Id { get; set; }
        public string? Title { get; set; }
        public DateTime? Date { get; set; }
        public int Type { get; set; }
        public int Status { get; set; }
        public string? Comments { get; set; }
        public string? Notes { get; set; }
        public string? Created_at { get; set; }

    }
}
