using ZenriVel.Tray.Shows;
using System;

namespace CheckCore
{
    /// <summary>
    /// Checks are equal when their unique IDs match, so a set of checks keeps one per prefix and
    /// identifier.
    /// </summary>
    internal abstract class ShowCheckBase : IEquatable<ShowCheckBase>
    {
        private readonly string UniqueID;

        public abstract string Description
        {
            get;
        }

        //! Method perform verification.
        //! \param[in] verifier where result will be written.
        public abstract void Check(Verifier verifier);

        //! Constructor, mandatory that derived  class will have unique id that can be easily typed
        //! \param[in] checkIdPrefix \ref CheckIDPrefix
        //! \param[in] identifier should be file name that is checked or anything that identifier check.
        protected ShowCheckBase(CheckIDPrefix idPrefix, string identifier = null)
        {
            // The prefix is stored as its number, e.g. prefix value 3 and identifier "a.xml" give
            // "3" + separator + "a.xml".
            string lUniqueID = ((int)idPrefix).ToString();
            // Without an identifier the ID is the prefix number alone, so all such checks with
            // that prefix are equal.
            if (!string.IsNullOrEmpty(identifier))
            {
                lUniqueID += Resources.CIDT_ID_SEPARATOR + identifier;
            }

            UniqueID = lUniqueID;
        }

        public string GetUniqueID()
        {
            return UniqueID;
        }

        public bool Equals(ShowCheckBase other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return GetUniqueID().Equals(other.GetUniqueID(), StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ShowCheckBase);
        }

        public override int GetHashCode()
        {
            // Hashes the same ordinal string Equals compares, keeping equal checks in the same
            // hash bucket.
            return GetUniqueID().GetHashCode();
        }
    }
}
