/*
 * Tracks a typed request with a status and a JSON payload against a required UserEntity, plus
 * optional links to Notes rows.
 */
using Models.DB.Users;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB
{
    public class EntityRequest:BaseModel<long>
    {
        public int RequestType { get; set; }
        public int Status { get; set; }
        public string? JsonObj { get; set; }

        [ForeignKey("Notes")]
        public long? NotesId { get; set; }
        public Notes? Notes { get; set; }
        /// <summary>
        /// This is kept separate from NotesId, so a rejection note can be a different Notes row.
        /// </summary>
        [ForeignKey("RejectionNotes")]
        public long? RejectionNotesId { get; set; }
        public Notes? RejectionNotes { get; set; }
        [ForeignKey("UserEntity")]
        public long UserEntityId { get; set; }
        public UserEntity? UserEntity { get; set; }
    }
}
