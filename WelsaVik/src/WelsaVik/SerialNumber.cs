/*
 * Wraps a serial number kept to its low 24 bits, with value equality, ordering and an Invalid
 * marker at the largest 24-bit value.
 */
using System;

namespace WelsaVik
{
    public class SerialNumber
    {
        private uint _serialNumber;

        public SerialNumber(uint serialNumber)
        {
            // Masking drops the top byte, so 0x12345678 is stored as 0x345678, and inputs
            // differing only above bit 23 compare equal.
            _serialNumber = serialNumber & 0xFFFFFF;
        }
        public uint getSerialNumber()
        {
            return _serialNumber;
        }
        public static readonly SerialNumber Invalid = new SerialNumber(0xFFFFFF);

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;
            else
            {
                SerialNumber sv = obj as SerialNumber;
                return this._serialNumber == sv._serialNumber;
            }
        }

        public override int GetHashCode()
        {
            // The masked value is at most 0xFFFFFF, so the cast to int is never negative.
            return (int)_serialNumber;
        }

        public static bool operator ==(SerialNumber a, SerialNumber b)
        {
            return a is null ? b is null : a.Equals(b);
        }
        public static bool operator !=(SerialNumber a, SerialNumber b)
        {
            return !(a == b);
        }
        /// <summary>
        /// The ordering operators read both operands' fields, so unlike == they need non-null
        /// arguments.
        /// </summary>
        public static bool operator >(SerialNumber a, SerialNumber b)
        {
            return a._serialNumber > b._serialNumber;
        }
        public static bool operator <(SerialNumber a, SerialNumber b)
        {
            return a._serialNumber < b._serialNumber;
        }
        public static bool operator >=(SerialNumber a, SerialNumber b)
        {
            return a._serialNumber >= b._serialNumber;
        }
        public static bool operator <=(SerialNumber a, SerialNumber b)
        {
            return a._serialNumber <= b._serialNumber;
        }

        public override string ToString()
        {
            // Any input whose low 24 bits are all set prints as "Invalid!", including 0xFFFFFFFF.
            if (this.Equals(Invalid))
            {
                return "Invalid!";
            }
            else
            {
                return _serialNumber.ToString();
            }
        }

        public uint ToUInt32()
        {
            return _serialNumber;
        }
    }
}
