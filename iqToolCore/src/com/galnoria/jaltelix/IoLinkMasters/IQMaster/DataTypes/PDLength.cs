/*
 * Immutable value that pairs a process-data length with its unit, Bit or Byte. ToString gives text
 * such as "2 Byte".
 */
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataTypes
{
    public struct PDLength
    {
        #region Enums

        public enum PDLengthUnit
        {
            Bit = 0,
            Byte = 1
        }

        #endregion

        #region Constructors

        public PDLength(int value, PDLengthUnit unit)
        {
            Value = value;
            Unit = unit;
        }

        /// <summary>
        /// Takes the unit as an integer code converted through EnumUtil.DefinedCast, where by the
        /// enum's values 0 is Bit and 1 is Byte.
        /// </summary>
        public PDLength(int value, int unit)
        {
            Value = value;
            Unit = EnumUtil<PDLengthUnit>.DefinedCast(unit);
        }

        #endregion

        #region Properties

        public PDLengthUnit Unit { get; }

        public int Value { get; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return Value.ToString() + " " + Unit.ToString();
        }

        #endregion
    }
}
