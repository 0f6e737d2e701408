/* ActiveHost32 stand-in: a plain replacement for EPT's native ActiveHost library
 * (ActiveHost32.dll), which drives EPT FPGA boards. No board is here, so this one
 * plays them; it is not the maker's library and holds only the calls PrinoLio makes.
 *  - the boards: named in the environment variable ACTIVEHOST_BOARDS (comma-separated,
 *    e.g. "Alpha,Beta"); unset, there is one board;
 *  - an SPI bus with its out line looped back to its in line: while a board is open and
 *    a read callback is registered, each byte sent comes back through the callback as a
 *    transfer from the board, and each trigger sent comes back as a trigger;
 *  - a trace: one line on standard output for each call that reaches the board.
 * Build: gcc -shared -fPIC -o stubs/libActiveHost32.so stubs/ActiveHost32.c
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_BOARDS 16
#define NAME_SIZE 64
/* the command of a message from the board sits in bits 3-5 of the callback's command byte */
#define TRIGGER_OUT_COMMAND (1 << 3)
#define TRANSFER_OUT_COMMAND (2 << 3)

typedef void (*read_callback)(int device_id, int device_channel, unsigned char command,
                              unsigned char payload, unsigned char *data, unsigned char data_size);

static char board_names[MAX_BOARDS][NAME_SIZE];
static char board_serial[NAME_SIZE];
static int board_open[MAX_BOARDS];
static int board_count;
static int active_board = -1;
static read_callback callback;
static char last_error[NAME_SIZE];

/* Prints one trace line, with the reason when the call failed, and gives back done. */
static int trace(int done, const char *format, ...)
{
    va_list args;
    va_start(args, format);
    vprintf(format, args);
    va_end(args);
    if (done)
        printf("\n");
    else
        printf(" failed: %s\n", last_error);
    fflush(stdout);
    return done;
}

static int board_there(int device_index)
{
    if (device_index >= 0 && device_index < board_count)
        return 1;
    snprintf(last_error, sizeof last_error, "no board at index %d", device_index);
    return 0;
}

static int active_board_open(void)
{
    if (active_board >= 0 && board_open[active_board])
        return 1;
    snprintf(last_error, sizeof last_error, "no board is open");
    return 0;
}

int EPT_AH_Open(void *display_function, void *progress_bar_range_function, void *progress_bar_value_function)
{
    const char *setting = getenv("ACTIVEHOST_BOARDS");
    char list[MAX_BOARDS * NAME_SIZE];
    char *name;

    snprintf(list, sizeof list, "%s", setting ? setting : "EPT board");
    board_count = 0;
    active_board = -1;
    callback = NULL;
    memset(board_open, 0, sizeof board_open);
    for (name = strtok(list, ","); name && board_count < MAX_BOARDS; name = strtok(NULL, ","))
        snprintf(board_names[board_count++], NAME_SIZE, "%s", name);
    return 0;
}

int EPT_AH_QueryDevices(void)
{
    return board_count;
}

char *EPT_AH_GetDeviceName(int device_index)
{
    return board_there(device_index) ? board_names[device_index] : NULL;
}

char *EPT_AH_GetDeviceSerial(int device_index)
{
    if (!board_there(device_index))
        return NULL;
    snprintf(board_serial, sizeof board_serial, "SN%04d", device_index + 1);
    return board_serial;
}

char *EPT_AH_GetLastError(void)
{
    return last_error;
}

int EPT_AH_OpenDeviceByIndex(int device_index)
{
    int done = board_there(device_index);
    if (done)
        board_open[device_index] = 1;
    return trace(done, "EPT_AH_OpenDeviceByIndex %d", device_index);
}

int EPT_AH_CloseDeviceByIndex(int device_index)
{
    int done = board_there(device_index);
    if (done)
        board_open[device_index] = 0;
    return trace(done, "EPT_AH_CloseDeviceByIndex %d", device_index);
}

int EPT_AH_SelectActiveDeviceByIndex(int device_index)
{
    if (!board_there(device_index))
        return 0;
    active_board = device_index;
    return 1;
}

int EPT_AH_RegisterReadCallback(read_callback read_function)
{
    if (!read_function)
    {
        snprintf(last_error, sizeof last_error, "no read callback given");
        return 0;
    }
    callback = read_function;
    return 1;
}

int EPT_AH_SetChannelConnectionFlag(int device_index, int channel_index, unsigned int flag, int value)
{
    return trace(board_there(device_index), "EPT_AH_SetChannelConnectionFlag device %d channel %d flag %u value %d",
                 device_index, channel_index, flag, value);
}

int EPT_AH_SendByte(int device_channel, unsigned char data_byte)
{
    if (!trace(active_board_open(), "EPT_AH_SendByte channel %d byte 0x%02x", device_channel, data_byte))
        return 0;
    if (callback)
        callback(active_board, device_channel, TRANSFER_OUT_COMMAND, 0, &data_byte, 1);
    return 1;
}

int EPT_AH_SendTrigger(unsigned char trigger_value)
{
    if (!trace(active_board_open(), "EPT_AH_SendTrigger 0x%02x", trigger_value))
        return 0;
    if (callback)
        callback(active_board, 0, TRIGGER_OUT_COMMAND, trigger_value, &trigger_value, 0);
    return 1;
}

int EPT_AH_SendTransferControlByte(unsigned char address_to_device, unsigned char payload)
{
    return trace(active_board_open(), "EPT_AH_SendTransferControlByte address 0x%02x payload 0x%02x",
                 address_to_device, payload);
}
