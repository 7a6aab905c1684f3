/*
 * Manages user-defined custom fields: their definitions per owner user and target type, the values
 * stored against customers (keyed by Guid) and entities (keyed by string), and the per-user table
 * column layout that mixes fixed columns with custom ones. Each method works through UnitOfWork
 * repositories. For writes it stages changes and then calls SaveChangesAsync once, returning its
 * result, and several writes skip the save and return true when nothing changed. CheckDuplicate is
 * a separate synchronous guard that throws instead of returning a result, and Add and Update do
 * not call it themselves. Read results are shaped into DTOs through Mapper.
 */
using Models.Utility.Constants;
using AutoMapper.Configuration;
using Data.Services.BaseServices;
using Data.Services.Contract;
using static Data.Utility.Constants;
using Microsoft.EntityFrameworkCore;
using Models.Dto.CustomFields;
using Models.Utility;
using Models.VM;


namespace Data.Services.Implementation
{
    /// <summary>
    /// Uses the UnitOfWork and Mapper members it inherits and declares no fields of its own, so
    /// each call works only on the data it loads.
    /// </summary>
    public class CustomFieldService : BaseService, ICustomFieldService
    {
        /// <summary>
        /// Returns only active definitions for this user and target type, in whatever order the
        /// repository yields them; GetAllForListing is the variant that includes inactive ones and
        /// sorts.
        /// </summary>
        public async Task<CustomFieldsDto[]> GetAll(string userId, int targetType)
        {
            var allCustomField = await UnitOfWork.CustomFields.GetAll(x => x.Active && x.UserId.Equals(userId) && x.TargetType == targetType);
            return Mapper.Map<CustomFieldsDto[]>(allCustomField);
        }
        public async Task<CustomFieldsValueDto[]> GetAllCustomerFieldWithValues(Guid clientId)
        {
            // Include loads each value's field definition so the mapping can read it. No Active
            // filter is applied, so values of deactivated fields are returned too.
            var customFieldValue = await UnitOfWork.CustomerCustomFields.GetQueryable(x => x.ClientId == clientId)
                                                                       .Include(x => x.CustomFields)
                                                                       .ToListAsync();
            return Mapper.Map<CustomFieldsValueDto[]>(customFieldValue);
        }
        public async Task<CustomFieldsValueDto[]> GetAllEntityFieldWithValues(string entityId)
        {
            // Same as the customer version, but over entity value rows matched by the string
            // EntityId.
            var entityFieldValues = await UnitOfWork.EntityCustomFields.GetQueryable(x => x.EntityId == entityId)
                                                                        .Include(x => x.CustomFields)
                                                                        .ToListAsync();
            return Mapper.Map<CustomFieldsValueDto[]>(entityFieldValues);
        }

        public async Task<CustomFieldsDto[]> GetAllForListing(string userId, int targetType)
        {
            // No Active filter here, so inactive definitions appear as well. Sorting by OrderNo
            // happens in memory on the mapped DTOs.
            var allCustomField = await UnitOfWork.CustomFields.GetAll(x => x.UserId.Equals(userId) && x.TargetType == targetType);
            return Mapper.Map<CustomFieldsDto[]>(allCustomField).OrderBy(x => x.OrderNo).ToArray();
        }

        /// <summary>
        /// Throws when the name is taken: either it matches a reserved built-in label for the
        /// target type, or the same user already has a definition with that Name and target type.
        /// Pass id when renaming an existing field so that the field itself is left out of the
        /// lookup.
        /// </summary>
        public void CheckDuplicate(string name, int type, string userId,long? id = null)
        {
            bool exist = false;
            // Reserved labels are compared ignoring case, so a Customer field named "Email"
            // matches "email" and throws. Target types other than Customer, Entity and Individual
            // skip these lists and face only the database check.
            string[] entityStatic = { "name", "first name", "last name", "email", "phone", "gender", "martial status", "address line 1", "address line 2" };
            string[] serviceProviderStatic = { "full name", "first name", "last name", "email", "phone", "address line 1", "address line 2", "category", "location", "specialty", "rating" };
            IQueryable<Models.DB.CustomFields.CustomFields> entityCustomeFields;
            if (type == (int)CustomFieldsTypes.Customer)
            {
                exist = entityStatic.Any(x => x.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
            else if (type == (int)CustomFieldsTypes.Entity || type == (int)CustomFieldsTypes.Individual)
            {
                exist = serviceProviderStatic.Any(x => x.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
            // The query runs only at Any() below. The Name comparison is part of the query
            // expression, so its case handling is not the OrdinalIgnoreCase used for the reserved
            // lists.
            entityCustomeFields = UnitOfWork.CustomFields.GetQueryable(x => x.UserId.Equals(userId) && x.Name.Equals(name) && x.TargetType == type);
            if (id.HasValue)
            {
                entityCustomeFields = entityCustomeFields.Where(x => x.Id != id);
            }
            if (entityCustomeFields.Any())
            {
                exist = true;

            }
            // Both checks feed one flag, so the same message covers a reserved name and an
            // existing definition.
            if (exist)
            {
                throw new Exception("Label already exist");
            }
        }
        public async Task<bool> Add(CustomFieldVM vm, string userId)
        {
            // Ownership comes from the userId argument, overriding whatever the mapping produced.
            // Type is lowercased before storing, and a null Type would throw
            // NullReferenceException here.
            var obj = Mapper.Map<Models.DB.CustomFields.CustomFields>(vm);
            obj.UserId = userId;
            obj.Type = obj.Type.ToLower();
            UnitOfWork.CustomFields.Add(obj);
            return await UnitOfWork.SaveChangesAsync();
        }
        public async Task<bool> Update(string name, bool isRequired, long id,string userId)
        {
            // The lookup filters by owner, so a field belonging to another user is treated as not
            // found and false is returned without saving. Only Name and IsRequired change, and no
            // duplicate check runs here.
            var entityCustomeFields = await UnitOfWork.CustomFields.Get(x => x.Id == id && x.UserId.Equals(userId));

            if (entityCustomeFields == null)
                return false;

            entityCustomeFields.Name = name;
            entityCustomeFields.IsRequired = isRequired;
            UnitOfWork.CustomFields.Update(entityCustomeFields);
            return await UnitOfWork.SaveChangesAsync();
        }
        /// <summary>
        /// A non-forced delete goes ahead only when no stored values reference the field, while a
        /// forced delete first removes those values. In both cases the field's table display rows
        /// are removed too.
        /// </summary>
        public async Task<bool> Delete(long id, string userId, bool forcefully)
        {
            var fields = await UnitOfWork.CustomFields.Get(x => x.Id == id && x.UserId.Equals(userId));
            int count = 0;
            if (fields == null)
                return false;

            // Usage is counted only for Entity and Individual (entity value rows) and for Customer
            // (customer value rows). For any other target type count stays 0, so the field is
            // deleted.
            if (!forcefully)
            {
                if (fields.TargetType == (int)CustomFieldsTypes.Entity || fields.TargetType == (int)CustomFieldsTypes.Individual)
                {
                    count = UnitOfWork.EntityCustomFields.Count(x => x.CustomFieldsId == fields.Id);
                }
                else if (fields.TargetType == (int)CustomFieldsTypes.Customer)
                {
                    count = UnitOfWork.CustomerCustomFields.Count(x => x.CustomFieldsId == fields.Id);
                }
            }
            else
            {
                if (fields.TargetType == (int)CustomFieldsTypes.Entity || fields.TargetType == (int)CustomFieldsTypes.Individual)
                {
                    var entityCustomFields = await UnitOfWork.EntityCustomFields.GetAll(x => x.CustomFieldsId == fields.Id);
                    UnitOfWork.EntityCustomFields.DeleteRange(entityCustomFields.ToArray());
                }

                else if (fields.TargetType == (int)CustomFieldsTypes.Customer)
                {
                    var customerCustomFields = await UnitOfWork.CustomerCustomFields.GetAll(x => x.CustomFieldsId == fields.Id);
                    UnitOfWork.CustomerCustomFields.DeleteRange(customerCustomFields.ToArray());
                }
            }

            // Display rows point at the field through ColumnId. These removals are staged before
            // the usage decision, but when the exception below is thrown, SaveChangesAsync is not
            // reached in this call.
            var tableDisplayField = await UnitOfWork.CustomFieldTableDisplayFields.GetAll(x => x.ColumnId == fields.Id);
            UnitOfWork.CustomFieldTableDisplayFields.DeleteRange(tableDisplayField.ToArray());

            // Example: a Customer field with 3 stored values and forcefully false gives count 3,
            // so it throws "This custom field is already associated with 3 Customer.", with the
            // enum value formatted by name.
            if (count == 0 | forcefully)
            {
                UnitOfWork.CustomFields.Delete(fields);
            }
            else
            {
                throw new Exception($"This custom field is already associated with {count} {(CustomFieldsTypes)fields.TargetType}.");
            }
            return await UnitOfWork.SaveChangesAsync();
        }
        /// <summary>
        /// Syncs the active set for one target type to vm.CustomFields. Listed fields become active
        /// and take the submitted OrderNo, and unlisted ones become inactive. A null or empty list
        /// deactivates every field of that type, and deactivated fields keep their old OrderNo.
        /// </summary>
        public async Task<bool> MakeActive(CustomFieldActiveVM vm, string userId)
        {
            var allCustomFields = await UnitOfWork.CustomFields.GetAll(x => x.UserId.Equals(userId) && x.TargetType == vm.TargetType);

            bool hasChange = false;
            foreach (var item in allCustomFields)
            {
                if (vm.CustomFields?.Any() == true)
                {
                    // Example: fields 1, 2 and 3 are active and vm lists only field 2 with OrderNo
                    // 5. Field 2 takes OrderNo 5 if it differs, while fields 1 and 3 are
                    // deactivated.
                    var data = vm.CustomFields.FirstOrDefault(x => x.Id == item.Id);

                    if (data != null)
                    {
                        if (item.Active == false)
                        {
                            item.Active = true;
                            item.OrderNo = data.OrderNo;
                            hasChange = true;
                        }
                        else if (item.OrderNo != data.OrderNo)
                        {
                            item.OrderNo = data.OrderNo;
                            hasChange = true;
                        }
                    }
                    else
                    {
                        if (item.Active == true)
                        {
                            item.Active = false;
                            hasChange = true;
                        }
                    }
                }
                else
                {
                    if (item.Active == true)
                    {
                        item.Active = false;
                        hasChange = true;
                    }
                }

            }
            // With no activation change or reorder, nothing is saved and true is returned.
            if (hasChange)
            {
                return await UnitOfWork.SaveChangesAsync();
            }
            return true;
        }
        /// <summary>
        /// Replaces the user's whole column layout for the target type: existing rows are removed
        /// and one row is added per dto entry. ParentId holds the userId.
        /// </summary>
        public async Task<bool> AddDisplayFieldsCustomFields(string userId, int targetType, CustomFieldTableDisplayFieldsDto[] dto)
        {
            var displayFields = await UnitOfWork.CustomFieldTableDisplayFields.GetAll(x => x.ParentId.Equals(userId) && x.TargetType == targetType);

            if (displayFields != null && displayFields.Any())
            {
                UnitOfWork.CustomFieldTableDisplayFields.DeleteRange(displayFields.ToArray());
            }

            if (dto?.Any() == true)
            {
                // OrderNo comes from array position starting at 1, so the third entry gets 3; any
                // OrderNo on the dto is ignored. val.Id becomes ColumnId and can be either a fixed
                // column id or a custom field id.
                foreach (var (val, i) in dto.Select((val, i) => (val, i)))
                {
                    var index = i + 1;
                    var newField = new Models.DB.CustomFields.CustomFieldTableDisplayFields
                    {
                        ParentId = userId,
                        ColumnId = val.Id,
                        IsActive = val.IsActive,
                        OrderNo = index,
                        TargetType = targetType,
                    };
                    UnitOfWork.CustomFieldTableDisplayFields.Add(newField);
                }
                // SaveChangesAsync is reached only when dto has entries. With a null or empty dto
                // the method returns true after staging the removals.
                return await UnitOfWork.SaveChangesAsync();
            }
            return true;
        }
        /// <summary>
        /// Builds the column picker list for a table: the fixed columns of the target type plus the
        /// user's custom fields, merged with any saved layout for that user and type.
        /// </summary>
        public async Task<List<CustomFieldTableDisplayFieldsDto>> GetCustomFieldForTableDisplayField(string userId, int targetType)
        {
            List<Models.DB.CustomFields.CustomFieldTableDisplayFields>? displayFields;
            List<Models.DB.CustomFields.CustomFields>? customFields;
            List<TableDisplayFieldsColumnDto>? columns;
            List<CustomFieldTableDisplayFieldsDto>? vm;

            // Each supported target type maps to a one-element array holding itself. Any other
            // value throws ArgumentOutOfRangeException before a query runs.
            int[] targetTypes = targetType switch
            {
                ((int)CustomFieldsTypes.Entity) => new[] { (int)CustomFieldsTypes.Entity },
                ((int)CustomFieldsTypes.Customer) => new[] { (int)CustomFieldsTypes.Customer },
                ((int)CustomFieldsTypes.Individual) => new[] { (int)CustomFieldsTypes.Individual },
                ((int)CustomFieldsTypes.Inbound) => new[] { (int)CustomFieldsTypes.Inbound },
                ((int)CustomFieldsTypes.Outbound) => new[] { (int)CustomFieldsTypes.Outbound },
                ((int)CustomFieldsTypes.Category) => new[] { (int)CustomFieldsTypes.Category },
                ((int)CustomFieldsTypes.Location) => new[] { (int)CustomFieldsTypes.Location },
                ((int)CustomFieldsTypes.Specialty) => new[] { (int)CustomFieldsTypes.Specialty },
                ((int)CustomFieldsTypes.EntityRequest) => new[] { (int)CustomFieldsTypes.EntityRequest },
                ((int)CustomFieldsTypes.CategoryRequest) => new[] { (int)CustomFieldsTypes.CategoryRequest },
                ((int)CustomFieldsTypes.IndividualRequest) => new[] { (int)CustomFieldsTypes.IndividualRequest },
                ((int)CustomFieldsTypes.SpecialityRequest) => new[] { (int)CustomFieldsTypes.SpecialityRequest },
                ((int)CustomFieldsTypes.Role) => new[] { (int)CustomFieldsTypes.Role },
                ((int)CustomFieldsTypes.Team) => new[] { (int)CustomFieldsTypes.Team },
                _ => throw new ArgumentOutOfRangeException(nameof(targetType)),
            };

            // Definitions are loaded regardless of Active and ordered by OrderNo, so custom fields
            // appear in their configured order.
            customFields = await UnitOfWork.CustomFields.GetAll(x => x.UserId.Equals(userId) && targetTypes.Contains(x.TargetType));
            if (customFields?.Any() == true)
            {
                customFields = customFields.OrderBy(x => x.OrderNo).ToList();
            }
            displayFields = await UnitOfWork.CustomFieldTableDisplayFields.GetAll(x => x.ParentId.Equals(userId) && x.TargetType == targetType);
            if (displayFields != null && displayFields.Any())
            {
                displayFields = displayFields.OrderBy(x => x.OrderNo).ToList();
            }

            // Fixed columns per target type. Specialty passes the switch above but has no case
            // here, so its columns stay the empty list.
            columns = new List<TableDisplayFieldsColumnDto>();
            switch (targetType)
            {
                case ((int)CustomFieldsTypes.Entity):
                    columns = StaticTableColumns.EntityTableStaticColumns;
                    break;
                case ((int)CustomFieldsTypes.Individual):
                    columns = StaticTableColumns.ServiceProviderTableStaticColumns;
                    break;
                case ((int)CustomFieldsTypes.Customer):
                    columns = StaticTableColumns.CustomerTableStaticColumns;
                    break;
                case ((int)CustomFieldsTypes.Inbound):
                    columns = StaticTableColumns.InboundTableStaticColumns;
                    break;
                case ((int)CustomFieldsTypes.Outbound):
                    columns = StaticTableColumns.OutboundTableStaticColumns;
                    break;
                case ((int)CustomFieldsTypes.Category):
                    columns = StaticTableColumns.CategoryTableStaticColumns;
                    break;
                case ((int)CustomFieldsTypes.Location):
                    columns = StaticTableColumns.LocationTableStaticColumns;
                    break;
                case ((int)CustomFieldsTypes.EntityRequest):
                    columns = StaticTableColumns.EntityRequestTableStaticColumns;
                    break;
                case ((int)CustomFieldsTypes.CategoryRequest):
                    columns = StaticTableColumns.CategoryRequestTableStaticColumns;
                    break;
                case ((int)CustomFieldsTypes.IndividualRequest):
                    columns = StaticTableColumns.ServiceProviderRequestTableStaticColumns;
                    break;
                case ((int)CustomFieldsTypes.SpecialityRequest):
                    columns = StaticTableColumns.SpecialtyRequestTableStaticColumns;
                    break;
                case ((int)CustomFieldsTypes.Role):
                    columns = StaticTableColumns.RoleTableStaticColumns;
                    break;
                case ((int)CustomFieldsTypes.Team):
                    columns = StaticTableColumns.TeamTableStaticColumns;
                    break;

            }
            vm = new List<CustomFieldTableDisplayFieldsDto>();
            // If GetAll returns null, neither branch runs and an empty list is returned.
            if (displayFields != null && !displayFields.Any())
            {
                //Means it is first time
                foreach (var (val, i) in columns.Select((val, i) => (val, i)))
                {
                    // Without a saved layout, fixed columns are numbered 1..n in their declared
                    // order and are active only if marked default.
                    var index = i + 1;
                    var dt = new CustomFieldTableDisplayFieldsDto
                    {
                        Name = val.Label,
                        IsActive = val.IsDefault,
                        Id = val.Id,
                        OrderNo = index,
                    };

                    vm.Add(dt);
                }
                if (customFields?.Any() == true)
                {
                    // Custom fields start hidden and keep their own OrderNo, which can repeat
                    // numbers already given to the fixed columns.
                    foreach (var (val, i) in customFields.Select((val, i) => (val, i)))
                    {
                        var dt = new CustomFieldTableDisplayFieldsDto
                        {
                            Name = val.Name,
                            IsActive = false,
                            Id = val.Id,
                            OrderNo = val.OrderNo,
                        };
                        vm.Add(dt);
                    }
                }

            }
            else if (displayFields != null && displayFields.Any())
            {
                //Has values in DB 
                foreach (var item in displayFields)
                {
                    // Each saved row is matched first against the fixed columns, then against
                    // custom fields, by the same ColumnId. A custom field whose Id equals a fixed
                    // column Id therefore resolves as the fixed column, and rows matching neither,
                    // such as one for a removed field, are dropped.
                    var column = columns.FirstOrDefault(x => x.Id == item.ColumnId);
                    if (column != null)
                    {
                        var dt = new CustomFieldTableDisplayFieldsDto
                        {
                            Name = column.Label,
                            IsActive = item.IsActive,
                            Id = column.Id,
                            OrderNo = item.OrderNo
                        };
                        vm.Add(dt);
                    }
                    else if (customFields?.Any() == true)
                    {
                        var tableCustomFields = customFields.FirstOrDefault(x => x.Id == item.ColumnId);
                        if (tableCustomFields != null)
                        {
                            var dt = new CustomFieldTableDisplayFieldsDto
                            {
                                Name = tableCustomFields.Name,
                                IsActive = item.IsActive,
                                Id = tableCustomFields.Id,
                                OrderNo = item.OrderNo
                            };
                            vm.Add(dt);
                        }
                    }



                }


                // Anything missing from the saved layout is appended after it. Custom fields not
                // yet in the layout come in hidden with their own OrderNo.
                var displayFieldsIds = displayFields.Select(x => x.ColumnId).ToList();
                if (customFields?.Any() == true)
                {
                    var dataNotExistInDisplayFields = customFields.Where(x => !displayFieldsIds.Contains(x.Id)).ToArray();
                    if (dataNotExistInDisplayFields != null && dataNotExistInDisplayFields.Any())
                    {
                        foreach (var item in dataNotExistInDisplayFields)
                        {
                            var dt = new CustomFieldTableDisplayFieldsDto
                            {
                                Name = item.Name,
                                IsActive = false,
                                Id = item.Id,
                                OrderNo = item.OrderNo
                            };
                            vm.Add(dt);
                        }

                    }
                }


                // Fixed columns missing from the layout use their default flag and take their Id
                // as OrderNo; for example, a column with Id 4 gets OrderNo 4.
                var remainingColumns = columns.Where(x => !displayFieldsIds.Contains(x.Id)).ToArray();
                if (remainingColumns != null && remainingColumns.Any())
                {
                    foreach (var item in remainingColumns)
                    {
                        var dt = new CustomFieldTableDisplayFieldsDto
                        {
                            Name = item.Label,
                            IsActive = item.IsDefault,
                            Id = item.Id,
                            OrderNo = (int)item.Id
                        };
                        vm.Add(dt);
                    }
                }



            }

            // The list is in build order and is not sorted by OrderNo here.
            return vm;
        }

        /// <summary>
        /// Adds one value row per input with real content. Inputs that are null, empty,
        /// whitespace-only, or the literal text "null" or "undefined" are skipped, so values "  ",
        /// "null" and "42" add only the "42" row. Existing rows for the customer are neither
        /// checked nor replaced.
        /// </summary>
        public async Task<bool> AddCustomFieldInputsForCustomer(CustomFieldInputVM[] vm, Guid customerId)
        {
            bool hasData = false;
            foreach (var item in vm)
            {
                if (!string.IsNullOrEmpty(item.Value) && !string.IsNullOrWhiteSpace(item.Value) && !item.Value.Equals("null") && !item.Value.Equals("undefined"))
                {
                    hasData = true;
                    UnitOfWork.CustomerCustomFields.Add(new Models.DB.CustomFields.CustomerCustomFields { CustomFieldsId = item.CustomFieldsId, Value = item.Value, ClientId = customerId });
                }

            }
            if (hasData)
            {
                return await UnitOfWork.SaveChangesAsync();
            }
            // With nothing to add, the method still returns true without saving.
            return true;
        }
        public async Task<bool> UpdateCustomFieldInputsForCustomer(CustomFieldInputVM[] vm, Guid customerId)
        {
            // Loads every stored value for the customer. Inputs whose field id has no stored row
            // are treated as new.
            var allCustomFieldsValues = await UnitOfWork.CustomerCustomFields.GetAll(x => x.ClientId.Equals(customerId));
            var allCustomFieldsId = allCustomFieldsValues.Select(x => x.CustomFieldsId).ToList();
            var newCustomFields = vm.Where(x => !allCustomFieldsId.Contains(x.CustomFieldsId)).ToList();
            bool hasData = false;
            foreach (var item in allCustomFieldsValues)
            {
                // Placeholder values already stored are set to null in memory first, so a
                // submitted null compares equal. This normalization alone does not set hasData.
                if (string.IsNullOrEmpty(item.Value) || string.IsNullOrWhiteSpace(item.Value) || item.Value.Equals("null") || item.Value.Equals("undefined"))
                {
                    item.Value = null;
                }
                var matchData = vm.FirstOrDefault(x => x.CustomFieldsId == item.CustomFieldsId);
                if (matchData != null)
                {
                    // The comparison is ordinal. A differing submitted value is copied as-is,
                    // including empty or "null" text, and stored rows whose field is absent from
                    // vm stay unchanged.
                    if (!string.Equals(item.Value, matchData.Value))
                    {
                        item.Value = matchData.Value;
                        hasData = true;
                    }
                }
            }

            if (newCustomFields.Any())
            {
                foreach (var item in newCustomFields)
                {
                    // New inputs pass the same content filter as AddCustomFieldInputsForCustomer.
                    if (!string.IsNullOrEmpty(item.Value) && !string.IsNullOrWhiteSpace(item.Value) && !item.Value.Equals("null") && !item.Value.Equals("undefined"))
                    {
                        hasData = true;
                        UnitOfWork.CustomerCustomFields.Add(new Models.DB.CustomFields.CustomerCustomFields { CustomFieldsId = item.CustomFieldsId, Value = item.Value, ClientId = customerId });
                    }

                }
            }

            if (hasData)
            {
                return await UnitOfWork.SaveChangesAsync();
            }
            return true;
        }

        /// <summary>
        /// Entity counterpart of AddCustomFieldInputsForCustomer, with the same filtering, keyed by
        /// the string entityId.
        /// </summary>
        public async Task<bool> AddCustomFieldInputsForEntity(CustomFieldInputVM[] vm, string entityId)
        {
            bool hasData = false;
            foreach (var item in vm)
            {
                if (!string.IsNullOrEmpty(item.Value) && !string.IsNullOrWhiteSpace(item.Value) && !item.Value.Equals("null") && !item.Value.Equals("undefined"))
                {
                    hasData = true;
                    UnitOfWork.EntityCustomFields.Add(new Models.DB.CustomFields.EntityCustomFields { CustomFieldsId = item.CustomFieldsId, Value = item.Value, EntityId = entityId });
                }
            }
            if (hasData)
            {
                return await UnitOfWork.SaveChangesAsync();
            }
            return true;
        }
        /// <summary>
        /// Entity counterpart of UpdateCustomFieldInputsForCustomer: same placeholder
        /// normalization, ordinal comparison and filtering of new rows.
        /// </summary>
        public async Task<bool> UpdateCustomFieldInputsForEntity(CustomFieldInputVM[] vm, string entityId)
        {
            var allCustomFieldsValues = await UnitOfWork.EntityCustomFields.GetAll(x => x.EntityId.Equals(entityId));
            var allCustomFieldsId = allCustomFieldsValues.Select(x => x.CustomFieldsId).ToList();
            var newCustomFields = vm.Where(x => !allCustomFieldsId.Contains(x.CustomFieldsId)).ToList();
            bool hasData = false;
            foreach (var item in allCustomFieldsValues)
            {
                if (string.IsNullOrEmpty(item.Value) || string.IsNullOrWhiteSpace(item.Value) || item.Value.Equals("null") || item.Value.Equals("undefined"))
                {
                    item.Value = null;
                }
                var matchData = vm.FirstOrDefault(x => x.CustomFieldsId == item.CustomFieldsId);
                if (matchData != null)
                {
                    if (!string.Equals(item.Value, matchData.Value))
                    {
                        item.Value = matchData.Value;
                        hasData = true;
                    }
                }
            }

            if (newCustomFields.Any())
            {
                foreach (var item in newCustomFields)
                {
                    if (!string.IsNullOrEmpty(item.Value) && !string.IsNullOrWhiteSpace(item.Value) && !item.Value.Equals("null") && !item.Value.Equals("undefined"))
                    {
                        hasData = true;
                        UnitOfWork.EntityCustomFields.Add(new Models.DB.CustomFields.EntityCustomFields { CustomFieldsId = item.CustomFieldsId, Value = item.Value, EntityId = entityId });
                    }

                }
            }

            // Saves once for both changed and added rows, and returns true without saving when
            // nothing changed.
            if (hasData)
            {
                return await UnitOfWork.SaveChangesAsync();
            }
            return true;
        }
    }
}
