/*
 * base for these data objects, derived from Java.Lang.Object; equality and hashing both follow Id.
 */
using System;

namespace DorraBex.objects
{
    public abstract class ServtoothObject : Java.Lang.Object
    {
        private long _id;

        /// <summary>
        /// changing the Id of an object already used as a hash key makes lookups miss it.
        /// </summary>
        internal long Id { get => _id; set => _id = value; }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        public override bool Equals(object? other)
        {
            if (this == other)
            {
                return true;
            }

            if (other != null && other is ServtoothObject so && so.Id == _id)
            {
                return true;
            }

            return false;
        }
    }
}
