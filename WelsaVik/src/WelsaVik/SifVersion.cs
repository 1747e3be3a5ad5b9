/*
 * Represents a firmware version as a major and a minor number. It converts to and from a packed
 * 16-bit form, major*1000+minor, and parses from "major.minor" text. Comparisons order by major
 * first and minor second, in both the newerThan methods and the operators. The two 16-bit
 * conversions differ: getAsUInt16 clamps to 0xFFFF, while ToUInt16 throws when minor is 1000 or
 * more or the packed value exceeds 0xFFFF.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelsaVik
{
    public class SifVersion
    {
        /// <summary>
        /// Equality, hashing and the comparison operators read these fields directly rather than
        /// through Major and Minor.
        /// </summary>
        public UInt16 _major;
        public UInt16 _minor;

        public UInt16 Major
        {
            get
            {
                return _major;
            }
        }
        public UInt16 Minor
        {
            get
            {
                return _minor;
            }
        }
        public UInt16 getAsUInt16()
        {
            // The arithmetic is done in int, so (65, 600) gives 65600 and is clamped to 65535
            // instead of wrapping. A minor of 1000 or more spills into the major part, so (1,
            // 1500) gives 2500, the same as (2, 500).
            UInt32 temp = (UInt32)(_major * 1000 + _minor);
            return (temp > 0xFFFF) ? (UInt16)0xFFFF : (UInt16)temp;
        }

        /// <summary>
        /// Creates a new version from a Uint16 that is Major*1000 +Minor (e.g. 1109 representing 1.109)
        /// </summary>
        /// <param name="version"></param>
        public SifVersion(UInt16 version)
        {
            // For example, 1109 gives major 1 and minor 109; since the input is a UInt16, major
            // here is at most 65.
            _minor = (ushort)(version % 1000);
            _major = (ushort)(version / 1000);
        }

        /// <summary>
        /// Creates a new version directly from the Major and Minor fields
        /// </summary>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        public SifVersion(UInt16 major, UInt16 minor)
        {
            _minor = minor;
            _major = major;
        }

        /// <summary>
        /// Creates a new version from a string (format "[Major].[Minor]")
        /// </summary>
        /// <param name="s"></param>
        public static SifVersion FromString(String s)
        {
            //remove spaces
            s = s.Trim();

            //verify format of string
            if (!Regex.IsMatch(s, @"^\d+\.\d+$"))
                throw new ArgumentException($"Input string invalid.", s);

            //split the string into tokens
            string[] tokens = s.Split(new char[] { '.' });
            //convert the tokens to UInt16s
            UInt16 major, minor;
            // After the pattern check, TryParse rejects numbers too large for UInt16, such as
            // "70000.1".
            if (!UInt16.TryParse(tokens[0], out major))
                throw new ArgumentException($"Major version out of range of UInt16.", s);
            if (!UInt16.TryParse(tokens[1], out minor))
                throw new ArgumentException($"Minor version out of range of UInt16.", s);

            //return our new object
            return new SifVersion(major, minor);
        }

        /// <summary>
        /// This gives the same result as operator &gt;. For example, 1.10 against 1.9 is true
        /// because minor 10 is greater than 9.
        /// </summary>
        public bool newerThan(SifVersion cmpversion)
        {
            if (this.Major > cmpversion.Major)
            {
                return true;
            }
            if (this.Major == cmpversion.Major)
            {
                return (this.Minor > cmpversion.Minor);
            }
            return false;
        }

        public bool newerOrEqualThan(SifVersion cmpversion)
        {
            if (this.Major > cmpversion.Major)
            {
                return true;
            }
            if (this.Major == cmpversion.Major)
            {
                return (this.Minor >= cmpversion.Minor);
            }
            return false;

        }
        // Set if Version is not well defined/installed
        public static readonly SifVersion Unavailable = new SifVersion(0, 0);
        /// <summary>
        /// MaxValue compares at or above every version, but it cannot be packed: ToUInt16 throws
        /// for it and getAsUInt16 clamps it to 65535.
        /// </summary>
        public static readonly SifVersion MaxValue = new SifVersion(UInt16.MaxValue, UInt16.MaxValue);

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;
            else
            {
                SifVersion sv = obj as SifVersion;
                return (this._major == sv._major) && (this._minor == sv._minor);
            }
        }

        public override int GetHashCode()
        {
            // Both fields are promoted to int and placed in separate 16-bit halves, so distinct
            // versions get distinct hashes; majors of 32768 and above give negative values.
            return _major << 16 | _minor;
        }

        public static bool operator ==(SifVersion a, SifVersion b)
        {
            return a is null ? b is null : a.Equals(b);
        }
        public static bool operator !=(SifVersion a, SifVersion b)
        {
            return !(a == b);
        }
        /// <summary>
        /// These operators read both operands' fields, so they need non-null arguments, unlike ==
        /// and !=.
        /// </summary>
        public static bool operator >(SifVersion a, SifVersion b)
        {
            if (a._major > b._major)
                return true;
            else
                return (a._major == b._major) && (a._minor > b._minor);
        }
        public static bool operator <(SifVersion a, SifVersion b)
        {
            if (a._major < b._major)
                return true;
            else
                return (a._major == b._major) && (a._minor < b._minor);
        }
        public static bool operator >=(SifVersion a, SifVersion b)
        {
            if (a._major > b._major)
                return true;
            else
                return (a._major == b._major) && (a._minor >= b._minor);
        }
        public static bool operator <=(SifVersion a, SifVersion b)
        {
            if (a._major < b._major)
                return true;
            else
                return (a._major == b._major) && (a._minor <= b._minor);
        }

        public override string ToString()
        {
            // Equals compares fields, so any version equal to 0.0 prints "N/A", not only the
            // Unavailable instance.
            if (this.Equals(Unavailable)) //checks if this version is defined
            {
                return "N/A";
            }
            else
            {
                // The minor is zero-padded to three digits, so FromString("1.5") prints as "1.005"
                // and (1, 1234) prints as "1.1234".
                return string.Format("{0}.{1:000}", _major, _minor);
            }
        }

        public UInt16 ToUInt16()
        {
            // For example, (1, 109) packs to 1109, while (66, 0) gives 66000, fails the 16-bit
            // check and throws.
            if (_minor < 1000)          // Minor must be less than 1000
            {
                uint temp = (uint)(_major * 1000 + _minor);
                if (temp <= 0xFFFF)  // must be representable as 16 bits
                {
                    return (UInt16)(temp);
                }
            }
            throw new OverflowException($"Version ({_major}, {_minor}) not representable as UInt16: ");
        }
    }
}
