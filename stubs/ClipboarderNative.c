/* Stand-in for the native library Clipboarder.64.210.dll, which can't be had here.
   It keeps what ClipboarderNet210 hands it and reports it back through the script's callbacks,
   as the native part does when it persists its state. It watches no clipboard, registers no
   hotkeys, plays no sound and shows no window. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define VERSION 210
#define LOCALIZED_SIZE 0xC00

typedef void (*NewSizeProc)(int size);
typedef void (*LocalizedProc)(const char *name, uint16_t *local);
typedef void (*WriteSettingProc)(const uint16_t *var, const uint16_t *val);

typedef struct
{
    NewSizeProc newSize;
    LocalizedProc localized;
    WriteSettingProc writeSetting;
    uint16_t *gadgetPath;
    int prevVersion, useHotkeys, hotKeyModifer1, hotKey1, hotKeyModifer2, hotKey2;
    int maxContents, fixedVisibleContents;
    int useGlass, useAnimation, useNumpadHotkey, useForeground, useSound, monitoringClipboard;
    uint16_t *useSave, *soundFile, *browser;
} Native;

static uint16_t *copy16(const uint16_t *text)
{
    size_t length = 0;
    if (!text)
        return NULL;
    while (text[length])
        length++;
    uint16_t *copy = malloc((length + 1) * sizeof(uint16_t));
    memcpy(copy, text, (length + 1) * sizeof(uint16_t));
    return copy;
}

static void widen(const char *text, uint16_t *wide, size_t size)
{
    size_t i = 0;
    for (; text[i] && i < size - 1; i++)
        wide[i] = (unsigned char)text[i];
    wide[i] = 0;
}

static void writeString(Native *native, const char *name, const uint16_t *value)
{
    uint16_t var[64];
    widen(name, var, 64);
    native->writeSetting(var, value);
}

static void writeText(Native *native, const char *name, const char *value)
{
    uint16_t val[32];
    widen(value, val, 32);
    writeString(native, name, val);
}

static void writeInt(Native *native, const char *name, int value)
{
    char text[16];
    snprintf(text, sizeof text, "%d", value);
    writeText(native, name, text);
}

static void writeBool(Native *native, const char *name, int value)
{
    writeText(native, name, value ? "true" : "false");
}

void CheckVersionNative64(int version)
{
    if (version != VERSION)
        fprintf(stderr, "Version %d (.NET) differs from %d (native)\n", version, VERSION);
}

int64_t CreateNative64(NewSizeProc newSize, LocalizedProc localized, WriteSettingProc writeSetting, const uint16_t *gadgetPath)
{
    Native *native = calloc(1, sizeof(Native));
    native->newSize = newSize;
    native->localized = localized;
    native->writeSetting = writeSetting;
    native->gadgetPath = copy16(gadgetPath);
    return (int64_t)(intptr_t)native;
}

void SetSettingsNative64(int64_t pointer, int prevVersion, int useHotkeys, int hotKeyModifer1, int hotKey1, int hotKeyModifer2, int hotKey2, int maxContents, int fixedVisibleContents, int useGlass, int useAnimation, int useNumpadHotkey, int useForeground, const uint16_t *useSave, int useSound, const uint16_t *soundFile, const uint16_t *browser, int monitoringClipboard)
{
    Native *native = (Native *)(intptr_t)pointer;
    native->prevVersion = prevVersion;
    native->useHotkeys = useHotkeys;
    native->hotKeyModifer1 = hotKeyModifer1;
    native->hotKey1 = hotKey1;
    native->hotKeyModifer2 = hotKeyModifer2;
    native->hotKey2 = hotKey2;
    native->maxContents = maxContents;
    native->fixedVisibleContents = fixedVisibleContents;
    native->useGlass = useGlass;
    native->useAnimation = useAnimation;
    native->useNumpadHotkey = useNumpadHotkey;
    native->useForeground = useForeground;
    native->useSound = useSound;
    native->monitoringClipboard = monitoringClipboard;
    free(native->useSave);
    free(native->soundFile);
    free(native->browser);
    native->useSave = copy16(useSave);
    native->soundFile = copy16(soundFile);
    native->browser = copy16(browser);

    writeBool(native, "UseHotkeys", native->useHotkeys);
    writeInt(native, "HotKeyModifer1", native->hotKeyModifer1);
    writeInt(native, "HotKey1", native->hotKey1);
    writeInt(native, "HotKeyModifer2", native->hotKeyModifer2);
    writeInt(native, "HotKey2", native->hotKey2);
    writeInt(native, "MaxContents", native->maxContents);
    writeInt(native, "FixedVisibleContents", native->fixedVisibleContents);
    writeBool(native, "UseGlass", native->useGlass);
    writeBool(native, "UseAnimation", native->useAnimation);
    writeBool(native, "UseNumpadHotkey", native->useNumpadHotkey);
    writeBool(native, "UseForeground", native->useForeground);
    writeString(native, "UseSave", native->useSave);
    writeBool(native, "UseSound", native->useSound);
    writeString(native, "SoundFile", native->soundFile);
    writeString(native, "Browser", native->browser);
    writeBool(native, "MonitoringClipboard", native->monitoringClipboard);
    native->newSize(native->fixedVisibleContents);
    uint16_t title[LOCALIZED_SIZE] = { 0 };
    native->localized("Title", title);
    writeString(native, "Title", title);
}

void ReleaseNative64(int64_t pointer)
{
    Native *native = (Native *)(intptr_t)pointer;
    if (!native)
        return;
    free(native->gadgetPath);
    free(native->useSave);
    free(native->soundFile);
    free(native->browser);
    free(native);
}
