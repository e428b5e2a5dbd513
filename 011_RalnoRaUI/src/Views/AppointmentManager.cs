using System;
using DevExpress.Xpf.Scheduler;
using DevExpress.XtraScheduler;
using RalnoRa.Entities;

namespace RalnoRa.UI.Views
{
    /// <summary>
    /// The controller of the scheduler's appointment form: the appointment's values (subject, time, label, status,
    /// resources, reminder) as the scheduler's controller edits them, plus what the appointment is for: a customer
    /// (Entity) or a record of one of the free tables (XDfree01..03). The appointment keeps these in its custom fields
    /// as the appointments table stores them: the record's key (EntityKeyId), its type name with the core assembly's
    /// stored name (EntityType, e.g. "RalnoRa.Entities.Entity, RalnoRa.NET") and its name (EntityName).
    /// </summary>
    public class AppointmentManager : AppointmentFormController
    {
        private const string EntityKeyIdField = "EntityKeyId";
        private const string EntityTypeField = "EntityType";
        private const string EntityNameField = "EntityName";
        private const string StoredAssemblyName = "RalnoRa.NET";

        public AppointmentManager(SchedulerControl control, Appointment apt) : base(control, apt)
        {
            EntityKeyId = apt.CustomFields[EntityKeyIdField] as string;
            EntityType = TypeFromStoredName(apt.CustomFields[EntityTypeField] as string);
            // The form reads the type of the linked record when the appointment names none: a customer.
            Entity = new Entity();
        }

        /// <summary>The type of record the appointment is for, or null when it names none.</summary>
        public Type EntityType { get; }

        /// <summary>The key of the record the appointment is for, as stored (null when none).</summary>
        public string EntityKeyId { get; }

        /// <summary>The customer the appointment is for (an empty one until the form picks one).</summary>
        public Entity Entity { get; set; }

        /// <summary>The free-table record the appointment is for, when it is for one.</summary>
        public XDfreeBE XDfree { get; set; }

        /// <summary>
        /// Writes the edited values to the appointment, with the record it is for: the free-table record when the form
        /// picked one, otherwise the customer (none when the customer has no key).
        /// </summary>
        public override void ApplyChanges()
        {
            Appointment apt = SourceAppointment;
            if (XDfree != null)
            {
                apt.CustomFields[EntityKeyIdField] = XDfree.KeyId;
                apt.CustomFields[EntityTypeField] = StoredName(XDfree.GetType());
                apt.CustomFields[EntityNameField] = XDfree.Name;
            }
            else if (Entity != null && !string.IsNullOrEmpty(Entity.KeyId))
            {
                apt.CustomFields[EntityKeyIdField] = Entity.KeyId;
                apt.CustomFields[EntityTypeField] = StoredName(typeof(Entity));
                apt.CustomFields[EntityNameField] = Entity.Name;
            }
            else
            {
                apt.CustomFields[EntityKeyIdField] = null;
                apt.CustomFields[EntityTypeField] = null;
                apt.CustomFields[EntityNameField] = null;
            }
            base.ApplyChanges();
        }

        /// <summary>Deletes the appointment from the scheduler (a new one is only dropped).</summary>
        public void DeleteAppointment()
        {
            if (!IsNewAppointment)
            {
                Control.Storage.AppointmentStorage.Items.Remove(SourceAppointment);
                SourceAppointment.Delete();
            }
        }

        private static string StoredName(Type type)
        {
            return type.FullName + ", " + StoredAssemblyName;
        }

        private static Type TypeFromStoredName(string storedName)
        {
            if (string.IsNullOrEmpty(storedName))
                return null;
            string typeName = storedName.Split(',')[0].Trim();
            return typeof(Entity).Assembly.GetType(typeName);
        }
    }
}
