/*
 * Mutable holder for one master status, with five public flags and the port operating mode, and no
 * logic of its own.
 */
using com.galnoria.jaltelix.IoLinkMasters.IOLink;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataTypes
{
    public class IQMstStatus
    {
        #region Fields

        public bool isEvent;
        public bool isNewPDOutSet;
        public bool isODActive;
        public bool isPDInInvalid;
        public bool isPDOutInvalid;
        public PortOperatingModeIOL state;

        #endregion
    }
}
