namespace com.galnoria.jaltelix.IoLinkMasters.Gadget
{
    /// <summary>
    /// Boolean as the gadget sends it in one byte: zero is false, any other value true
    /// </summary>
    public struct IQGadgetBoolean
    {
        private readonly byte _value;

        public IQGadgetBoolean(byte value)
        {
            _value = value;
        }

        public static explicit operator bool(IQGadgetBoolean value)
        {
            return value._value != 0;
        }
    }
}
