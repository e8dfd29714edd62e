/*
 * Stand-in for the vendor's native HIDUsb.dll and the mouse it drives. Neither can be had here,
 * so this file simulates one mouse in the memory of the process that loads it, written from the
 * callers in src/ (UsbWriteReader.cs, ProtocolDataParser.cs) and not from any vendor's code.
 * HIDUsb.targets compiles it into a project's output folder as libHIDUsb.dll.so, a name that .NET
 * finds for "HIDUsb.dll" on Linux. No USB device is opened.
 *
 * Every request answers before it returns, by one call of the callback given to CS_StartUsbServer:
 * pcmd holds a one-byte reply code (for flash data followed by the start address, two bytes
 * big-endian), pdata the payload; both are valid during the call only.
 */
#include <stdint.h>
#include <string.h>

#define DEVICE_NAME "HIDUsb-StandIn-Mouse"
#define FLASH_SIZE 8192

enum
{
    REPLY_ONLINE = 0x01,
    REPLY_BATTERY = 0x02,
    REPLY_VERSION = 0x03,
    REPLY_ENCRYPTION = 0x04,
    REPLY_FLASH_DATA = 0x05,
    REPLY_ALL_FLASH_DATA = 0x06,
    REPLY_STATUS_CHANGED = 0x07
};

/* Bits of the status-changed byte, in the field order of DeviceStatusChanged. */
enum
{
    CHANGED_DPI = 1 << 0,
    CHANGED_REPORT_RATE = 1 << 1,
    CHANGED_CONFIG = 1 << 2,
    CHANGED_DPI_LED = 1 << 3,
    CHANGED_LOGO_LED = 1 << 4,
    CHANGED_LED_BAR = 1 << 5,
    CHANGED_BATTERY_LEVEL = 1 << 6
};

typedef struct
{
    uint16_t Usage;
    uint16_t UsagePage;
    uint16_t InputReportByteLength;
    uint16_t OutputReportByteLength;
    int16_t FeatureReportByteLength;
    uint16_t Reserved[17];
    uint16_t NumberCaps[10];
} HIDP_CAPS;

typedef struct
{
    int32_t Size;
    uint16_t VendorID;
    uint16_t ProductID;
    uint16_t VersionNumber;
} HIDD_ATTRIBUTES;

typedef struct
{
    uint8_t CID;
    uint8_t MID;
} DeviceCidMid;

typedef struct
{
    uint8_t level;
    uint8_t isCharging;
} BatteryStatus;

typedef struct
{
    int32_t isDPIChanged;
    int32_t isReportRateChanged;
    int32_t isConfigChanged;
    int32_t isDPILedChanged;
    int32_t isLogoLedChanged;
    int32_t isLedBarChanged;
    int32_t isBatteryLevelChanged;
} DeviceStatusChanged;

typedef void (*OnDataReceived)(const uint8_t *pcmd, int cmdLength, const uint8_t *pdata, int dataLength);

/* The simulated mouse. */
static uint8_t flash[FLASH_SIZE];
static uint8_t batteryLevel = 80;
static uint8_t batteryCharging = 0;
static uint16_t firmwareVersion = 0x0102;
static uint8_t cid = 0x21;
static uint8_t mid = 0x07;
static int pcDriverActive = 0;
static int connected = 0;
static OnDataReceived onDataReceived = 0;

/* The flash starts erased to 0xFF, as a new mouse's. */
__attribute__((constructor)) static void eraseFlash(void)
{
    memset(flash, 0xff, FLASH_SIZE);
}

/* A negative address gives a reply code with no address. */
static void reply(uint8_t code, int address, const uint8_t *data, int length)
{
    uint8_t cmd[3] = { code, (uint8_t)(address >> 8), (uint8_t)address };
    if (onDataReceived)
    {
        onDataReceived(cmd, address < 0 ? 1 : 3, data, length);
    }
}

/* What a change of the flash byte at address changes on the mouse. */
static uint8_t changedFields(int address)
{
    uint8_t changed = CHANGED_CONFIG;
    if (address <= 0x01)
        changed |= CHANGED_REPORT_RATE;
    else if (address <= 0x05 || (address >= 0x0c && address <= 0x2b))
        changed |= CHANGED_DPI;
    else if (address >= 0x2c && address <= 0x51)
        changed |= CHANGED_DPI_LED;
    else if (address >= 0xa0 && address <= 0xa8)
        changed |= CHANGED_LED_BAR;
    return changed;
}

static void storeByte(int address, uint8_t value, uint8_t *changed)
{
    if (address >= 0 && address < FLASH_SIZE && flash[address] != value)
    {
        flash[address] = value;
        *changed |= changedFields(address);
    }
}

static void reportChanged(uint8_t changed)
{
    if (pcDriverActive && changed)
    {
        reply(REPLY_STATUS_CHANGED, -1, &changed, 1);
    }
}

int UsbReader_GetDeviceAttributes(const char *deviceName, HIDP_CAPS *hidpCaps, HIDD_ATTRIBUTES *attributes)
{
    if (deviceName == 0 || strcmp(deviceName, DEVICE_NAME) != 0)
    {
        return 0;
    }
    memset(hidpCaps, 0, sizeof(HIDP_CAPS));
    hidpCaps->UsagePage = 0x01; /* generic desktop */
    hidpCaps->Usage = 0x02;     /* mouse */
    hidpCaps->InputReportByteLength = 65;
    hidpCaps->OutputReportByteLength = 65;
    attributes->Size = sizeof(HIDD_ATTRIBUTES);
    attributes->VendorID = 0x1234;
    attributes->ProductID = 0x5678;
    attributes->VersionNumber = firmwareVersion;
    return 1;
}

void CS_StartUsbServer(const char *endpoint, OnDataReceived callback)
{
    onDataReceived = callback;
    connected = endpoint != 0 && strcmp(endpoint, DEVICE_NAME) == 0;
}

void CS_UsbWriteReader_GetDeviceOnLine(void)
{
    uint8_t online = (uint8_t)connected;
    reply(REPLY_ONLINE, -1, &online, 1);
}

void CS_UsbWriteReader_GetDeviceBatteryLevel(void)
{
    uint8_t data[2] = { batteryLevel, batteryCharging };
    if (connected)
        reply(REPLY_BATTERY, -1, data, 2);
}

void CS_UsbWriteReader_GetDeviceVersion(void)
{
    uint8_t data[2] = { (uint8_t)(firmwareVersion >> 8), (uint8_t)firmwareVersion };
    if (connected)
        reply(REPLY_VERSION, -1, data, 2);
}

void CS_UsbWriteReader_GetDeviceEncryption(void)
{
    uint8_t data[2] = { cid, mid };
    if (connected)
        reply(REPLY_ENCRYPTION, -1, data, 2);
}

void CS_UsbWriteReader_SetPCDriverStatus(int isActived)
{
    if (connected)
        pcDriverActive = isActived != 0;
}

void CS_UsbWriteReader_ReadFalshData(int startAddress, int length)
{
    if (connected && startAddress >= 0 && length >= 0 && startAddress + length <= FLASH_SIZE)
        reply(REPLY_FLASH_DATA, startAddress, flash + startAddress, length);
}

void CS_UsbWriteReader_ReadAllFlashData(void)
{
    if (connected)
        reply(REPLY_ALL_FLASH_DATA, 0, flash, FLASH_SIZE);
}

void CS_UsbWriteReader_WriteFalshData(const uint8_t *data, int startAddress, int length)
{
    uint8_t changed = 0;
    if (!connected)
        return;
    for (int i = 0; i < length; i++)
        storeByte(startAddress + i, data[i], &changed);
    reportChanged(changed);
}

void CS_UsbWriteReader_WriteDiffenceFalshData(const uint8_t *newData, const uint8_t *lastData, int length)
{
    uint8_t changed = 0;
    if (!connected)
        return;
    for (int i = 0; i < length; i++)
    {
        if (newData[i] != lastData[i])
            storeByte(i, newData[i], &changed);
    }
    reportChanged(changed);
}

void CS_UsbWriteReader_SetClearSetting(void)
{
    uint8_t changed = 0;
    if (!connected)
        return;
    for (int i = 0; i < FLASH_SIZE; i++)
        storeByte(i, 0xff, &changed);
    reportChanged(changed);
}

uint8_t CS_isDeviceOnLine(const uint8_t *data)
{
    return data[0] == 1;
}

BatteryStatus CS_GetDeviceBatteryStatus(const uint8_t *data)
{
    BatteryStatus status = { data[0], data[1] };
    return status;
}

int CS_GetDeviceVersion(const uint8_t *data)
{
    return data[0] << 8 | data[1];
}

DeviceCidMid CS_GetCidMid(const uint8_t *data)
{
    DeviceCidMid cidMid = { data[0], data[1] };
    return cidMid;
}

void CS_GetDeviceStatusChanged(const uint8_t *data, DeviceStatusChanged *status)
{
    status->isDPIChanged = (data[0] & CHANGED_DPI) != 0;
    status->isReportRateChanged = (data[0] & CHANGED_REPORT_RATE) != 0;
    status->isConfigChanged = (data[0] & CHANGED_CONFIG) != 0;
    status->isDPILedChanged = (data[0] & CHANGED_DPI_LED) != 0;
    status->isLogoLedChanged = (data[0] & CHANGED_LOGO_LED) != 0;
    status->isLedBarChanged = (data[0] & CHANGED_LED_BAR) != 0;
    status->isBatteryLevelChanged = (data[0] & CHANGED_BATTERY_LEVEL) != 0;
}
