using System.Collections.Generic;
using System.Linq;
using com.galnoria.jaltelix.Utils;

namespace IQToolCore.IQGadget
{
    /// <summary>
    /// Hardware version of gadget (composed as Major.Minor)
    /// </summary>
    public struct IQHWVersion
    {
        /// <summary>
        /// Major hardware version of gadget
        /// </summary>
        public readonly byte Major;
        /// <summary>
        /// Minor hardware version of gadget
        /// </summary>
        public readonly byte Minor;

        /// <summary>
        /// Initializes a new instance of the <see cref="IQHWVersion"/> struct.
        /// </summary>
        /// <param name="major">Major hardware version of gadget.</param>
        /// <param name="minor">Minor hardware version of gadget.</param>
        public IQHWVersion(byte major, byte minor)
        {
            Major = major;
            Minor = minor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IQHWVersion"/> struct from bytes of the list.
        /// </summary>
        /// <param name="list">List with bytes.</param>
        public IQHWVersion(IList<byte> list)
        {
            // The list must hold exactly two bytes, major first and minor second. ToList writes
            // the same order, so the two round-trip.
            ExceptionalVerify.NullArgument(list, "IQVersion constgruction list");
            ExceptionalVerify.True((list.Count == 2), "IQVersion construction list wrong length");
            Major = list[0];
            Minor = list[1];
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Both parts print in decimal with no padding, e.g. major 1 and minor 10 give "1.10".
            return string.Format("{0}.{1}", Major, Minor);
        }

        /// <summary>
        /// Write dataof the <see cref="IQHWVersion"/> object in the list.
        /// </summary>
        /// <returns>List with data of the <see cref="IQHWVersion"/> object.</returns>
        public List<byte> ToList()
        {
            // Always two bytes, major then minor, in the order the list constructor reads them.
            return new List<byte>
                       {
                           Major,
                           Minor
                       };
        }
    }
}
