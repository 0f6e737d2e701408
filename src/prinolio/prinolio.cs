/*
 * Drives an EPT ActiveHost device from a Windows form and makes the host act as the answering side
 * of a Tel_D command exchange. When the form loads, the library is opened and the device names
 * fill the list. Opening a device selects it, registers EPTReadFunction as the native read
 * callback and enables sending. Hex bytes typed into the five transmit boxes go out one at a time,
 * each followed by a trigger. Incoming transfer bytes are shown on screen and fed to a receive
 * state machine that assembles a command frame. Once a frame is complete, each incoming trigger
 * with payload 1 makes Tel_DResponseMessage send the next byte of a reply built from the
 * TelDcommand table, and the TransferPending flag in TelDReceiveData passes control between the
 * two state machines.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Threading;

namespace PrinoLio
{
    public partial class PrinoLio : Form
    {
        #region "EPT Protocol Enumerations"
        /// <summary>
        /// Command codes as EPTReadFunction decodes them from the raw callback command byte: 1, 2
        /// and 4 are the values that bits 3 to 5 yield after masking with COMMAND_DECODE and
        /// shifting right by 3.
        /// </summary>
        public const byte TRIGGER_OUT_COMMAND = 1;
        /// <summary>
        /// Besides its role as a received command code, this value is passed as both the channel
        /// number and the trigger value when a reply byte is sent.
        /// </summary>
        public const byte TRANSFER_OUT_COMMAND = 2;
        /// <summary>
        /// EPTReadFunction copies the data for block commands, but EPTParseReceive has no case for
        /// them, so they fall through to its default branch.
        /// </summary>
        public const byte BLOCK_OUT_COMMAND = 4;
        #endregion

        #region "Tel_D Private Variables"
        // receive message states
        public const int TELD_STATE_IDLE = 1;
        /// <summary>
        /// CMD means a command byte has been accepted and the next byte is the length. LEN means
        /// the payload bytes and then CRC1 are being collected.
        /// </summary>
        public const int TELD_STATE_CMD = 2;
        public const int TELD_STATE_LEN = 3;
        public const int TELD_STATE_MESSAGE = 4;
        /// <summary>
        /// CRC1 means the first CRC byte is stored and the next byte closes the frame.
        /// </summary>
        public const int TELD_STATE_CRC1 = 5;
        public const int TELD_STATE_CRC2 = 6;

        /// <summary>
        /// Counts down the bytes still expected after the length byte of an incoming frame. It is
        /// loaded in the CMD step and decremented for each stored payload byte.
        /// </summary>
        public int CommandMessageLength = 0;
        /// <summary>
        /// Counts down the reply payload bytes still to send. It is loaded from byRxLength in the
        /// ACK step of Tel_DResponseMessage.
        /// </summary>
        public int ResponseMessageLength = 0;

        //Transmit message states
        public const int TELD_TRANSMITSTATE_IDLE = 1;
        /// <summary>
        /// Each transmit state names the byte just sent: from IDLE, the first ack byte goes out and
        /// the state becomes DUMMY, and so on through to CRC2.
        /// </summary>
        public const int TELD_TRANSMITSTATE_DUMMY = 2;
        public const int TELD_TRANSMITSTATE_ACK = 3;
        public const int TELD_TRANSMITSTATE_LEN = 4;
        public const int TELD_TRANSMITSTATE_ACKREASON = 5;
        public const int TELD_TRANSMITSTATE_STATUS = 6;
        public const int TELD_TRANSMITSTATE_MESSAGE = 7;
        public const int TELD_TRANSMITSTATE_CRC1 = 8;
        public const int TELD_TRANSMITSTATE_CRC2 = 9;

        public int Tel_DCommandCounter = 0;
        public byte[] Tel_DCommandBuf = new byte[10];
        /// <summary>
        /// Holds the byte chosen by the latest Tel_DResponseMessage step. A step that picks no new
        /// byte leaves it unchanged, and that unchanged value is still sent.
        /// </summary>
        public byte Tel_DResponseByte = 0;

        /// <summary>
        /// Overwritten by EPTReadFunction on every callback with the decoded command, channel,
        /// payload and a copy of the data, then read by the receive handlers.
        /// </summary>
        private Transfer EPTReceiveData = new Transfer();
        private Transfer[] EPTTransmitDevice = new Transfer[8];
        /// <summary>
        /// The incoming frame being assembled (command, length, payload, CRC bytes), plus the
        /// receive state and the TransferPending flag that both state machines share.
        /// </summary>
        private Tel_D TelDReceiveData = new Tel_D();
        /// <summary>
        /// Only its ResponseState is used; it tracks the position within the reply being sent.
        /// </summary>
        private Tel_D TelDTransmitData = new Tel_D();

        /// <summary>
        /// One reply description per command code. The 22 slots cover codes 0 to 21, which is
        /// exactly the range the IDLE receive state accepts, so a received command byte can index
        /// this array directly.
        /// </summary>
        private t_TelDcommand[] TelDcommand = new t_TelDcommand[22];
        public enum TELDcommandEnum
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
        TELD_COMMAND_SET_SECURITY_MODE = 11,
        TELD_COMMAND_READ_STATISTICS = 12,
        TELD_COMMAND_SET_RF_MODE = 13,
        TELD_COMMAND_SET_RF_PARAMETERS = 14,
        TELD_COMMAND_CLEAR_STATUS = 15,
        TELD_COMMAND_PURGE_PACKET = 16,
        TELD_COMMAND_READ_RF_PARAMETERS = 17,
        TELD_COMMAND_WRITE_UPGRADE_PACKET = 18,
        TELD_COMMAND_SET_LINK_KEY = 19,
        TELD_COMMAND_SET_CCA_THRESHOLD = 20,
        /// <summary>
        /// The highest command byte that Tel_DCommandReceiveDecode accepts when idle.
        /// </summary>
        TELD_COMMAND_MAX = 21
       };
        /// <summary>
        /// Mask for bits 3 to 5 of the raw callback command byte; 0x38 is binary 00111000.
        /// </summary>
        public byte COMMAND_DECODE = 0x38;

        #endregion



// PInvoke to the active host library
#region "PInvoke Active Host Library Interface"

    const string activehost_dll = "ActiveHost32.dll";

    /// <summary>
    /// Flag selectors that OpenDevice passes to EPT_AH_SetChannelConnectionFlag for channel 0.
    /// </summary>
    public const int AH_CS_UNRELIABLE_DROP = 0;
    public const int AH_CS_UNRELIABLE_FLUSH = 1;

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern char EPT_AH_GetName();

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern char EPT_AH_GetVersionString();

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static unsafe extern void EPT_AH_GetVersionControl(
        Int16* v_major,
        Int16* v_minor,
        Int16* v_revision,
        Int16* v_debug
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern char EPT_AH_GetInterfaceVersion();

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static unsafe extern int EPT_AH_CheckCompatibility(
        char* version,
        char* interface_version
        );

    /// <summary>
    /// ListDevices treats a nonzero return as failure and passes null for all three pointers.
    /// </summary>
    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static unsafe extern int EPT_AH_Open(
        void* in_display_function,
        void* in_progress_bar_range_function,
        void* in_progress_bar_value_function
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int EPT_AH_Close();

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool EPT_AH_Initialize();

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern void EPT_AH_Release();


    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int EPT_AH_QueryDevices();

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static unsafe extern int EPT_AH_SelectActiveDeviceByName(
        char* device_name
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int EPT_AH_SelectActiveDeviceByIndex(
        int device_index
        );

    /// <summary>
    /// Returns a pointer to a native ANSI string, which the callers convert with
    /// Marshal.PtrToStringAnsi.
    /// </summary>
    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static unsafe extern char* EPT_AH_GetDeviceName(
        int device_index
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static unsafe extern char* EPT_AH_GetDeviceSerial(
        int device_index
        );

    /// <summary>
    /// OpenDevice treats a zero return as failure, which is the opposite of the EPT_AH_Open
    /// convention.
    /// </summary>
    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int EPT_AH_OpenDeviceByIndex(
        int device_index
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static unsafe extern int EPT_AH_OpenDeviceByName(
        char* name
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int EPT_AH_CloseDeviceByIndex(
        int device_index
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static unsafe extern int EPT_AH_CloseDeviceByName(
        char* name
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int EPT_AH_SendTrigger(
        byte trigger_value
        );

    /// <summary>
    /// Callers pass the byte value cast to char.
    /// </summary>
    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int EPT_AH_SendByte(
        int device_channel,
        char data_byte
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static unsafe extern int EPT_AH_SendBlock(
        int device_channel,
        void* data,
        UInt32 data_size
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int EPT_AH_SendTransferControlByte(
        char address_to_device,
        char payload
        );

    /// <summary>
    /// Takes the unmanaged pointer produced by Marshal.GetFunctionPointerForDelegate.
    /// RegisterCallBack treats a zero return as failure.
    /// </summary>
    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int EPT_AH_RegisterReadCallback(
        IntPtr read_callback
        );

    /// <summary>
    /// Used after a failed call to build the text of an error message.
    /// </summary>
    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static unsafe extern char* EPT_AH_GetLastError();

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int EPT_AH_PerformSelfTest();

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static unsafe extern int EPT_AH_LEDBlinky(
        int milliseconds, 
        int count, 
        byte* sequence, 
        int sequence_size
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int EPT_AH_SetDebugMode(
        int debug_mode
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static unsafe extern int EPT_AH_RegisterReadCallbackForChannel(
        IntPtr* read_callback,
        int channel_index
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int EPT_AH_FlushDeviceChannelBuffer(
        int device_index,
        int channel_index
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern uint EPT_AH_GetDeviceChannelFreeBufferBytes(
        int device_index,
        int channel_index
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern uint EPT_AH_GetDeviceChannelPendingBufferBytes(
        int device_index,
        int channel_index
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool EPT_AH_SetChannelConnectionFlag(
        int device_index,
        int channel_index,
        uint flag,
        bool value
        );

    [DllImport(activehost_dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool EPT_AH_GetChannelConnectionFlag(
        int device_index,
        int channel_index,
        uint flag
        );
    #endregion

    /// <summary>
    /// Index of the chosen device. ListDevices also uses this field as its loop counter, so it
    /// holds the device count until OpenDevice sets it from the list selection.
    /// </summary>
    private int device_index;

        /// <summary>
        /// InitializeComponent has to run first because the lines after it set Enabled on its
        /// buttons. Until a device opens, only Open is enabled.
        /// </summary>
        public PrinoLio()
        {
            InitializeComponent();
            for (int i = 0; i < EPTTransmitDevice.Length; i++)
            {
                EPTTransmitDevice[i] = new Transfer();
            }
            btnOpenDevice.Enabled = true;
            btnCloseDevice.Enabled = false;
            btnWriteByte.Enabled = false;

            // Every slot gets an object before InitTelDCommandArray assigns fields to entries 0 to
            // 11. Entries 12 to 21 keep the values a freshly constructed t_TelDcommand has.
            for (int i = 0; i < TelDcommand.Length; i++)
            {
                TelDcommand[i] = new t_TelDcommand();
            }
            InitTelDCommandArray();
        }

/// <summary>
/// Holds the delegate handed to native code so that it stays reachable by the garbage collector; a
/// delegate referenced only through a native function pointer can be collected.
/// </summary>
private MyEPTReadFunction MyEPTReadFunctionPTR = null;


        #region "PrinoLio Initialization, Close Functions, and Communication Setup Functions"

        /// <summary>
        /// Runs after the form is built, so cmbDevList exists when ListDevices fills it.
        /// </summary>
        private void PrinoLio_Load(object sender, EventArgs e)
        {
            ListDevices();
        }

        /// <summary>
        /// Switches the buttons to the connected state. OpenDevice calls this only after the device
        /// has been opened and selected.
        /// </summary>
        private void SetButtonEnables()
        {
            btnOpenDevice.Enabled = false;
            btnCloseDevice.Enabled = true;
            btnWriteByte.Enabled = true;
        }

        private void btnOpenDevice_Click(object sender, EventArgs e)
        {
            // OpenDevice reports its own failures in message boxes. Its return value is not
            // checked here.
            OpenDevice();
            lblDeviceConnected.Text = "Device Connected";
        }

        private void btnCloseDevice_Click(object sender, EventArgs e)
        {
            int rc;
            // A nonzero rc is taken as success. Only then is Send disabled and the label blanked;
            // Open and Close swap their enabled state either way.
            rc = EPT_AH_CloseDeviceByIndex(device_index);
            if(rc != 0)
            {
                btnWriteByte.Enabled = false;   
                lblDeviceConnected.Text = " ";
            }
            btnOpenDevice.Enabled = true;
            btnCloseDevice.Enabled = false;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Closes the device, resets the controls to the disconnected state and ends the
            // application. btnCancel_Click performs the same steps.
            EPT_AH_CloseDeviceByIndex(device_index);
            btnOpenDevice.Enabled = true;
            btnCloseDevice.Enabled = false;
            btnWriteByte.Enabled = false;
            lblDeviceConnected.Text = "";
            Application.Exit();   
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            EPT_AH_CloseDeviceByIndex(device_index);
            btnOpenDevice.Enabled = true;
            btnCloseDevice.Enabled = false;
            btnWriteByte.Enabled = false;
            lblDeviceConnected.Text = "";
            Application.Exit();
        }


        /// <summary>
        /// Builds the outgoing bytes from the transmit boxes in order 1 to 5, skipping boxes that
        /// are blank after trimming, then sends them. A box may hold several hex digit pairs, but
        /// numBytes counts filled boxes, so it caps how many decoded bytes are sent.
        /// </summary>
        private void btnWriteByte_Click(object sender, EventArgs e)
        {
            int i;
            // Outgoing bytes use channel 2, the same number Tel_DResponseMessage passes when it
            // sends reply bytes.
            int channel = 2;
            byte[] SendDataByte; // Byte Array (Input)
            string CommandString = ""; // String (Input)
            int numBytes = 0; // Number of hex bytes.
            // Read the strings from the tbSPITransmit boxes to create the command string
            // using the concatenate function
            if (tbSPITransmit1.Text.Trim().Length != 0)
            {
                CommandString += tbSPITransmit1.Text;
                // The untrimmed text is appended; its spaces are removed only after all boxes are
                // joined.
                numBytes++;
            }
            if (tbSPITransmit2.Text.Trim().Length != 0)
            {
                CommandString += tbSPITransmit2.Text;
                numBytes++;
            }
            if (tbSPITransmit3.Text.Trim().Length != 0)
            {
                CommandString += tbSPITransmit3.Text;
                numBytes++;
            }
            if (tbSPITransmit4.Text.Trim().Length != 0)
            {
                CommandString += tbSPITransmit4.Text;
                numBytes++;
            }
            if (tbSPITransmit5.Text.Trim().Length != 0)
            {
                CommandString += tbSPITransmit5.Text;
                numBytes++;
            }

            // For example, "0x1A, 2b" becomes "1A2b".
            string hexString = CommandString.Replace(" ", "").Replace("0x", "").Replace(",", "");

            // A null result (odd digit count) ends the handler without sending anything.
            if ((SendDataByte = StringtoByteArrayFastest(hexString)) == null)
                return;

            // Example: box 1 holds "01" and box 2 holds "02 03". The string "010203" decodes to
            // three bytes, but numBytes is 2, so only 0x01 and 0x02 are sent.
            for (i = 0; i < numBytes && i < SendDataByte.Length; i++)
            {
                // Each byte is queued with EPT_AH_SendByte and then pushed by a trigger of value
                // 1. The 10 ms sleep spaces consecutive bytes.
                EPT_AH_SendByte(channel, (char)SendDataByte[i]);
                EPT_AH_SendTrigger(TRIGGER_OUT_COMMAND);
                System.Threading.Thread.Sleep(10);
            }

        }

        /// <summary>
        /// Converts pairs of hex digits into bytes; i &lt;&lt; 1 is 2i, the index of each pair's
        /// high digit. For example, "0A1b" gives {0x0A, 0x1B}. An empty string gives an empty
        /// array. An odd digit count shows a message box and returns null, which the caller treats
        /// as a stop.
        /// </summary>
        public static byte[] StringtoByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
            {
                MessageBox.Show("The Binary key cannot have an odd number of digits. Add a zero in front of single digits");
                return null;
            }

            // hex.Length >> 1 halves the length: four digits give two bytes.
            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                // The high digit is shifted 4 bits left and the low digit added. For "1b": (1 <<
                // 4) + 11 = 27 = 0x1B.
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        /// <summary>
        /// Maps one hex digit by its character code. '0' to '9' (48 to 57) minus 48 gives 0 to 9.
        /// 'A' (65) minus 55 gives 10. 'a' (97) minus 87 gives 10. Other characters are not
        /// rejected; 'g' (103), for example, yields 16.
        /// </summary>
        public static int GetHexVal(char hex)
        {
            int val = hex;
            //For 0-9, uppercase A-F and lowercase a-f letters:
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }

        /// <summary>
        /// Dispatches on the command decoded by the last callback: triggers go to
        /// TriggerOutReceive, transfers go to TransferOutReceive, and every other command is
        /// dropped.
        /// </summary>
        private void EPTParseReceive()
        {
            switch (EPTReceiveData.Command)
            {
                case TRIGGER_OUT_COMMAND:
                    this.TriggerOutReceive();
                    break;
                case TRANSFER_OUT_COMMAND:
                    this.TransferOutReceive();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// While a reply is pending, incoming transfer bytes are neither shown nor decoded. A new
        /// frame can therefore start only after the closing reply step clears TransferPending.
        /// </summary>
        public void TransferOutReceive()
        {
            string WriteRcvChar = "";
            if (TelDReceiveData.TransferPending == true)
                return;

            // Only the first data byte is used, formatted as two lowercase hex digits; for
            // example, 10 gives "0a".
            WriteRcvChar = String.Format("{0:x2}", Convert.ToUInt32(EPTReceiveData.cBlockBuf[0]));

            // Invoke runs the append on the thread that owns the text box, whichever thread the
            // native callback arrives on, and waits until the UI thread has run it.
            this.Invoke((MethodInvoker)delegate
            {
                this.tbDataBytes.AppendText(WriteRcvChar + " ");
            });
            Tel_DCommandReceiveDecode(EPTReceiveData.cBlockBuf[0]);
        }

        /// <summary>
        /// Consumes one byte per call. The frame layout is: a command byte (21 or less), a length
        /// byte L, then L-2 payload bytes, then CRC1 and CRC2. For L = 5 that is cmd, 5, p0, p1,
        /// p2, crc1, crc2. After CRC2, TransferPending is set and the state returns to IDLE, ready
        /// for the next command.
        /// </summary>
        public void Tel_DCommandReceiveDecode(byte Tel_DReceiveByte)
        {
        switch(TelDReceiveData.CommandState)
        {
            case TELD_STATE_IDLE:
                // In the idle state, bytes above 21 are dropped, so stray bytes between frames are
                // skipped.
                if(Tel_DReceiveByte <= (byte)TELDcommandEnum.TELD_COMMAND_MAX)
                {
                    TelDReceiveData.Command = Tel_DReceiveByte;
                    TelDReceiveData.CommandState = TELD_STATE_CMD;
                }
                break;

            case TELD_STATE_CMD:
                TelDReceiveData.Length = Tel_DReceiveByte;
                CommandMessageLength = TelDReceiveData.Length;
                // The array is sized L, although only L-2 bytes are stored in it. An L of 0, 1 or
                // 2 stores no payload, and the next byte goes straight to CRC1.
                TelDReceiveData.Payload = new byte[TelDReceiveData.Length];
                TelDReceiveData.CommandState = TELD_STATE_LEN;
                break;

            case TELD_STATE_LEN:
                if(CommandMessageLength > 2)
                {
                    // The index is Length minus the counter. For L = 5 the counter reads 5, 4 and
                    // 3, storing indices 0, 1 and 2; the post-decrement leaves 2, which sends the
                    // next byte to the CRC1 branch.
                    TelDReceiveData.Payload[TelDReceiveData.Length - (CommandMessageLength--)] = Tel_DReceiveByte;
                }
                else
                {
                TelDReceiveData.CRC1 = Tel_DReceiveByte;
                TelDReceiveData.CommandState = TELD_STATE_CRC1;
                }
                break;

            case TELD_STATE_MESSAGE:
                TelDReceiveData.CommandState = TELD_STATE_CRC1;
                break;

            case TELD_STATE_CRC1:
                // The closing byte of the frame. TransferPending hands control to the reply
                // sequence and stops TransferOutReceive from decoding further bytes.
                TelDReceiveData.CRC2 = Tel_DReceiveByte;
                TelDReceiveData.TransferPending = true;
                TelDReceiveData.CommandState = TELD_STATE_IDLE;
                break;

            case TELD_STATE_CRC2:
                TelDReceiveData.CommandState = TELD_STATE_IDLE;
                TelDReceiveData.TransferPending = true;
                break;
            }       
        }

        /// <summary>
        /// Each trigger whose payload is 1 advances the reply by one byte while a frame is pending.
        /// Other payload values, and triggers with nothing pending, are ignored.
        /// </summary>
        public void TriggerOutReceive()
        {
                // pull state off queue
                int tStateVal = EPTReceiveData.Payload;

                if (tStateVal == 1 && TelDReceiveData.TransferPending)
                    Tel_DResponseMessage();
        }

        /// <summary>
        /// Sends one reply byte per call, choosing it from the TelDcommand entry of the received
        /// command. Example for command 6 (byRxLength 2): 0x55, 0x55, 0x02, 0x00, 0x00. The length
        /// is not above 5, so 0x32 follows, then 0x1A. The closing call sends 0x1A again and clears
        /// TransferPending, making eight triggers in all.
        /// </summary>
        public void Tel_DResponseMessage()
        {
        switch(TelDTransmitData.ResponseState)
            {
            case TELD_TRANSMITSTATE_IDLE:
                // The first two steps both send byAckValue.
                Tel_DResponseByte = TelDcommand[TelDReceiveData.Command].byAckValue;
                TelDTransmitData.ResponseState = TELD_TRANSMITSTATE_DUMMY;
                break;

            case TELD_TRANSMITSTATE_DUMMY:
                Tel_DResponseByte = TelDcommand[TelDReceiveData.Command].byAckValue;
                TelDTransmitData.ResponseState = TELD_TRANSMITSTATE_ACK;
                break;

            case TELD_TRANSMITSTATE_ACK:
                // Sends the length byte and loads the payload counter from it.
                Tel_DResponseByte = TelDcommand[TelDReceiveData.Command].byRxLength;
                ResponseMessageLength = Tel_DResponseByte;
                TelDTransmitData.ResponseState = TELD_TRANSMITSTATE_LEN;
                break;

            case TELD_TRANSMITSTATE_LEN:
                Tel_DResponseByte = TelDcommand[TelDReceiveData.Command].byAckRsn;
                TelDTransmitData.ResponseState = TELD_TRANSMITSTATE_ACKREASON;
                break;

            case TELD_TRANSMITSTATE_ACKREASON:
                Tel_DResponseByte = TelDcommand[TelDReceiveData.Command].byStatus;
                TelDTransmitData.ResponseState = TELD_TRANSMITSTATE_STATUS;
                break;

            case TELD_TRANSMITSTATE_STATUS:
                // A length above 5 takes the payload path; otherwise the reply goes straight to
                // CRC1. With byRxLength 0x10, this step sends index 0 and the counter drops to 15.
                if (ResponseMessageLength > 5)
                {
                // The index is byRxLength minus the counter, so it counts up from 0 as the counter
                // falls.
                Tel_DResponseByte = TelDcommand[TelDReceiveData.Command].Payload[TelDcommand[TelDReceiveData.Command].byRxLength - ResponseMessageLength--];
                TelDTransmitData.ResponseState = TELD_TRANSMITSTATE_MESSAGE;
                }
                else
                {
                    Tel_DResponseByte= TelDcommand[TelDReceiveData.Command].byCRC1;
                TelDTransmitData.ResponseState = TELD_TRANSMITSTATE_CRC1;
                }

                break;

            case TELD_TRANSMITSTATE_MESSAGE:
                // Continues with indices 1 to 15 in the 0x10 example until the counter reaches 0,
                // then sends CRC1. For lengths above 5, byRxLength therefore equals the number of
                // payload bytes sent.
                if (ResponseMessageLength > 0)
                {
                    Tel_DResponseByte = TelDcommand[TelDReceiveData.Command].Payload[TelDcommand[TelDReceiveData.Command].byRxLength - ResponseMessageLength--];
                }
                else
                {
                Tel_DResponseByte = TelDcommand[TelDReceiveData.Command].byCRC1;
                TelDTransmitData.ResponseState = TELD_TRANSMITSTATE_CRC1;
                }
                break;

            case TELD_TRANSMITSTATE_CRC1:
                Tel_DResponseByte = TelDcommand[TelDReceiveData.Command].byCRC2;
                TelDTransmitData.ResponseState = TELD_TRANSMITSTATE_CRC2;
                break;

            case TELD_TRANSMITSTATE_CRC2:
                // Clears TransferPending so that TransferOutReceive accepts bytes again.
                // Tel_DResponseByte is not reassigned, so the byte sent on this trigger repeats
                // byCRC2.
                TelDTransmitData.ResponseState = TELD_TRANSMITSTATE_IDLE;
                TelDReceiveData.TransferPending = false;
                break;
            // Returns without sending. This is reached only when ResponseState holds a value
            // outside the nine transmit states.
            default:
                return;
            }

             //Send Transmit data

            EPT_AH_SendByte(TRANSFER_OUT_COMMAND, (char)Tel_DResponseByte);
            // The byte goes out with channel number 2 (TRANSFER_OUT_COMMAND), followed by a
            // trigger of value 2, with a 1 ms pause after each call.
            Thread.Sleep(1);
            EPT_AH_SendTrigger(TRANSFER_OUT_COMMAND);
            Thread.Sleep(1);


        }

        private void btnResetBlock_Click(object sender, EventArgs e)
        {
            tbDataBytes.Clear();
        }

        /// <summary>
        /// Clears the receive display and transmit boxes 2 to 5. Box 1 keeps its text.
        /// </summary>
        private void btnRstRcv_Click(object sender, EventArgs e)
        {
            tbDataBytes.Clear();
            tbSPITransmit2.Clear();
            tbSPITransmit3.Clear();
            tbSPITransmit4.Clear();
            tbSPITransmit5.Clear();
        }

        private void btnSPIReset_Click(object sender, EventArgs e)
        {
            EPT_AH_SendTransferControlByte((char)2, (char)2); // Reset line is asserted
            // The sleep between the two control bytes sets the width of the reset pulse, which is
            // at least the sleep time.
            Thread.Sleep(1);
            EPT_AH_SendTransferControlByte((char)2, (char)0); // De-assert the reset signal
        }
    
 
        /// <summary>
        /// Fills the reply descriptions for codes 0 to 11. Code 0 acks with 0x00 and has CRC bytes
        /// 0x00 and 0x1A. Codes 1 to 11 ack with 0x55, use ack reason and status 0x00, and use CRC
        /// bytes 0x32 and 0x1A. A byRxLength of 5 or less sends no payload bytes; a larger value
        /// sends that many bytes from the entry's Payload.
        /// </summary>
        public void InitTelDCommandArray()
        {
            //Uninitialized Ack - not really possible from a device
            TelDcommand[0].eTelDcommand = t_TelDcommand.Tel_DCommand.TELD_COMMAND_INITIALIZE;
            TelDcommand[0].byAckValue = 0x00;
            TelDcommand[0].byRxLength = 0x00;
            TelDcommand[0].byAckRsn = 0x00;
            TelDcommand[0].byStatus = 0x00;
            TelDcommand[0].byCRC1 = 0x00;
            TelDcommand[0].byCRC2 = 0x1A;

            TelDcommand[1].eTelDcommand = t_TelDcommand.Tel_DCommand.TELD_COMMAND_SCAN_NETWORK;
            TelDcommand[1].byAckValue = 0x55;
            TelDcommand[1].byRxLength = 0x04;
            TelDcommand[1].byAckRsn = 0x00;
            TelDcommand[1].byStatus = 0x00;
            TelDcommand[1].byCRC1 = 0x32;
            TelDcommand[1].byCRC2 = 0x1A;

            TelDcommand[2].eTelDcommand = t_TelDcommand.Tel_DCommand.TELD_COMMAND_JOIN_NETWORK;
            TelDcommand[2].byAckValue = 0x55;
            TelDcommand[2].byRxLength = 0x10;
            TelDcommand[2].byAckRsn = 0x00;
            TelDcommand[2].byStatus = 0x00;
            TelDcommand[2].byCRC1 = 0x32;
            TelDcommand[2].byCRC2 = 0x1A;

            TelDcommand[3].eTelDcommand = t_TelDcommand.Tel_DCommand.TELD_COMMAND_LEAVE_NETWORK;
            TelDcommand[3].byAckValue = 0x55;
            TelDcommand[3].byRxLength = 0x1C;
            TelDcommand[3].byAckRsn = 0x00;
            TelDcommand[3].byStatus = 0x00;
            TelDcommand[3].byCRC1 = 0x32;
            TelDcommand[3].byCRC2 = 0x1A;

            TelDcommand[4].eTelDcommand = t_TelDcommand.Tel_DCommand.TELD_COMMAND_TRANSMIT_PACKET;
            TelDcommand[4].byAckValue = 0x55;
            // 0xFF is sent as the length byte and makes the reply read 255 bytes from Payload
            // before the CRC bytes.
            TelDcommand[4].byRxLength = 0xFF;
            TelDcommand[4].byAckRsn = 0x00;
            TelDcommand[4].byStatus = 0x00;
            TelDcommand[4].byCRC1 = 0x32;
            TelDcommand[4].byCRC2 = 0x1A;

            TelDcommand[5].eTelDcommand = t_TelDcommand.Tel_DCommand.TELD_COMMAND_READ_DATA;
            TelDcommand[5].byAckValue = 0x55;
            TelDcommand[5].byRxLength = 0xFF;
            TelDcommand[5].byAckRsn = 0x00;
            TelDcommand[5].byStatus = 0x00;
            TelDcommand[5].byCRC1 = 0x32;
            TelDcommand[5].byCRC2 = 0x1A;

            TelDcommand[6].eTelDcommand = t_TelDcommand.Tel_DCommand.TELD_COMMAND_READ_STATUS;
            TelDcommand[6].byAckValue = 0x55;
            TelDcommand[6].byRxLength = 0x02;
            TelDcommand[6].byAckRsn = 0x00;
            TelDcommand[6].byStatus = 0x00;
            TelDcommand[6].byCRC1 = 0x32;
            TelDcommand[6].byCRC2 = 0x1A;

            TelDcommand[7].eTelDcommand = t_TelDcommand.Tel_DCommand.TELD_COMMAND_READ_NETWORK_STATUS;
            TelDcommand[7].byAckValue = 0x55;
            TelDcommand[7].byRxLength = 0x02;
            TelDcommand[7].byAckRsn = 0x00;
            TelDcommand[7].byStatus = 0x00;
            TelDcommand[7].byCRC1 = 0x32;
            TelDcommand[7].byCRC2 = 0x1A;

            TelDcommand[8].eTelDcommand = t_TelDcommand.Tel_DCommand.TELD_COMMAND_READ_REVISION ;
            TelDcommand[8].byAckValue = 0x55;
            TelDcommand[8].byRxLength = 0x03;
            TelDcommand[8].byAckRsn = 0x00;
            TelDcommand[8].byStatus = 0x00;
            TelDcommand[8].byCRC1 = 0x32;
            TelDcommand[8].byCRC2 = 0x1A;

            TelDcommand[9].eTelDcommand = t_TelDcommand.Tel_DCommand.TELD_COMMAND_SET_INTERRUPT_FLAGS;
            TelDcommand[9].byAckValue = 0x55;
            TelDcommand[9].byRxLength = 0x02;
            TelDcommand[9].byAckRsn = 0x00;
            TelDcommand[9].byStatus = 0x00;
            TelDcommand[9].byCRC1 = 0x32;
            TelDcommand[9].byCRC2 = 0x1A;

            TelDcommand[10].eTelDcommand = t_TelDcommand.Tel_DCommand.TELD_COMMAND_NETWORK_MAC_IDS;
            TelDcommand[10].byAckValue = 0x55;
            TelDcommand[10].byRxLength = 0x04;
            TelDcommand[10].byAckRsn = 0x00;
            TelDcommand[10].byStatus = 0x00;
            TelDcommand[10].byCRC1 = 0x32;
            TelDcommand[10].byCRC2 = 0x1A;

            TelDcommand[11].eTelDcommand = t_TelDcommand.Tel_DCommand.TELD_COMMAND_SET_SECURITY_MODE;
            TelDcommand[11].byAckValue = 0x55;
            TelDcommand[11].byRxLength = 0xFF;
            TelDcommand[11].byAckRsn = 0x00;
            TelDcommand[11].byStatus = 0x00;
            TelDcommand[11].byCRC1 = 0x32;
            TelDcommand[11].byCRC2 = 0x1A;
            
        }

        #endregion

        #region "EPTProtocol Functions"

        // The delegate pattern for the callback
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void MyEPTReadFunction(
                            int device_id,
                            int device_channel,
                            byte command,
                            byte payload,
                            byte* data,
                            byte data_size
                            );

        /// <summary>
        /// Called by native code for each read event. It makes the reporting device the active one,
        /// decodes the command bits, records the channel, and copies data_size bytes (at most 255)
        /// from the native pointer into a new managed array so the data outlives the call.
        /// Non-block commands also keep the payload byte. The result then goes through
        /// EPTParseReceive on the callback's thread.
        /// </summary>
        private unsafe void EPTReadFunction(
                            int device_id,
                            int device_channel,
                            byte command,
                            byte payload,
                            byte* data,
                            byte data_size
                            )
        {
            EPT_AH_SelectActiveDeviceByIndex(device_id);
            // Example: a raw command of 0x10 gives (0x10 & 0x38) >> 3 = 2, a transfer. 0x08 gives
            // 1, a trigger. 0x20 gives 4, a block.
            EPTReceiveData.Command = (byte)((command & COMMAND_DECODE) >> 3);
            EPTReceiveData.Address = device_channel;
            if(EPTReceiveData.Command == BLOCK_OUT_COMMAND)
            {	
                EPTReceiveData.Length = data_size;
                EPTReceiveData.cBlockBuf = new Byte[data_size];
                // A data_size of 0 produces an empty array.
                Marshal.Copy(new IntPtr(data), EPTReceiveData.cBlockBuf, 0, data_size);
            }
            else
            {
                EPTReceiveData.Length = data_size;
                EPTReceiveData.Payload = payload;
                EPTReceiveData.cBlockBuf = new Byte[data_size];
                Marshal.Copy(new IntPtr(data), EPTReceiveData.cBlockBuf, 0, data_size);
            }
            EPTParseReceive();
        }


        // Function to actually register the call back
        private unsafe int RegisterCallBack()
        {
            // The delegate is stored in the field before its pointer is taken, which keeps it
            // reachable while native code holds that pointer.
            this.MyEPTReadFunctionPTR = new MyEPTReadFunction(EPTReadFunction);
            IntPtr ptr = Marshal.GetFunctionPointerForDelegate(this.MyEPTReadFunctionPTR);
            if(0 == EPT_AH_RegisterReadCallback(ptr))
            {
                // EPT_AH_GetLastError supplies the reason shown to the user.
                string ErrorString = "Error registering callback function: " + Marshal.PtrToStringAnsi((IntPtr)EPT_AH_GetLastError());
                MessageBox.Show(ErrorString);
                return 0;
            }
            // Returns 1 on success and 0 on failure.
            return 1;
        }


        /// <summary>
        /// A nonzero return from EPT_AH_Open means failure: a message is shown and the method
        /// returns 0. Otherwise the device names are added in index order, so a list position
        /// equals the device index that OpenDevice passes to the library. Both paths return 0.
        /// </summary>
        private unsafe int ListDevices()
        {
            if (EPT_AH_Open(null, null, null) != 0)
            {
                MessageBox.Show("Could not attach to the ActiveHost library");
                return 0;
           }
            int num_devs = EPT_AH_QueryDevices();
            int sel = cmbDevList.SelectedIndex;
            cmbDevList.Items.Clear();
            // This loop reuses the device_index field as its counter.
            for (device_index = 0; device_index < num_devs; device_index++)
            {
                cmbDevList.Items.Add(Marshal.PtrToStringAnsi((IntPtr)EPT_AH_GetDeviceName(device_index)));
            }
            return 0;
        }

        /// <summary>
        /// Uses the list position as the device index; SelectedIndex is -1 when nothing is chosen,
        /// and that value is passed on unchanged. The steps run in order: open, select as active,
        /// register the callback, enable the buttons, then set two flags on channel 0. Each early
        /// exit shows a message box, and every path returns 0.
        /// </summary>
        public unsafe int OpenDevice()
        {
              device_index = cmbDevList.SelectedIndex;

            // A zero return means failure here. The device name and serial are fetched by index
            // for the message.
            if (EPT_AH_OpenDeviceByIndex(device_index) == 0)
            {
                String str = "Could not open device " + Marshal.PtrToStringAnsi((IntPtr)EPT_AH_GetDeviceName(device_index)) + ", " + Marshal.PtrToStringAnsi((IntPtr)EPT_AH_GetDeviceSerial(device_index));
                MessageBox.Show(str);
                return 0;
            }

            if (EPT_AH_SelectActiveDeviceByIndex(device_index) == 0)
            {
                String str = "Error selecting device: %s " + Marshal.PtrToStringAnsi((IntPtr)EPT_AH_GetLastError());
                MessageBox.Show(str);
                return 0;
            }

            // RegisterCallBack shows its own error on failure, and the remaining steps run either
            // way.
            RegisterCallBack();

            /*Set the button enables*/
            SetButtonEnables();

            // Sets both connection flags to true on channel 0 of the opened device.
            EPT_AH_SetChannelConnectionFlag(device_index, 0, AH_CS_UNRELIABLE_DROP, true);
            EPT_AH_SetChannelConnectionFlag(device_index, 0, AH_CS_UNRELIABLE_FLUSH, true);
            
            return 0;
        }
        #endregion

    }
}
