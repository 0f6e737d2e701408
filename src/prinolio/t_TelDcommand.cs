namespace PrinoLio
{
    // One row of the table of acknowledgements to Tel_D commands
    public class t_TelDcommand
    {
        public enum Tel_DCommand
        {
            TELD_COMMAND_INITIALIZE = 0,
            TELD_COMMAND_SCAN_NETWORK = 1,
            TELD_COMMAND_JOIN_NETWORK = 2,
            TELD_COMMAND_LEAVE_NETWORK = 3,
            TELD_COMMAND_TRANSMIT_PACKET = 4,
            TELD_COMMAND_READ_DATA = 5,
            TELD_COMMAND_READ_STATUS = 6,
            TELD_COMMAND_READ_NETWORK_STATUS = 7,
            TELD_COMMAND_READ_REVISION = 8,
            TELD_COMMAND_SET_INTERRUPT_FLAGS = 9,
            TELD_COMMAND_NETWORK_MAC_IDS = 10,
            TELD_COMMAND_SET_SECURITY_MODE = 11
        };

        public Tel_DCommand eTelDcommand;
        public byte byAckValue;
        public byte byRxLength;
        public byte byAckRsn;
        public byte byStatus;
        public byte byCRC1;
        public byte byCRC2;
        public byte[] Payload;
    }
}
