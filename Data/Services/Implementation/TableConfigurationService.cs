/*
 * Builds the column layout for one user's table of a given kind and loads the custom-field data
 * that table needs. Get reads the user's saved display-field rows for the target type, then picks
 * the matching custom fields and static column definitions. It appends columns to the caller's
 * table in a fixed order: a leading name (or city) column, then the configured or default columns,
 * then an action column for some types. For Customer, Entity and Individual tables it also reads
 * the custom-field values of the rows in the supplied query. The caller's table is changed in
 * place, and the tuple returns the loaded records and the chosen static columns.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility;
using static Data.Utility.Constants;
using Microsoft.EntityFrameworkCore;
using Models.DB.CustomFields;
using Models.Dto.CustomFields;
using Models.Utility.Constants;

namespace Data.Services.Implementation;

/// <summary>
/// Gets all data access through UnitOfWork from BaseService and declares no fields of its own.
/// </summary>
public class TableConfigurationService : BaseService, ITableConfigurationService
{
    /// <summary>
    /// Appends to table.Columns without clearing it, so columns already present stay first and two
    /// calls on the same table add every column twice. The first tuple item is empty unless the
    /// type is Customer and a query is given, and the third is the selected static definitions, not
    /// the final column list.
    /// </summary>
    public async Task<(List<CustomerCustomFields> customerCustomFields, List<CustomFields> customFields, List<TableDisplayFieldsColumnDto> updatedColumns)> Get<TDynamic, TEntity>(
        CustomFieldsTypes targetType,
        string userId,
        TableDisplayFieldsDto<TDynamic> table,
        IQueryable<TEntity> query = null,
        bool includeCustomFields = false
    ) where TDynamic : class where TEntity : class
    {
        // Includes inactive rows, because their presence alone switches the method from default
        // columns to the user's saved selection below.
        var displayFields = await UnitOfWork.CustomFieldTableDisplayFields.GetAll(x => x.ParentId.Equals(userId) && x.TargetType == (int)targetType);

        // Only active rows count here. The ids are shared by static columns and custom fields; for
        // example, rows for columns 3 (active) and 7 (inactive) give [3].
        var displayFieldsIds = displayFields.Where(df => df.IsActive).Select(x => x.ColumnId).ToArray();

        // Limited to custom fields owned by the same user, so a saved id that matches another
        // user's field is not resolved.
        var customFields = await UnitOfWork.CustomFields.GetAll(x => x.UserId.Equals(userId) && displayFieldsIds.Contains(x.Id));

        var tableFields = new List<TableDisplayFieldsColumnDto>();
        var customerCustomField = new List<CustomerCustomFields>();
        var entityCustomField = new List<EntityCustomFields>();

        var eIds = new List<string>();

        switch (targetType)
        {
            case CustomFieldsTypes.Inbound:

                // Id -1 keeps the leading column apart from static and custom column ids; every
                // case except Location keys it "name".
                table.Columns.Add(new TableDisplayFieldsColumnDto { Label = "Customer Name", Key = "name", Id = -1, FilterBy = true });

                // When the user has any saved rows, only static columns with active ids are kept;
                // otherwise the type's defaults are used. If every saved row is inactive, this
                // list is empty and the table ends up with only the leading and action columns.
                tableFields =
                    displayFields?.Any() == true ? StaticTableColumns.InboundTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                    : StaticTableColumns.InboundTableStaticColumns.Where(x => x.IsDefault).ToList();

                break;

            case CustomFieldsTypes.Outbound:

                table.Columns.Add(new TableDisplayFieldsColumnDto { Label = "Customer Name", Key = "name", Id = -1, FilterBy = true });


                tableFields =
                    displayFields?.Any() == true ? StaticTableColumns.OutboundTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                    : StaticTableColumns.OutboundTableStaticColumns.Where(x => x.IsDefault).ToList();

                break;

            case CustomFieldsTypes.Category:

                table.Columns.Add(new TableDisplayFieldsColumnDto { Label = "Category Name", Key = "name", Id = -1, FilterBy = true });

                tableFields =
                    displayFields?.Any() == true ? StaticTableColumns.CategoryTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                    : StaticTableColumns.CategoryTableStaticColumns.Where(x => x.IsDefault).ToList();

                break;

            case CustomFieldsTypes.Location:

                // Location leads with a city column keyed "city" instead of a name column.
                table.Columns.Add(new TableDisplayFieldsColumnDto { Id = -1, Label = "City/State", Key = "city", FilterBy = true, IsDefault = true });

                tableFields =
                     displayFields?.Any() == true ? StaticTableColumns.LocationTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                     : StaticTableColumns.LocationTableStaticColumns.Where(x => x.IsDefault).ToList();

                break;

            case CustomFieldsTypes.Entity:

                if (query is not null)
                {
                    // Reads each row's Id by reflection; the unboxing cast requires the property
                    // to be a long, and a missing Id property throws. The ids are turned into
                    // strings to compare with the string EntityId.
                    eIds = query.Select(x => ((long)x.GetType().GetProperty("Id")!.GetValue(x)).ToString()).ToList();

                    // Loads values only for the listed rows and for active displayed custom
                    // fields, with each value's field definition included.
                    entityCustomField = await UnitOfWork.EntityCustomFields.GetQueryable(x => displayFieldsIds.Contains(x.CustomFieldsId) && eIds.Contains(x.EntityId))
                                          .Include(x => x.CustomFields)
                                          .ToListAsync();
                }

                table.Columns.Add(new TableDisplayFieldsColumnDto { Label = "Entity Name", Key = "name", Id = -1, FilterBy = true, IsDefault = true });
                tableFields =
                     displayFields?.Any() == true ? StaticTableColumns.EntityTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                     : StaticTableColumns.EntityTableStaticColumns.Where(x => x.IsDefault).ToList();

                break;

            case CustomFieldsTypes.EntityRequest:

                table.Columns.Add(new TableDisplayFieldsColumnDto { Label = "Entity Name", Key = "name", Id = -1, FilterBy = true });

                tableFields =
                     displayFields?.Any() == true ? StaticTableColumns.EntityRequestTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                     : StaticTableColumns.EntityRequestTableStaticColumns.Where(x => x.IsDefault).ToList();
                break;

            case CustomFieldsTypes.IndividualRequest:

                table.Columns.Add(new TableDisplayFieldsColumnDto { Label = "Provider Name", Key = "name", Id = -1, FilterBy = true });

                tableFields =
                     displayFields?.Any() == true ? StaticTableColumns.ServiceProviderRequestTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                     : StaticTableColumns.ServiceProviderRequestTableStaticColumns.Where(x => x.IsDefault).ToList();

                break;

            case CustomFieldsTypes.CategoryRequest:

                table.Columns.Add(new TableDisplayFieldsColumnDto { Label = "Category Name", Key = "name", Id = -1, FilterBy = true });


                tableFields =
                    displayFields?.Any() == true ? StaticTableColumns.CategoryRequestTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                    : StaticTableColumns.CategoryRequestTableStaticColumns.Where(x => x.IsDefault).ToList();

                break;

            case CustomFieldsTypes.SpecialityRequest:

                table.Columns.Add(new TableDisplayFieldsColumnDto { Label = "Category Name", Key = "name", Id = -1, FilterBy = true });

                tableFields =
                    displayFields?.Any() == true ? StaticTableColumns.SpecialtyRequestTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                    : StaticTableColumns.SpecialtyRequestTableStaticColumns.Where(x => x.IsDefault).ToList();

                break;

            case CustomFieldsTypes.Role:

                table.Columns.Add(new TableDisplayFieldsColumnDto { Label = "Role Name", Key = "name", Id = -1, FilterBy = true });

                tableFields =
                    displayFields?.Any() == true ? StaticTableColumns.RoleTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                    : StaticTableColumns.RoleTableStaticColumns.Where(x => x.IsDefault).ToList();

                break;

            case CustomFieldsTypes.Customer:

                if (query is not null)
                {
                    // Customer rows are matched on a Guid Id rather than the long Id used for
                    // Entity and Individual.
                    var customersIds = query.Select(x => (Guid)x.GetType().GetProperty("Id").GetValue(x)).ToList();

                    customerCustomField = await UnitOfWork.CustomerCustomFields
                         .GetQueryable(x => displayFieldsIds.Contains(x.CustomFieldsId) && customersIds.Contains(x.ClientId))
                         .Include(x => x.CustomFields)
                         .ToListAsync();

                }

                table.Columns.Add(new TableDisplayFieldsColumnDto { Label = "Customer Name", Key = "name", Id = -1, FilterBy = true });

                tableFields =
                    displayFields?.Any() == true ? StaticTableColumns.CustomerTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                    : StaticTableColumns.CustomerTableStaticColumns.Where(x => x.IsDefault).ToList();

                break;

            case CustomFieldsTypes.Individual:

                if (query is not null)
                {

                    eIds = query.Select(x => ((long)x.GetType().GetProperty("Id")!.GetValue(x)).ToString()).ToList();

                    entityCustomField = await UnitOfWork.EntityCustomFields.GetQueryable(x => displayFieldsIds.Contains(x.CustomFieldsId) && eIds.Contains(x.EntityId))
                                          .Include(x => x.CustomFields)
                                          .ToListAsync();
                }

                table.Columns.Add(new TableDisplayFieldsColumnDto { Label = "Provider Name", Key = "name", Id = -1, FilterBy = true, IsDefault = true });

                tableFields =
                     displayFields?.Any() == true ? StaticTableColumns.ServiceProviderTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                     : StaticTableColumns.ServiceProviderTableStaticColumns.Where(x => x.IsDefault).ToList();


                break;

            case CustomFieldsTypes.Team:

                table.Columns.Add(new TableDisplayFieldsColumnDto { Label = "User", Key = "name", Id = -1, FilterBy = true });

                tableFields =
                    displayFields?.Any() == true ? StaticTableColumns.TeamTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList()
                    : StaticTableColumns.TeamTableStaticColumns.Where(x => x.IsDefault).ToList();


                break;

            // Other types add no leading column and leave tableFields empty, so any saved rows
            // that are not custom fields become blank columns below.
            default:
                break;
        }

        // Uses the same test as the switch, so both steps agree on whether saved rows or defaults
        // apply.
        if (displayFields?.Any() == true)
        {
            // The saved order replaces the static list's order; OrderBy is stable, so rows with
            // equal OrderNo keep their stored sequence.
            var fields = displayFields.Where(df => df.IsActive).OrderBy(x => x.OrderNo);

            foreach (var item in fields)
            {
                var col = new TableDisplayFieldsColumnDto();

                var label = string.Empty;
                var id = 0L;
                var filterBy = false;
                var key = string.Empty;

                // Custom fields are checked before static columns, so when a custom field and a
                // static column share an id, the custom field is shown.
                var customField = customFields.FirstOrDefault(x => x.Id == item.ColumnId);

                if (customField is not null)
                {
                    label = customField.Name;
                    id = customField.Id;
                    // Only phone, email and plain text fields can be filtered; fields of any other
                    // type get no filter.
                    filterBy = customField.Type.Equals("tel") || customField.Type.Equals("email") || customField.Type.Equals("text");
                    // Derives the key from the field name: "Tax Number" becomes "tax_number".
                    // Names that differ only in case, or in spaces versus underscores, produce the
                    // same key.
                    key = customField.Name.Replace(" ", "_").ToLower();
                }
                else
                {
                    // Falls back to the static columns chosen for this type; at this point
                    // tableFields holds only those whose ids are active.
                    var sField = tableFields.FirstOrDefault(x => x.Id == item.ColumnId);

                    if (sField is not null)
                    {
                        label = sField.Label;
                        id = sField.Id;
                        filterBy = sField.FilterBy;
                        // A static column's own key is kept when set; otherwise it is derived from
                        // the label in the same way as for custom fields.
                        key = string.IsNullOrEmpty(sField.Key) ? sField.Label.Replace(" ", "_").ToLower() : sField.Key;
                    }

                }

                // If the id matched neither source, the column is still added, with id 0 and an
                // empty label and key.
                col.FilterBy = filterBy;
                col.Id = id;
                col.Label = label;
                col.Key = key;

                table.Columns.Add(col);
            }
        }
        else
        {
            // Runs only when the user has no saved rows. Sortable is copied only on this path, so
            // saved layouts leave it at the DTO's default.
            foreach (var add in tableFields)
            {
                if (add.IsDefault)
                    table.Columns.Add(new TableDisplayFieldsColumnDto { FilterBy = add.FilterBy, Id = add.Id, Label = add.Label, Key = string.IsNullOrEmpty(add.Key) ? add.Label.Replace(" ", "_").ToLower() : add.Key, Sortable = add.Sortable });
            }
        }

        // The request types (entity, individual, category and speciality requests) get no action
        // column.
        switch (targetType)
        {
            case CustomFieldsTypes.Inbound:
            case CustomFieldsTypes.Outbound:
            case CustomFieldsTypes.Category:
            case CustomFieldsTypes.Location:
            case CustomFieldsTypes.Team:
            case CustomFieldsTypes.Role:
            case CustomFieldsTypes.Customer:
            case CustomFieldsTypes.Entity:
            case CustomFieldsTypes.Individual:

                // Added last so the action column always ends the row. Its Id 0 is the same id
                // that unresolved saved columns receive above.
                table.Columns.Add(new TableDisplayFieldsColumnDto { Id = 0, Key = "action", Label = "Action", Sortable = false });

                break;
        }

        // tableFields is the static selection made in the switch and does not reflect which
        // columns were finally added to table.Columns.
        return (customerCustomField, customFields, tableFields);
    }
}
