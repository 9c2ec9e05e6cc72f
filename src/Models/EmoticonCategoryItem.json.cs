/*
 * Holds the fields of one emoticon category as plain properties: text values, two integers and one
 * flag, each kept in its own private field. Every setter stores the incoming value without
 * validation, trimming or conversion. Most setters compare with the current value first, but in
 * every case the field ends up equal to what was assigned. No property depends on another, so they
 * can be set in any order.
 */
using System;

namespace Messenger.Models
{
    public class EmoticonCategoryItem : BaseModel
    {
        /// <summary>
        /// Does nothing itself, so string properties read null, the two integers 0 and Use false
        /// until they are assigned.
        /// </summary>
        public EmoticonCategoryItem() { }
        private string _type;
        public string Type
        {
            get
            {
                return this._type;
            }
            // Unlike the other setters, this one writes without comparing first; the stored result
            // is the same either way.
            set
            {
                this._type = value;
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                // The write is skipped only when the current value is non-null and equal to the
                // new one. Example: current "a", new "a" skips the write; current "a", new null
                // gives "a".Equals(null) false, so null is stored; current null always writes. The
                // field therefore always matches the assigned value.
                if (this._name == null || !this._name.Equals(value))
                {
                    this._name = value;
                }
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                // Follows the same compare-then-assign rule as Name, including storing null over a
                // non-null value.
                if (this._description == null || !this._description.Equals(value))
                {
                    this._description = value;
                }
            }
        }

        private string _uri;
        public string Uri
        {
            get
            {
                return this._uri;
            }
            set
            {
                // The text is stored as is; nothing here checks that it is a well-formed address.
                if (this._uri == null || !this._uri.Equals(value))
                {
                    this._uri = value;
                }
            }
        }

        private string _uriN;
        public string UriN
        {
            get
            {
                return this._uriN;
            }
            set
            {
                if (this._uriN == null || !this._uriN.Equals(value))
                {
                    this._uriN = value;
                }
            }
        }

        private string _uriS;
        public string UriS
        {
            get
            {
                return this._uriS;
            }
            set
            {
                if (this._uriS == null || !this._uriS.Equals(value))
                {
                    this._uriS = value;
                }
            }
        }

        private string _uriC;
        public string UriC
        {
            get
            {
                return this._uriC;
            }
            set
            {
                if (this._uriC == null || !this._uriC.Equals(value))
                {
                    this._uriC = value;
                }
            }
        }

        private string _uriDetails;
        public string UriDetails
        {
            get
            {
                // Both detail addresses are independent strings; setting one leaves the other
                // unchanged.
                return this._uriDetails;
            }
            set
            {
                if (this._uriDetails == null || !this._uriDetails.Equals(value))
                {
                    this._uriDetails = value;
                }
            }
        }

        private string _uriDetails2;
        public string UriDetails2
        {
            get
            {
                return this._uriDetails2;
            }
            set
            {
                if (this._uriDetails2 == null || !this._uriDetails2.Equals(value))
                {
                    this._uriDetails2 = value;
                }
            }
        }

        private string _uriPromo;
        public string UriPromo
        {
            get
            {
                return this._uriPromo;
            }
            set
            {
                if (this._uriPromo == null || !this._uriPromo.Equals(value))
                {
                    this._uriPromo = value;
                }
            }
        }

        private string _showFlag;
        public string ShowFlag
        {
            get
            {
                return this._showFlag;
            }
            set
            {
                // Kept as text, so any interpretation of the flag's content happens elsewhere.
                if (this._showFlag == null || !this._showFlag.Equals(value))
                {
                    this._showFlag = value;
                }
            }
        }

        private string _imageSize;
        public string ImageSize
        {
            get
            {
                return this._imageSize;
            }
            set
            {
                // This text value is separate from ImageSizeS and ImageSizeL; changing it does not
                // update either integer.
                if (this._imageSize == null || !this._imageSize.Equals(value))
                {
                    this._imageSize = value;
                }
            }
        }

        private int _imageSizeS;
        public int ImageSizeS
        {
            get
            {
                return this._imageSizeS;
            }
            set
            {
                // For an int, Equals compares values, so assigning the same number again leaves
                // the field untouched. Any int is accepted, including 0 and negatives.
                if (!this._imageSizeS.Equals(value))
                {
                    this._imageSizeS = value;
                }
            }
        }

        private int _imageSizeL;
        public int ImageSizeL
        {
            get
            {
                return this._imageSizeL;
            }
            set
            {
                if (!this._imageSizeL.Equals(value))
                {
                    this._imageSizeL = value;
                }
            }
        }

        private string _updateDate;
        public string UpdateDate
        {
            get
            {
                return this._updateDate;
            }
            set
            {
                // The value stays a string and is never parsed, so text in any format, or null, is
                // stored unchanged.
                if (this._updateDate == null || !this._updateDate.Equals(value))
                {
                    this._updateDate = value;
                }
            }
        }

        private bool _use;
        public bool Use
        {
            get
            {
                return this._use;
            }
            set
            {
                // Repeating the current true or false skips the write; the other value is stored.
                if (!this._use.Equals(value))
                {
                    this._use = value;
                }
            }
        }
    }
}
