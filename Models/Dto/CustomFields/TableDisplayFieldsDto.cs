/*
 * Packages rows of any type T with a list of column descriptors for a display table. Columns and
 * Data start as empty lists, and each new column starts with Sortable set to true while FilterBy
 * and IsDefault start false.
 */
using System.Collections.Generic;

namespace Models.Dto.CustomFields
{
    public class TableDisplayFieldsDto<T>
    {
        public TableDisplayFieldsDto()
        {
            Columns = new List<TableDisplayFieldsColumnDto>();
            Data = new List<T>();
        }

        public List<TableDisplayFieldsColumnDto> Columns { get; set; }
        public List<T> Data { get; set; }
    }
    public class TableDisplayFieldsColumnDto
    {
        public TableDisplayFieldsColumnDto()
        {
            // Columns are sortable unless a caller sets Sortable to false.
            Sortable = true;
        }
        public long Id { get; set; }
        public string? Label { get; set; }
        public string? Key { get; set; }
        public bool Sortable { get; set; }
        public bool FilterBy { get; set; }
        public bool IsDefault { get; set; }

    }

}
