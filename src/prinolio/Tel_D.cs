namespace PrinoLio
{
    // A Tel_D command being received, or its acknowledgement being sent
    public class Tel_D
    {
        /// <summary>
        /// Both directions start idle, using PrinoLio's TELD_ constants rather than an enum.
        /// </summary>
        public int CommandState = PrinoLio.TELD_STATE_IDLE;
        public int ResponseState = PrinoLio.TELD_TRANSMITSTATE_IDLE;
        public byte Command;
        public byte Length;
        public byte[] Payload;
        public byte CRC1;
        public byte CRC2;
        public bool TransferPending;
    }
}
