/*
 * Represents a scheduler resource with an identity, a name, an image, a source type and optional
 * work days and work hours. The Equals overloads match a resource against a user, entity or item
 * by key, name and image. An implicit conversion builds a resource from an Entity, and Image loads
 * the bitmap on demand from ImageId.
 */
using System;
using RalnoRa.Business;
using RalnoRa.Utils;
using System.Drawing;

namespace RalnoRa.Entities
{
	public class SchedulerResourceBE
	{
		#region Fields
		#region Private
        private int _initialHashCode;
        private int _id;
		private Guid _keyId;
		private string _name;
        private Guid _imageId;
		private Type _entityType;
		private bool _hasWorkDays  = false;
		private WeekDays _workdays;
		private bool _hasWorkTime = false;
		private DateTime _workTimeStart;
        private DateTime _workTimeEnd;
        private string _group;
		#endregion

		#endregion


		#region Constructors

		public SchedulerResourceBE()
		{
            // The class derives directly from object and does not override GetHashCode, so this
            // stores the identity-based hash, which does not depend on field values.
            _initialHashCode = GetHashCode();
		}

		#endregion


		#region Properties

		/// <summary>
		/// Id
		/// </summary>
		[ColumnWidth(50)]
		[BrowsableFlags(BrowsableFlagTypes.InFieldchooser | BrowsableFlagTypes.InLists)]
		[DisplayNameLocalized(31234)]
		public int Id
		{
			get { return _id; }
			set
			{
				_id = value;
			}
		}

		/// <summary>
		/// KeyId
		/// </summary>
		public Guid KeyId
		{
			get { return _keyId; }
			set
			{
				_keyId = value;
			}
		}

		/// <summary>
		/// Name
		/// </summary>
		[DisplayNameLocalized(31236)]
		[ColumnWidth(120)]
		[BrowsableFlags(BrowsableFlagTypes.InFieldchooser | BrowsableFlagTypes.InLists)]
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
			}
		}

		/// <summary>
		/// ImageId
		/// </summary>
		public Guid ImageId
		{
			get { return _imageId; }
			set
			{
				_imageId = value;
			}
		}

		/// <summary>
		/// Returns null when ImageId is Guid.Empty; otherwise each read asks a new
		/// PictureResourceManager for the bitmap, as nothing is cached here.
		/// </summary>
		public Bitmap Image
		{
			get { return (!Guid.Equals(ImageId, Guid.Empty)) ? new PictureResourceManager().GetBitmap(ImageId) : null; }
		}

		/// <summary>
		/// EntityType
		/// </summary>
		[DisplayNameLocalized(31911)]
		[ColumnWidth(90)]
		[BrowsableFlags(BrowsableFlagTypes.InFieldchooser|BrowsableFlagTypes.InLists)]
		[CustomCellTemplate("EntityTypeTranslate")]
		public Type EntityType
		{
			get { return _entityType; }
			set
			{
				_entityType = value;
			}
		}

		public bool HasWorkDays
		{
			get { return _hasWorkDays; }
			set
			{
				_hasWorkDays = value;
			}
		}

		/// <summary>
		/// WorkDays
		/// </summary>
		public WeekDays WorkDays
		{
			get { return _workdays; }
			set
			{
				_workdays = value;
			}
		}

		public bool HasWorkTime
		{
			get { return _hasWorkTime; }
			set
			{
				_hasWorkTime = value;
			}
		}

		/// <summary>
		/// WorkTimeStart
		/// </summary>
		public DateTime WorkTimeStart
		{
			get { return _workTimeStart; }
			set
			{
				_workTimeStart = value;
			}
		}

		/// <summary>
		/// WorkTimeEnd
		/// </summary>
		public DateTime WorkTimeEnd
		{
			get { return _workTimeEnd; }
			set
			{
				_workTimeEnd = value;
			}
		}

        /// <summary>
        /// Group
        /// </summary>
        public string Group {
            get { return _group; }
            set { _group = value; }
        }
		#endregion


		#region Methods

        public SchedulerResourceBE Clone()
        {
            // Shallow copy of all fields, including the stored Type and the value in
            // _initialHashCode.
            SchedulerResourceBE cloneObject = (SchedulerResourceBE)MemberwiseClone();

            return cloneObject;
        }

        /// <summary>
        /// These are overloads, not overrides of object.Equals, so collections and == on resources
        /// still use reference equality. Only the scheduler key, the name (compared by string
        /// value) and the image id are checked, while Id, EntityType and the work settings are
        /// ignored. A null argument throws.
        /// </summary>
        public bool Equals(UserBE user)
        {
            if (KeyId == user.SchedulerResource && 
                 Name == user.Name && 
                 ImageId == user.ThumbId) return true;
            return false;
        }

        public bool Equals(Entity entity)
        {
            if (KeyId == entity.SchedulerResource && 
                Name == entity.Name && 
                ImageId == entity.ThumbId) return true;
            return false;
        }

        /// <summary>
        /// Items are matched on Description in place of Name.
        /// </summary>
        public bool Equals(ItemBE item)
        {
            if (KeyId == item.SchedulerResource && 
                Name == item.Description && 
                ImageId == item.ThumbId) return true;
            return false;
        }

        /// <summary>
		/// Converts an Entity instance into an SchedulerResource instance 
		/// </summary>
		/// <param name="entity"></param>
		/// <returns></returns>
		public static implicit operator SchedulerResourceBE(Entity entity)
		{
			// Only KeyId, ImageId and EntityType are filled, while Name, Id and the work settings
			// stay at their defaults. EntityType is always typeof(Entity), whatever the argument's
			// runtime type. Because the conversion is implicit, passing an Entity where a
			// SchedulerResourceBE is expected creates a new resource each time, and a null entity
			// throws.
			SchedulerResourceBE schedulerEvent = new SchedulerResourceBE();
			schedulerEvent.KeyId = entity.SchedulerResource;
			schedulerEvent.EntityType = typeof(Entity);
            schedulerEvent.ImageId = entity.ThumbId;
			return schedulerEvent;
		}
		#endregion

	}
}
