/*
 * Holds a user's identity, contact data and image as plain properties, with IsSupervisor and
 * separate Can flags for allowed actions; it has no logic.
 */
namespace RalnoRa.Entities
{
    public class MobileUser
    {
        public MobileUser()
        {
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string MobilePhone { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Image { get; set; }
        public bool IsSupervisor { get; set; }

        /// <summary>
        /// These flags are independent; nothing here derives them from IsSupervisor.
        /// </summary>
        public bool CanVoidOrders { get; set; }

        public bool CanCloseAccount { get; set; }

        public bool CanTransfer { get; set; }

        public bool CanMakeDiscounts { get; set; }

        public bool CanMakePartialPayments { get; set; }

        public bool CanChangeSettings { get; set; }

        public bool CanRenameTable { get; set; }
    }
}
