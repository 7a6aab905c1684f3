/*
 * Gives the partial Entity Framework Core migration class an explicit parameterless constructor
 * that adds nothing to what the Migration base class sets up.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace Database.Migrations {
    public partial class addSPLinkedEntityAddresses : Migration {
        public addSPLinkedEntityAddresses()
        {
        }
    }
}
