/*
 * Holds a user account record with a string Id: the sign-in name and stored password value,
 * security stamp, contact details, organisation link, lockout state with failed-attempt count and
 * end time, and hidden and enabled flags.
 */
using System;

namespace Garveno.Client.Models
{
    public class User : IEntity<string>
    {
        public string Id { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string SecurityStamp { get; set; }

        public string FullName { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string Avatar { get; set; }

        public int? OrganizationId { get; set; }

        public string OrganizationCode { get; set; }

        public bool LockoutEnabled { get; set; }

        public int AccessFailedCount { get; set; }

        public DateTime? LockoutEndDate { get; set; }

        public bool IsHidden { get; set; }

        public bool IsEnabled { get; set; }

        public DateTime CreateTime { get; set; }

        public string Description { get; set; }
    }
}
