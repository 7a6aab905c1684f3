/*
 * Account kinds start at 1, so zero, the default, names none.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.Utility.Constants
{
    public enum AccountType
    {
        SoloProfessional = 1,

        Organization = 2
    }
}
