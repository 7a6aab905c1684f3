namespace Models.Dto.Roles
{
    public class RoleAccessDto
    {
        /// <summary>
        /// The same key that RoleAccess stores for each role.
        /// </summary>
        public int AccessId { get; set; }
        public string? Name { get; set; }
    }
}
