/*
 * Holds one node of an item-group tree and works out many of its settings by walking up through
 * its ancestor groups. Each group points to its parent in two ways: the ParentGroup object, which
 * the inheriting getters follow recursively, and the numeric IdParent, which FullPath resolves
 * through the global group list. Numeric settings inherit when their own value is not above zero,
 * flags inherit when their own value is false, and image, video and extra description inherit when
 * their own text is null or blank. Setters store only the group's own value, so a getter may
 * return something other than what was just set. Clone copies the subtree below a group but not
 * the links above it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Xml.Serialization;
using System.Xml.Serialization.Advanced;

using Newtonsoft.Json;

using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(1002)]
    [UniqueKeyId(new string[] { "Id" })]
    [DescriptionField("Description")]
    public partial class ItemGroupBE : ExtendableObject
    {
        // Hash taken by the constructor before any property is assigned. HasChanges compares the
        // current GetHashCode with it, and MemberwiseClone copies it unchanged, so a clone
        // compares against its source's starting value.
        private int _initialHashCode;

        private int _id;
        // Numeric parent id. In this class only FullPath reads it, matching it against Id in the
        // global group list; the inheriting getters use _parentGroup instead. Nothing here keeps
        // the id and the object in step, so both must be set when a group is moved.
        private int _idParent;
        // Object link to the parent. Each inheriting getter calls the same property on it, so a
        // group with n ancestors can cost up to n nested calls per read.
        private ItemGroupBE _parentGroup;
        private int _parentOrder;

        private string _description;

        private int _itemType;

        // Own values for settings that inherit by the > 0 rule: zero, or a negative number, makes
        // the getter ask the parent instead. The setter writes only this field, so reading back
        // after setting 0 gives the parent's value.
        private int _unitOfSale;
        private int _productionWarehouse;
        private decimal _saleComission;
        private decimal _maxDiscount;

        private int _ordersPrintingOrder;
        private int _documentsPrintingOrder;

        // Own flags for settings that inherit when false, so false means "take the parent's
        // value". A child therefore cannot turn off a flag that is true on an ancestor; it can
        // only add true.
        private bool _replacementReportsIncluded;
        private bool _printer1;
        private bool _printer2;
        private bool _printer3;
        private bool _printer4;
        private bool _printer5;
        private bool _printer6;
        private bool _printer7;
        private bool _printer8;
        private bool _printer9;
        private bool _printer10;
        private bool _printer11;
        private bool _printer12;
        private bool _printer13;
        private bool _printer14;
        private bool _printer15;
        private bool _printer16;
        private bool _printer17;
        private bool _printer18;
        private bool _printer19;
        private bool _printer20;

        // Own remote values; as with the other ints, 0 or less makes the getter fall back to the
        // parent.
        private int _remote1;
        private int _remote2;
        private int _remote3;
        private int _remote4;
        private int _remote5;

        private bool _stockControl;
        // Own nutrition values, each of which inherits when it is not above zero.
        private decimal _calories;
        private decimal _proteins;
        private decimal _fats;
        private decimal _carbonHydrates;

        // Own texts. Null, empty and whitespace-only all count as unset and make the getter fall
        // back to the parent's resolved text.
        private string _image;
        private string _video;
        private string _extraDescription;

        // Stored as given; nothing in this class computes or checks it.
        private int _treeHash;
        private DateTime _syncStamp;

        // The visibility flags start true through their initializers, which run before the
        // constructor body. They are plain properties with no parent fallback.
        private bool _visibleOnFAMIX = true;
        private bool _visibleOnAUTOPLU = true;
        private bool _visibleOnDELIVERY = true;
        private bool _visibleOnMobile = true;

        // Own commission, read back exactly as stored; unlike _saleComission it never inherits.
        private decimal _commission;

        public ItemGroupBE()
        {
            // Captures the baseline for HasChanges before the sync stamp is set and before any
            // caller can assign properties.
            _initialHashCode = GetHashCode();
            // Stamps the new object with local time, not UTC; code that loads stored groups can
            // replace it through SyncStamp.
            _syncStamp = DateTime.Now;
        }

        [BrowsableFlags(BrowsableFlagTypes.InListBox | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(1101)]
        [SwiftImportField(true)]
        [Browsable(true)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        // Changing IdParent moves the group only in FullPath; ParentGroup and the inherited
        // settings stay as they were.
        [DisplayNameLocalized(73)]
        public int IdParent
        {
            get { return _idParent; }
            set { _idParent = value; }
        }

        // Null marks a top-level group, where every inheriting getter falls back to 0, false or an
        // empty string. The parent chain must end, or the recursive getters never return.
        [Browsable(false)]
        public ItemGroupBE ParentGroup
        {
            get { return _parentGroup; }
            set { _parentGroup = value; }
        }

        [Browsable(false)]
        public int ParentOrder
        {
            get { return _parentOrder; }
            set { _parentOrder = value; }
        }

        // FullPath joins this text for every level of the tree; it is stored as given and not
        // inherited.
        [DisplayNameLocalized(1102)]
        [BrowsableFlags(BrowsableFlagTypes.InListBox | BrowsableFlagTypes.InQuicksearches)]
        [SwiftImportField(true)]
        [Browsable(true)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [DisplayNameLocalized(35092)]
        public int ItemType
        {
            // Stored as given, without parent fallback.
            get { return _itemType; }
            set { _itemType = value; }
        }

        [DisplayNameLocalized(20192)]
        public int UnitOfSale
        {
            get
            {
                int groupUnitOfSale = 0;
                // The group's own value wins only when it is above zero. Example: own 0, parent 0
                // and grandparent 3 gives 3 after two recursive calls. If no group up the chain
                // holds a positive value, the result is 0.
                if (this._unitOfSale > 0)
                {
                    return this._unitOfSale;
                }
                else
                {
                    // Calls the parent's property, not its field, so the search continues past the
                    // parent to every ancestor.
                    if (this.ParentGroup != null)
                        groupUnitOfSale = this.ParentGroup.UnitOfSale;
                    return groupUnitOfSale;
                }
            }
            set { _unitOfSale = value; }
        }

        public int ProductionWarehouse
        {
            get
            {
                int groupIdWarehouse = 0;
                // Follows the same rule as UnitOfSale; because the test is > 0, a negative own id
                // also falls through to the parent.
                if (this._productionWarehouse > 0)
                {
                    return this._productionWarehouse;
                }
                else
                {
                    if (this.ParentGroup != null)
                        groupIdWarehouse= this.ParentGroup.ProductionWarehouse;
                    return groupIdWarehouse;
                }
            }
            set { _productionWarehouse = value; }
        }

        public decimal SaleComission
        {
            get
            {
                decimal groupComission = 0;
                // Example: own 0 with parent 2.5 gives 2.5, and own 1.5 gives 1.5 whatever the
                // parent holds. A group cannot use 0 to override a parent's positive commission.
                if (this._saleComission > 0)
                {
                    return this._saleComission;
                }
                else
                {
                    if (this.ParentGroup != null)
                        groupComission = this.ParentGroup.SaleComission;
                    return groupComission;
                }
            }
            set { _saleComission = value; }
        }

        public decimal MaxDiscount
        {
            get
            {
                decimal groupMaxDiscount = 0;
                // Example: own 10 with parent 20 gives 10, while own 0 with parent 20 gives 20.
                // Zero therefore cannot be set as a limit beneath a parent that has one.
                if (this._maxDiscount > 0)
                {
                    return this._maxDiscount;
                }
                else
                {
                    if (this.ParentGroup != null)
                        groupMaxDiscount = this.ParentGroup.MaxDiscount;
                    return groupMaxDiscount;
                }
            }
            set { _maxDiscount = value; }
        }

        public int OrdersPrintingOrder
        {
            get
            {
                // Order 0 means inherit, so the result is the first positive order found walking
                // up from this group, or 0 when none is found.
                if (this._ordersPrintingOrder > 0)
                {
                    return this._ordersPrintingOrder;
                }
                else
                {
                    int iRet = 0;
                    if (this.ParentGroup != null)
                        iRet = this.ParentGroup.OrdersPrintingOrder;
                    return iRet;
                }
            }
            set { _ordersPrintingOrder = value; }
        }

        [Browsable(false)]
        public int DocumentsPrintingOrder
        {
            get
            {
                // Resolved exactly like OrdersPrintingOrder, but from the separate document order
                // field.
                if (this._documentsPrintingOrder > 0)
                {
                    return this._documentsPrintingOrder;
                }
                else
                {
                    int iRet = 0;
                    if (this.ParentGroup != null)
                        iRet = this.ParentGroup.DocumentsPrintingOrder;
                    return iRet;
                }
            }
            set { _documentsPrintingOrder = value; }
        }

        [Browsable(false)]
        public bool ReplacementReportsIncluded
        {
            get
            {
                bool rr = false;
                // Returns true as soon as this group stores the flag; otherwise it returns the
                // parent's resolved value. The result is false only when every group up the chain
                // stores false.
                if (this._replacementReportsIncluded)
                {
                    return this._replacementReportsIncluded;
                }
                else
                {
                    if (this.ParentGroup != null)
                        rr = this.ParentGroup.ReplacementReportsIncluded;
                    return rr;
                }
            }
            set { _replacementReportsIncluded = value; }
        }

        [Browsable(false)]
        public bool Printer1
        {
            get
            {
                bool p = false;
                // Printer1 to Printer20 each resolve this way on their own field: the result is
                // true when this group or any ancestor stores true. Example: parent true and this
                // group false gives true.
                if (this._printer1)
                {
                    return this._printer1;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer1;
                    return p;
                }
            }
            set { _printer1 = value; }
        }

        [Browsable(false)]
        public bool Printer2
        {
            get
            {
                bool p = false;
                // Each printer index inherits on its own, so a group can take Printer2 from its
                // parent while storing its own Printer3.
                if (this._printer2)
                {
                    return this._printer2;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer2;
                    return p;
                }
            }
            set { _printer2 = value; }
        }

        [Browsable(false)]
        public bool Printer3
        {
            get
            {
                bool p = false;
                if (this._printer3)
                {
                    return this._printer3;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer3;
                    return p;
                }
            }
            set { _printer3 = value; }
        }

        [Browsable(false)]
        public bool Printer4
        {
            get
            {
                bool p = false;
                if (this._printer4)
                {
                    return this._printer4;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer4;
                    return p;
                }
            }
            set { _printer4 = value; }
        }

        [Browsable(false)]
        public bool Printer5
        {
            get
            {
                bool p = false;
                if (this._printer5)
                {
                    return this._printer5;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer5;
                    return p;
                }
            }
            set { _printer5 = value; }
        }

        [Browsable(false)]
        public bool Printer6
        {
            get
            {
                bool p = false;
                if (this._printer6)
                {
                    return this._printer6;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer6;
                    return p;
                }
            }
            set { _printer6 = value; }
        }

        [Browsable(false)]
        public bool Printer7
        {
            get
            {
                bool p = false;
                if (this._printer7)
                {
                    return this._printer7;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer7;
                    return p;
                }
            }
            set { _printer7 = value; }
        }

        [Browsable(false)]
        public bool Printer8
        {
            get
            {
                bool p = false;
                if (this._printer8)
                {
                    return this._printer8;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer8;
                    return p;
                }
            }
            set { _printer8 = value; }
        }

        [Browsable(false)]
        public bool Printer9
        {
            get
            {
                bool p = false;
                if (this._printer9)
                {
                    return this._printer9;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer9;
                    return p;
                }
            }
            set { _printer9 = value; }
        }

        [Browsable(false)]
        public bool Printer10
        {
            get
            {
                bool p = false;
                if (this._printer10)
                {
                    return this._printer10;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer10;
                    return p;
                }
            }
            set { _printer10 = value; }
        }

        [Browsable(false)]
        public bool Printer11
        {
            get
            {
                bool p = false;
                if (this._printer11)
                {
                    return this._printer11;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer11;
                    return p;
                }
            }
            set { _printer11 = value; }
        }

        [Browsable(false)]
        public bool Printer12
        {
            get
            {
                bool p = false;
                if (this._printer12)
                {
                    return this._printer12;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer12;
                    return p;
                }
            }
            set { _printer12 = value; }
        }

        [Browsable(false)]
        public bool Printer13
        {
            get
            {
                bool p = false;
                if (this._printer13)
                {
                    return this._printer13;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer13;
                    return p;
                }
            }
            set { _printer13 = value; }
        }

        [Browsable(false)]
        public bool Printer14
        {
            get
            {
                bool p = false;
                if (this._printer14)
                {
                    return this._printer14;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer14;
                    return p;
                }
            }
            set { _printer14 = value; }
        }

        [Browsable(false)]
        public bool Printer15
        {
            get
            {
                bool p = false;
                if (this._printer15)
                {
                    return this._printer15;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer15;
                    return p;
                }
            }
            set { _printer15 = value; }
        }

        [Browsable(false)]
        public bool Printer16
        {
            get
            {
                bool p = false;
                if (this._printer16)
                {
                    return this._printer16;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer16;
                    return p;
                }
            }
            set { _printer16 = value; }
        }

        [Browsable(false)]
        public bool Printer17
        {
            get
            {
                bool p = false;
                if (this._printer17)
                {
                    return this._printer17;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer17;
                    return p;
                }
            }
            set { _printer17 = value; }
        }

        [Browsable(false)]
        public bool Printer18
        {
            get
            {
                bool p = false;
                if (this._printer18)
                {
                    return this._printer18;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer18;
                    return p;
                }
            }
            set { _printer18 = value; }
        }

        [Browsable(false)]
        public bool Printer19
        {
            get
            {
                bool p = false;
                if (this._printer19)
                {
                    return this._printer19;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer19;
                    return p;
                }
            }
            set { _printer19 = value; }
        }

        [Browsable(false)]
        public bool Printer20
        {
            get
            {
                bool p = false;
                // This is the last of the twenty printer flags. A top-level group that stores
                // false for all of them reads false for all twenty.
                if (this._printer20)
                {
                    return this._printer20;
                }
                else
                {
                    if (this.ParentGroup != null)
                        p = this.ParentGroup.Printer20;
                    return p;
                }
            }
            set { _printer20 = value; }
        }

        [Browsable(false)]
        public int Remote1
        {
            get
            {
                int i = 0;
                // Remote1 to Remote5 follow the int rule: the own value if above zero, else the
                // parent's resolved value, else 0. Example: own -1 with parent 4 gives 4.
                if (this._remote1 > 0)
                {
                    return this._remote1;
                }
                else
                {
                    if (this.ParentGroup != null)
                        i = this.ParentGroup.Remote1;
                    return i;
                }
            }
            set { _remote1 = value; }
        }

        [Browsable(false)]
        public int Remote2
        {
            get
            {
                int i = 0;
                if (this._remote2 > 0)
                {
                    return this._remote2;
                }
                else
                {
                    if (this.ParentGroup != null)
                        i = this.ParentGroup.Remote2;
                    return i;
                }
            }
            set { _remote2 = value; }
        }

        [Browsable(false)]
        public int Remote3
        {
            get
            {
                int i = 0;
                if (this._remote3 > 0)
                {
                    return this._remote3;
                }
                else
                {
                    if (this.ParentGroup != null)
                        i = this.ParentGroup.Remote3;
                    return i;
                }
            }
            set { _remote3 = value; }
        }

        [Browsable(false)]
        public int Remote4
        {
            get
            {
                int i = 0;
                if (this._remote4 > 0)
                {
                    return this._remote4;
                }
                else
                {
                    if (this.ParentGroup != null)
                        i = this.ParentGroup.Remote4;
                    return i;
                }
            }
            set { _remote4 = value; }
        }

        [Browsable(false)]
        public int Remote5
        {
            get
            {
                int i = 0;
                if (this._remote5 > 0)
                {
                    return this._remote5;
                }
                else
                {
                    if (this.ParentGroup != null)
                        i = this.ParentGroup.Remote5;
                    return i;
                }
            }
            set { _remote5 = value; }
        }

        [Browsable(false)]
        public bool StockControl
        {
            // Like the other inherited settings, this reads the parent's property. It therefore
            // looks all the way up. For example, if a grandparent has true and the parent has
            // false, this group reads true.
            get
            {
                bool sc = false;
                if (this._stockControl)
                {
                    return this._stockControl;
                }
                else
                {
                    if (this.ParentGroup != null)
                        sc = this.ParentGroup.StockControl;
                    return sc;
                }
            }
            set { _stockControl = value; }
        }

        public decimal Calories
        {
            get
            {
                decimal Calories = 0;
                // Nutrition values treat 0 as missing, so a group whose real figure is 0 still
                // shows its parent's figure. The same holds for Proteins, Fats and CarbonHydrates.
                if (this._calories > 0)
                {
                    return this._calories;
                }
                else
                {
                    if (this.ParentGroup != null)
                        Calories = this.ParentGroup.Calories;
                    return Calories;
                }
            }
            set { _calories = value; }
        }

        public decimal Proteins
        {
            get
            {
                decimal g = 0;
                if (this._proteins > 0)
                {
                    return this._proteins;
                }
                else
                {
                    if (this.ParentGroup != null)
                        g = this.ParentGroup.Proteins;
                    return g;
                }
            }
            set { _proteins = value; }
        }

        public decimal Fats
        {
            get
            {
                decimal Proteins = 0;
                // Tests _fats, and when it is 0 or less returns the parent's Fats.
                if (this._fats > 0)
                {
                    return this._fats;
                }
                else
                {
                    if (this.ParentGroup != null)
                        Proteins = this.ParentGroup.Fats;
                    return Proteins;
                }
            }
            set { _fats = value; }
        }

        public decimal CarbonHydrates
        {
            get
            {
                decimal c = 0;
                if (this._carbonHydrates > 0)
                {
                    return this._carbonHydrates;
                }
                else
                {
                    if (this.ParentGroup != null)
                        c = this.ParentGroup.CarbonHydrates;
                    return c;
                }
            }
            set { _carbonHydrates = value; }
        }

        public string Image
        {
            get
            {
                string s = "";
                // Null or blank own text inherits; anything else is returned exactly as stored,
                // untrimmed. Example: own "  " with parent "a.png" gives "a.png", and own " b.png
                // " gives " b.png ". At the top level an unset text gives "", so this getter never
                // returns null.
                if (this._image == null)
                {
                    if (this.ParentGroup != null)
                        s = this.ParentGroup.Image;
                    else
                        s = "";
                }
                else
                {
                    if (this._image.Trim() != "")
                    {
                        s = this._image;
                    }
                    else
                    {
                        if (this.ParentGroup != null)
                            s = this.ParentGroup.Image;
                        else
                            s = "";
                    }
                }
                return s;
            }
            set { _image = value; }
        }

        public string Video
        {
            get
            {
                string s = "";
                // Makes the same three-way choice as Image, on the video field.
                if (this._video == null)
                {
                    if (this.ParentGroup != null)
                        s = this.ParentGroup.Video;
                    else
                        s = "";
                }
                else
                {
                    if (this._video.Trim() != "")
                    {
                        s = this._video;
                    }
                    else
                    {
                        if (this.ParentGroup != null)
                            s = this.ParentGroup.Video;
                        else
                            s = "";
                    }
                }
                return s;
            }
            set { _video = value; }
        }

        public string ExtraDescription
        {
            get
            {
                string s = "";
                // Makes the same choice again: a blank extra description takes the parent's text.
                if (this._extraDescription == null)
                {
                    if (this.ParentGroup != null)
                        s = this.ParentGroup.ExtraDescription;
                    else
                        s = "";
                }
                else
                {
                    if (this._extraDescription.Trim() != "")
                    {
                        s = this._extraDescription;
                    }
                    else
                    {
                        if (this.ParentGroup != null)
                            s = this.ParentGroup.ExtraDescription;
                        else
                            s = "";
                    }
                }
                return s;
            }
            set { _extraDescription = value; }
        }

        [Browsable(false)]
        public int TreeHash
        {
            get { return _treeHash; }
            set { _treeHash = value; }
        }

        [Browsable(false)]
        public DateTime SyncStamp
        {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }

        public bool VisibleOnFAMIX
        {
            get { return _visibleOnFAMIX; }
            set { _visibleOnFAMIX = value; }
        }

        public bool VisibleOnAUTOPLU
        {
            get { return _visibleOnAUTOPLU; }
            set { _visibleOnAUTOPLU = value; }
        }

        public bool VisibleOnDELIVERY
        {
            get { return _visibleOnDELIVERY; }
            set { _visibleOnDELIVERY = value; }
        }

        public bool VisibleOnMobile
        {
            get { return _visibleOnMobile; }
            set { _visibleOnMobile = value; }
        }

        [DisplayNameLocalized(31246)]
        public decimal Commission
        {
            get { return _commission; }
            set { _commission = value; }
        }

        public bool Signed { get; set; }

        // The constructor leaves this null. Clone keeps null as null and otherwise builds a new
        // list of cloned children.
        [Browsable(false)]
        public List<ItemGroupBE> ChildGroups { get; set; }

        [DisplayNameLocalized(39138)]
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        [JsonIgnore]
        public string FullPath
        {
            get
            {
                // Walks from this group toward the root and inserts each description at index 0,
                // so the root comes first in the result.
                var path = new List<string>();
                var parent = (ItemGroupBE)this;
                while (parent != null)
                {
                    path.Insert(0, parent.Description);
                    // Finds the parent by Id in the global group list, not through ParentGroup.
                    // The loop stops once no entry has the current IdParent as its Id. With an
                    // empty list the path is only this group's description, and the IdParent chain
                    // in the list must end for the loop to stop.
                    parent = Utils.GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == parent.IdParent);
                }
                // Joins the levels with a backslash. Example: root "Drinks", child "Hot" and this
                // group "Coffee" give "Drinks\Hot\Coffee". A null description yields an empty
                // segment.
                return string.Join("\\", path);
            }
        }

        // Clone copies this reference, so a group and its copy share one config object.
        [Browsable(false)]
        public ItemGroupExtraConfigData ExtraConfigData { get; set; }

        public ItemGroupBE Clone()
        {
            ItemGroupBE o = new ItemGroupBE();
            // MemberwiseClone copies every field, so the copy shares ParentGroup, ExtraConfigData
            // and the baseline hash with the source. The copy still points at the source's parent,
            // not at any clone of it.
            o = (ItemGroupBE)this.MemberwiseClone();
            // Drops the copied list reference first, so adding or removing children on the copy
            // never changes the source's list.
            o.ChildGroups = null;
            if (this.ChildGroups != null)
            {
                o.ChildGroups = new List<ItemGroupBE>();
                foreach (var groupObj in this.ChildGroups)
                {
                    // The recursion clones the whole subtree below this group. Each cloned child
                    // keeps the ParentGroup its original had, which is the source group and not o.
                    o.ChildGroups.Add(groupObj.Clone());
                }
            }
            return o;
        }

        public bool HasChanges()
        {
            // Returns true when GetHashCode now returns a value other than the one the constructor
            // stored.
            if (this._initialHashCode != this.GetHashCode())
                return true;
            return false;
        }
    }
}
