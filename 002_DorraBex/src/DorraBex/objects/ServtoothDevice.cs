/*
 * base for devices that replaces the Id-based identity of ServtoothObject with one based on Uuid;
 * each subclass states through IsFakeDevice whether it is fake.
 */
using System;

namespace DorraBex.objects
{
    public abstract class ServtoothDevice : ServtoothObject
    {
        private string? _uuid;

        private string? _name;

        private bool _connected;

        internal abstract bool IsFakeDevice { get; }

        public string? Uuid { get => _uuid; set => _uuid = value; }

        public string? Name { get => _name; set => _name = value; }

        public bool Connected { get => _connected; set => _connected = value; }

        internal ServtoothDevice() : base()
        {
        }

        public override int GetHashCode()
        {
            return _uuid?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// a device with a null Uuid equals only itself and hashes to 0. Two devices with the same
        /// Uuid are equal even if their Name, Connected flag or Id differ.
        /// </summary>
        public override bool Equals(object? other)
        {
            var retval = false;
            if (other == this)
            {
                retval = true;
            }
            else if (other != null && other is ServtoothDevice sd) {
                retval = this._uuid != null && this._uuid.Equals(sd._uuid);
            }
            return retval;
        }
    }
}
