/*
 * Holds fixed column descriptors for fourteen tables, each a public static list of
 * TableDisplayFieldsColumnDto built by a field initializer when the nested class is first used.
 * Every entry carries a negative Id, a display Label, a FilterBy flag and an IsDefault flag, and
 * some also carry a Key. Ids restart at -2 in every list and step down by one, so an Id names a
 * column only together with its list: -4 is Address for customers, Location for the network table
 * and Entity for service providers. The lists share no state with each other and need no call
 * order.
 */
using Models.Dto.CustomFields;

namespace Data.Utility
{
    public static partial class Constants
    {
    /// <summary>
    /// The fields are neither readonly nor copied when read, so adding, removing or editing an
    /// entry changes that list for every later reader in the process. The entity and service
    /// provider lists match entry for entry except Id -4, which reads Service Provider in one and
    /// Entity in the other. IsDefault is false on only six entries: Address and Gender for
    /// customers, and Email, Location, Specialties and Rating for the network table. Key is set on
    /// only eight entries: seven camelCase keys in the customer list and sender_name on the service
    /// provider request list.
    /// </summary>
    public static class StaticTableColumns
    {
        // customer table static columns
        public static List<TableDisplayFieldsColumnDto> CustomerTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Email", FilterBy = true, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Phone", FilterBy = true,IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -4, Label = "Address",FilterBy = true, IsDefault = false},
            new TableDisplayFieldsColumnDto { Id = -5, Label = "Gender", FilterBy = false, IsDefault = false},
            new TableDisplayFieldsColumnDto { Id= -6, Label = "Pref. Language", Key = "preferredLanguage", FilterBy = true, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -7, Label = "Pref. Medium", Key = "preferredContact", FilterBy = true, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -8, Label = "Inquiry Date", Key = "inquiryDate", FilterBy = false,IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -9, Label = "Service Industry", Key = "serviceIndustry", FilterBy = true, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -10, Label = "Service Specialty", Key = "serviceSpecialty", FilterBy = true, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -11, Label = "Inquiry Details", Key = "inquiryDetails", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -12, Label = "Created By", FilterBy = true, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -13, Label = "Created At", FilterBy=false, IsDefault = true },
            new TableDisplayFieldsColumnDto { Id = -14, Label = "Referral Source", Key = "referralSource", FilterBy = true, IsDefault = true}
        };

        //network table static columns 
        public static List<TableDisplayFieldsColumnDto> NetworkTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Email", FilterBy = true, IsDefault = false},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Phone", FilterBy = true,IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -4, Label = "Location",FilterBy = false, IsDefault = false},
            new TableDisplayFieldsColumnDto { Id = -5, Label = "Category", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -6, Label = "Specialties", FilterBy = false, IsDefault = false},
            new TableDisplayFieldsColumnDto { Id = -7, Label = "Address", FilterBy = true, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -8, Label = "Rating", FilterBy = false, IsDefault = false}
        };

        // entities table static columns  
        public static List<TableDisplayFieldsColumnDto> EntityTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Email", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Phone", FilterBy = false,IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -4, Label = "Service Provider",FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -5, Label = "Address", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -6, Label = "Ratings", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -7, Label = "Category", FilterBy = true, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -8, Label = "Created by", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -9, Label = "Created at", FilterBy=false, IsDefault = true },
            new TableDisplayFieldsColumnDto { Id = -10, Label = "Status", FilterBy=false, IsDefault = true },
            new TableDisplayFieldsColumnDto { Id = -11, Label = "Specialities", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -12, Label = "City", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -13, Label = "State",FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -14, Label = "County",FilterBy = false, IsDefault = true}
        };

        
        //service provider table static columns
        public static List<TableDisplayFieldsColumnDto> ServiceProviderTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Email", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Phone", FilterBy = false,IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -4, Label = "Entity",FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -5, Label = "Address", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -6, Label = "Ratings", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -7, Label = "Category", FilterBy = true, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -8, Label = "Created by", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -9, Label = "Created at", FilterBy=false, IsDefault = true },
            new TableDisplayFieldsColumnDto { Id = -10, Label = "Status", FilterBy=false, IsDefault = true },
            new TableDisplayFieldsColumnDto { Id = -11, Label = "Specialities", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -12, Label = "City", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -13, Label = "State",FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -14, Label = "County",FilterBy = false, IsDefault = true}
        };


        //inbound table static columns 
        public static List<TableDisplayFieldsColumnDto> InboundTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Referred By" ,FilterBy = true, IsDefault=true},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Date", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -4, Label = "Note", FilterBy = true, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -5, Label = "Expiration", FilterBy = false, IsDefault = true },
            new TableDisplayFieldsColumnDto { Id = -6, Label = "Status", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -7, Label = "Assigned to", FilterBy = false, IsDefault = true}

        };

        //outbound table static columns
        public static List<TableDisplayFieldsColumnDto> OutboundTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Referred To", FilterBy = true 	,IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Date", FilterBy = false, IsDefault= true},
            new TableDisplayFieldsColumnDto { Id = -4, Label = "Note", FilterBy = false,IsDefault=true},
            new TableDisplayFieldsColumnDto { Id = -5, Label = "Expiration", FilterBy = false,IsDefault=true },
            new TableDisplayFieldsColumnDto { Id = -6, Label = "Status",FilterBy = false,IsDefault = true}

   
        };

        //category table static columns
        public static List<TableDisplayFieldsColumnDto> CategoryTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Specialties",FilterBy = true, 	IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Created by", FilterBy=true,	IsDefault=true},
            new TableDisplayFieldsColumnDto { Id = -4, Label = "Created at", FilterBy=false, 	IsDefault=true},
        };

        //location table static columns
        public static List<TableDisplayFieldsColumnDto> LocationTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Location", FilterBy = false, 	IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Created by",FilterBy = false, 	IsDefault=true},
            new TableDisplayFieldsColumnDto { Id = -4, Label = "Created at", FilterBy = false, 	IsDefault=true}
        };
        //entity request table
        public static List<TableDisplayFieldsColumnDto> EntityRequestTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Entity Email", FilterBy = false, 	IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Entity Phone", FilterBy = false, 	IsDefault=true},
            new TableDisplayFieldsColumnDto { Id = -4, Label = "Entity Address", FilterBy = false,	IsDefault=true},
            new TableDisplayFieldsColumnDto { Id = -5, Label = "Sender Name", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -6, Label = "Status", FilterBy = true, IsDefault = true},
        };
        //service provider requests
        public static List<TableDisplayFieldsColumnDto> ServiceProviderRequestTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Email", FilterBy = false, 	IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Phone", FilterBy = false,	IsDefault=true},
            new TableDisplayFieldsColumnDto { Id = -4, Label = "Address", FilterBy = false,	IsDefault=true},
            new TableDisplayFieldsColumnDto { Id = -5, Label = "Requested By", Key = "sender_name", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -6, Label = "Status", FilterBy = true, IsDefault = true},
        };
        //category requests
        public static List<TableDisplayFieldsColumnDto> CategoryRequestTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Sender Name", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Status", FilterBy = true, IsDefault = true},
        };
        //specialty requests
        public static List<TableDisplayFieldsColumnDto> SpecialtyRequestTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Speciality", FilterBy = true, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Sender Name", FilterBy = false, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -4, Label = "Status", FilterBy = true, IsDefault = true},
        };

        /// <summary>
        /// Role columns: Access at -2 is filterable and Created Date at -3 is not, and both show by
        /// default. As in every list here, Id -3 names a different column than it does in other
        /// tables, so a role column must be looked up in this list and not by Id alone.
        /// </summary>
        public static List<TableDisplayFieldsColumnDto> RoleTableStaticColumns = new List<TableDisplayFieldsColumnDto>
        {
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Access", FilterBy = true, IsDefault = true},
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Created Date", FilterBy = false, IsDefault = true},
        };
        

        /// <summary>
        /// Team columns Email, Role and Status sit at Ids -2, -3 and -4. This is the only list
        /// where every entry has FilterBy true, and the location list is the only one where every
        /// entry has it false. Here -3 is Role, while the same Id is Phone for customers and
        /// Created Date for roles.
        /// </summary>
        public static List<TableDisplayFieldsColumnDto> TeamTableStaticColumns = new List<TableDisplayFieldsColumnDto> 
        {
        
            new TableDisplayFieldsColumnDto{Id = -2,Label ="Email", FilterBy = true,IsDefault = true},
            new TableDisplayFieldsColumnDto{Id = -3,Label="Role", FilterBy = true,IsDefault = true},          
            new TableDisplayFieldsColumnDto {Id=-4,Label="Status",FilterBy = true, IsDefault = true},
        };

    }
}
}
