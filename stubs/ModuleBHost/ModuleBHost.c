/*
 * ModuleBHost: a stand-in for what module b (001_b) imports on Windows, for running it under Mono
 * on Linux. It replaces the C runtime (MSVCR100.dll), KERNEL32, ole32, OLEAUT32, ADVAPI32, USER32
 * and the OPC toolkit's native core (OpcCore.dll); b.dll.config maps those names to this library.
 *
 * It keeps the Windows behaviour the module rests on: UTF-16 wide strings, the C locale's case
 * rules (ASCII letters only), critical sections, interlocked counts, a registry kept in memory,
 * COM task memory, BSTRs, and the core's device items, read/write locks and wide strings. The module
 * keeps pointers in 32-bit fields, so every block handed out here lies below 2 GiB (MAP_32BIT).
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <errno.h>
#include <pthread.h>
#include <time.h>
#include <sys/mman.h>

#define EXPORT __attribute__((visibility("default")))

typedef uint16_t WCHAR;
typedef int32_t HRESULT;
typedef int32_t BOOL;

#define S_OK 0
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_DATA 13
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_MORE_DATA 234
#define ERROR_MR_MID_NOT_FOUND 317

/* A 32-bit field holding a pointer, as the module's records keep them. */
#define FIELD(base, offset) (*(uint32_t *)((char *)(base) + (offset)))
#define PTR(value) ((void *)(uintptr_t)(value))
#define LOW(pointer) ((uint32_t)(uintptr_t)(pointer))

static __thread uint32_t last_error;

static const WCHAR empty[1] = { 0 };

/* ---- Memory below 2 GiB ---------------------------------------------------------------------- */

/* Blocks are powers of two from 32 bytes, carved from 1 MiB chunks mapped with MAP_32BIT, with a
 * 16-byte header holding the size class and the size asked for. Freed blocks are kept per class.
 * A block as large as a chunk is mapped alone. */
#ifndef MAP_32BIT
#define MAP_32BIT 0
#endif
#define CHUNK (1u << 20)

static pthread_mutex_t heap_lock = PTHREAD_MUTEX_INITIALIZER;
static void *free_blocks[32];
static char *chunk_next, *chunk_end;

static void *map_low(size_t size)
{
    void *block = mmap(NULL, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, 0);
    return block == MAP_FAILED ? NULL : block;
}

static void *low_alloc(size_t size)
{
    if (size > 0x40000000)
        return NULL;
    unsigned size_class = 5;
    while (((size_t)1 << size_class) < size + 16)
        size_class++;
    size_t total = (size_t)1 << size_class;
    char *block;
    pthread_mutex_lock(&heap_lock);
    if (free_blocks[size_class] != NULL) {
        block = free_blocks[size_class];
        free_blocks[size_class] = *(void **)block;
    } else if (total >= CHUNK) {
        block = map_low(total);
    } else {
        if ((size_t)(chunk_end - chunk_next) < total) {
            chunk_next = map_low(CHUNK);
            chunk_end = chunk_next == NULL ? NULL : chunk_next + CHUNK;
        }
        block = chunk_next;
        if (block != NULL)
            chunk_next += total;
    }
    pthread_mutex_unlock(&heap_lock);
    if (block == NULL)
        return NULL;
    ((uint32_t *)block)[0] = size_class;
    ((uint32_t *)block)[1] = (uint32_t)size;
    return block + 16;
}

static void low_free(void *pointer)
{
    if (pointer == NULL)
        return;
    char *block = (char *)pointer - 16;
    unsigned size_class = ((uint32_t *)block)[0];
    if (((size_t)1 << size_class) >= CHUNK) {
        munmap(block, (size_t)1 << size_class);
        return;
    }
    pthread_mutex_lock(&heap_lock);
    *(void **)block = free_blocks[size_class];
    free_blocks[size_class] = block;
    pthread_mutex_unlock(&heap_lock);
}

static size_t low_size(void *pointer)
{
    return ((uint32_t *)((char *)pointer - 16))[1];
}

static void fill(void *target, int value, size_t count)
{
    for (size_t index = 0; index < count; index++)
        ((unsigned char *)target)[index] = (unsigned char)value;
}

static void copy(void *target, const void *source, size_t count)
{
    if ((const char *)target < (const char *)source) {
        for (size_t index = 0; index < count; index++)
            ((char *)target)[index] = ((const char *)source)[index];
    } else {
        for (size_t index = count; index > 0; index--)
            ((char *)target)[index - 1] = ((const char *)source)[index - 1];
    }
}

/* ---- C runtime (MSVCR100.dll) ---------------------------------------------------------------- */

EXPORT void *malloc(size_t size) { return low_alloc(size); }
EXPORT void free(void *block) { low_free(block); }

/* The bytes past the old size are zeroed. count * size past 32 bits fails. */
EXPORT void *_recalloc(void *block, uint32_t count, uint32_t size)
{
    uint64_t total = (uint64_t)count * size;
    if (total > 0xFFFFFFFFu)
        return NULL;
    void *result = low_alloc((size_t)total);
    if (result == NULL)
        return NULL;
    size_t old = block == NULL ? 0 : low_size(block);
    if (old > total)
        old = (size_t)total;
    copy(result, block, old);
    fill((char *)result + old, 0, (size_t)total - old);
    low_free(block);
    return result;
}

/* operator new, delete, new[] and delete[]: mapped from their decorated names by b.dll.config. */
EXPORT void *crt_new(uint32_t size) { return low_alloc(size); }
EXPORT void crt_delete(void *block) { low_free(block); }

EXPORT void *memset(void *target, int value, size_t count) { fill(target, value, count); return target; }
EXPORT void *memcpy(void *target, const void *source, size_t count) { copy(target, source, count); return target; }
EXPORT void *memmove(void *target, const void *source, size_t count) { copy(target, source, count); return target; }

EXPORT size_t strlen(const char *value)
{
    size_t length = 0;
    while (value[length] != 0)
        length++;
    return length;
}

EXPORT char *strcpy(char *target, const char *source)
{
    size_t index = 0;
    do
        target[index] = source[index];
    while (source[index++] != 0);
    return target;
}

EXPORT uint32_t wcslen(const WCHAR *value)
{
    uint32_t length = 0;
    while (value[length] != 0)
        length++;
    return length;
}

EXPORT WCHAR *wcscpy(WCHAR *target, const WCHAR *source)
{
    uint32_t index = 0;
    do
        target[index] = source[index];
    while (source[index++] != 0);
    return target;
}

/* As the C runtime: stops after the terminator and pads with zeros up to count. */
EXPORT WCHAR *wcsncpy(WCHAR *target, const WCHAR *source, uint32_t count)
{
    uint32_t index = 0;
    for (; index < count && source[index] != 0; index++)
        target[index] = source[index];
    for (; index < count; index++)
        target[index] = 0;
    return target;
}

EXPORT WCHAR *wcscat(WCHAR *target, const WCHAR *source)
{
    wcscpy(target + wcslen(target), source);
    return target;
}

EXPORT int wcscmp(const WCHAR *first, const WCHAR *second)
{
    while (*first != 0 && *first == *second) {
        first++;
        second++;
    }
    return *first == *second ? 0 : (*first < *second ? -1 : 1);
}

EXPORT int wcsncmp(const WCHAR *first, const WCHAR *second, uint32_t count)
{
    for (uint32_t index = 0; index < count; index++) {
        if (first[index] != second[index])
            return first[index] < second[index] ? -1 : 1;
        if (first[index] == 0)
            break;
    }
    return 0;
}

/* The "C" locale folds only ASCII letters. */
EXPORT uint16_t towupper(uint16_t character) { return character >= 'a' && character <= 'z' ? character - 32 : character; }
EXPORT uint16_t towlower(uint16_t character) { return character >= 'A' && character <= 'Z' ? character + 32 : character; }
EXPORT int iswlower(uint16_t character) { return character >= 'a' && character <= 'z'; }
EXPORT int iswupper(uint16_t character) { return character >= 'A' && character <= 'Z'; }

/* Space, tab to carriage return, and the Unicode spaces. */
EXPORT int iswspace(uint16_t character)
{
    return character == ' ' || (character >= 9 && character <= 13) || character == 0x85 || character == 0xA0
        || character == 0x1680 || (character >= 0x2000 && character <= 0x200A) || character == 0x2028
        || character == 0x2029 || character == 0x202F || character == 0x205F || character == 0x3000;
}

EXPORT int _wcsnicmp(const WCHAR *first, const WCHAR *second, uint32_t count)
{
    for (uint32_t index = 0; index < count; index++) {
        uint16_t left = towlower(first[index]), right = towlower(second[index]);
        if (left != right)
            return left < right ? -1 : 1;
        if (left == 0)
            break;
    }
    return 0;
}

EXPORT int _wcsicmp(const WCHAR *first, const WCHAR *second)
{
    return _wcsnicmp(first, second, 0xFFFFFFFFu);
}

EXPORT WCHAR *wcsrchr(const WCHAR *value, WCHAR character)
{
    const WCHAR *found = NULL;
    do
        if (*value == character)
            found = value;
    while (*value++ != 0);
    return (WCHAR *)found;
}

/* A target too small is emptied and ERANGE returned, as when the invalid parameter handler
 * returns. */
EXPORT int wcscpy_s(WCHAR *target, uint32_t size, const WCHAR *source)
{
    if (target == NULL || size == 0)
        return EINVAL;
    if (source == NULL) {
        target[0] = 0;
        return EINVAL;
    }
    if (wcslen(source) >= size) {
        target[0] = 0;
        return ERANGE;
    }
    wcscpy(target, source);
    return 0;
}

EXPORT int wcscat_s(WCHAR *target, uint32_t size, const WCHAR *source)
{
    if (target == NULL || size == 0)
        return EINVAL;
    uint32_t used = 0;
    while (used < size && target[used] != 0)
        used++;
    if (source == NULL || used == size) {
        target[0] = 0;
        return EINVAL;
    }
    if (used + wcslen(source) >= size) {
        target[0] = 0;
        return ERANGE;
    }
    wcscpy(target + used, source);
    return 0;
}

static uintptr_t pointer_cookie;

__attribute__((constructor)) static void start(void)
{
    struct timespec now;
    clock_gettime(CLOCK_REALTIME, &now);
    pointer_cookie = ((uintptr_t)now.tv_nsec << 8) ^ (uintptr_t)now.tv_sec ^ (uintptr_t)&now;
}

EXPORT void *EncodePointer(void *pointer) { return (void *)((uintptr_t)pointer ^ pointer_cookie); }
EXPORT void *DecodePointer(void *pointer) { return (void *)((uintptr_t)pointer ^ pointer_cookie); }
EXPORT void *_encoded_null(void) { return EncodePointer(NULL); }

/* Nothing is registered with this C runtime's own exit list, so only the streams are flushed. */
EXPORT void _cexit(void) { fflush(NULL); }

/* ---- KERNEL32 -------------------------------------------------------------------------------- */

EXPORT uint32_t GetLastError(void) { return last_error; }

EXPORT int32_t InterlockedIncrement(int32_t *addend) { return __atomic_add_fetch(addend, 1, __ATOMIC_SEQ_CST); }
EXPORT int32_t InterlockedDecrement(int32_t *addend) { return __atomic_sub_fetch(addend, 1, __ATOMIC_SEQ_CST); }

EXPORT int lstrlenW(const WCHAR *value) { return value == NULL ? 0 : (int)wcslen(value); }

/* A critical section keeps a recursive mutex, allocated here, in its first 4 bytes. */
EXPORT BOOL InitializeCriticalSectionAndSpinCount(void *section, uint32_t spin_count)
{
    (void)spin_count;
    pthread_mutex_t *mutex = low_alloc(sizeof(pthread_mutex_t));
    if (mutex == NULL) {
        last_error = ERROR_NOT_ENOUGH_MEMORY;
        return 0;
    }
    pthread_mutexattr_t attributes;
    pthread_mutexattr_init(&attributes);
    pthread_mutexattr_settype(&attributes, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(mutex, &attributes);
    pthread_mutexattr_destroy(&attributes);
    FIELD(section, 0) = LOW(mutex);
    return 1;
}

EXPORT void EnterCriticalSection(void *section) { pthread_mutex_lock(PTR(FIELD(section, 0))); }
EXPORT void LeaveCriticalSection(void *section) { pthread_mutex_unlock(PTR(FIELD(section, 0))); }

EXPORT void DeleteCriticalSection(void *section)
{
    pthread_mutex_t *mutex = PTR(FIELD(section, 0));
    if (mutex != NULL) {
        pthread_mutex_destroy(mutex);
        low_free(mutex);
        FIELD(section, 0) = 0;
    }
}

/* Code page 65001 is UTF-8. Any other is taken as Latin-1, with '?' for what it lacks. A length of
 * -1 includes the terminator. A zero target size measures. */
EXPORT int MultiByteToWideChar(uint32_t code_page, uint32_t flags, const char *source, int source_length, WCHAR *target, int target_length)
{
    (void)flags;
    if (source == NULL || source_length == 0 || target_length < 0) {
        last_error = ERROR_INVALID_PARAMETER;
        return 0;
    }
    const unsigned char *input = (const unsigned char *)source;
    size_t length = source_length < 0 ? strlen(source) + 1 : (size_t)source_length;
    int written = 0;
    for (size_t index = 0; index < length;) {
        uint32_t code = input[index++];
        if (code_page == 65001 && code >= 0x80) {
            int extra = code >= 0xF0 && code < 0xF5 ? 3 : code >= 0xE0 ? 2 : code >= 0xC2 && code < 0xE0 ? 1 : -1;
            uint32_t value = extra == 3 ? code & 7 : extra == 2 ? code & 15 : code & 31;
            for (int step = 0; extra > 0 && step < extra; step++) {
                if (index >= length || (input[index] & 0xC0) != 0x80) {
                    extra = -1;
                    break;
                }
                value = (value << 6) | (input[index++] & 0x3F);
            }
            code = extra < 0 || value > 0x10FFFF || (value >= 0xD800 && value < 0xE000) ? 0xFFFD : value;
        }
        int units = code > 0xFFFF ? 2 : 1;
        if (target_length != 0) {
            if (written + units > target_length) {
                last_error = ERROR_INSUFFICIENT_BUFFER;
                return 0;
            }
            if (units == 2) {
                target[written] = (WCHAR)(0xD800 + ((code - 0x10000) >> 10));
                target[written + 1] = (WCHAR)(0xDC00 + ((code - 0x10000) & 0x3FF));
            } else {
                target[written] = (WCHAR)code;
            }
        }
        written += units;
    }
    return written;
}

EXPORT int WideCharToMultiByte(uint32_t code_page, uint32_t flags, const WCHAR *source, int source_length, char *target, int target_length, const char *default_char, int *used_default_char)
{
    (void)flags;
    if (source == NULL || source_length == 0 || target_length < 0
        || (code_page == 65001 && (default_char != NULL || used_default_char != NULL))) {
        last_error = ERROR_INVALID_PARAMETER;
        return 0;
    }
    size_t length = source_length < 0 ? wcslen(source) + 1 : (size_t)source_length;
    int written = 0;
    for (size_t index = 0; index < length; index++) {
        uint32_t code = source[index];
        unsigned char bytes[4];
        int count;
        if (code >= 0xD800 && code < 0xDC00 && index + 1 < length && source[index + 1] >= 0xDC00 && source[index + 1] < 0xE000)
            code = 0x10000 + ((code - 0xD800) << 10) + (source[++index] - 0xDC00);
        else if (code >= 0xD800 && code < 0xE000)
            code = 0xFFFD;
        if (code_page != 65001) {
            int lacking = code > 0xFF;
            if (lacking && used_default_char != NULL)
                *used_default_char = 1;
            bytes[0] = lacking ? (default_char != NULL ? (unsigned char)*default_char : '?') : (unsigned char)code;
            count = 1;
        } else if (code < 0x80) {
            bytes[0] = (unsigned char)code;
            count = 1;
        } else if (code < 0x800) {
            bytes[0] = (unsigned char)(0xC0 | (code >> 6));
            bytes[1] = (unsigned char)(0x80 | (code & 0x3F));
            count = 2;
        } else if (code < 0x10000) {
            bytes[0] = (unsigned char)(0xE0 | (code >> 12));
            bytes[1] = (unsigned char)(0x80 | ((code >> 6) & 0x3F));
            bytes[2] = (unsigned char)(0x80 | (code & 0x3F));
            count = 3;
        } else {
            bytes[0] = (unsigned char)(0xF0 | (code >> 18));
            bytes[1] = (unsigned char)(0x80 | ((code >> 12) & 0x3F));
            bytes[2] = (unsigned char)(0x80 | ((code >> 6) & 0x3F));
            bytes[3] = (unsigned char)(0x80 | (code & 0x3F));
            count = 4;
        }
        if (target_length != 0) {
            if (written + count > target_length) {
                last_error = ERROR_INSUFFICIENT_BUFFER;
                return 0;
            }
            copy(target + written, bytes, (size_t)count);
        }
        written += count;
    }
    return written;
}

/* Structured exceptions cannot cross into Mono's managed frames. A non-continuable one ends the
 * process, as an unhandled one would. */
EXPORT void RaiseException(uint32_t code, uint32_t flags, uint32_t count, const uint32_t *arguments)
{
    (void)count;
    (void)arguments;
    fprintf(stderr, "RaiseException 0x%08X (flags %u)\n", code, flags);
    if ((flags & 1) != 0)
        abort();
}

/* This stand-in has no message tables. */
EXPORT uint32_t FormatMessageW(uint32_t flags, const void *source, uint32_t message_id, uint32_t language_id, WCHAR *buffer, uint32_t size, void *arguments)
{
    (void)flags; (void)source; (void)message_id; (void)language_id; (void)buffer; (void)size; (void)arguments;
    last_error = ERROR_MR_MID_NOT_FOUND;
    return 0;
}

/* Events, the only handles made here. */
typedef struct {
    pthread_mutex_t mutex;
    pthread_cond_t signal;
    int manual_reset;
    int signaled;
} Event;

EXPORT void *CreateEventW(void *attributes, BOOL manual_reset, BOOL initial_state, const WCHAR *name)
{
    (void)attributes;
    (void)name;
    Event *event = low_alloc(sizeof(Event));
    if (event == NULL) {
        last_error = ERROR_NOT_ENOUGH_MEMORY;
        return NULL;
    }
    pthread_mutex_init(&event->mutex, NULL);
    pthread_cond_init(&event->signal, NULL);
    event->manual_reset = manual_reset;
    event->signaled = initial_state;
    return event;
}

EXPORT BOOL SetEvent(void *handle)
{
    Event *event = handle;
    pthread_mutex_lock(&event->mutex);
    event->signaled = 1;
    pthread_cond_broadcast(&event->signal);
    pthread_mutex_unlock(&event->mutex);
    return 1;
}

/* 0 when signalled, 258 (WAIT_TIMEOUT) when the time ran out. An auto-reset event is reset by the
 * wait that sees it. */
EXPORT uint32_t WaitForSingleObject(void *handle, uint32_t milliseconds)
{
    Event *event = handle;
    struct timespec deadline;
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += milliseconds / 1000;
    deadline.tv_nsec += (long)(milliseconds % 1000) * 1000000;
    if (deadline.tv_nsec >= 1000000000) {
        deadline.tv_sec++;
        deadline.tv_nsec -= 1000000000;
    }
    int timed_out = 0;
    pthread_mutex_lock(&event->mutex);
    while (!event->signaled && !timed_out) {
        if (milliseconds == 0xFFFFFFFFu)
            pthread_cond_wait(&event->signal, &event->mutex);
        else
            timed_out = pthread_cond_timedwait(&event->signal, &event->mutex, &deadline) == ETIMEDOUT;
    }
    int result = event->signaled ? 0 : 258;
    if (event->signaled && !event->manual_reset)
        event->signaled = 0;
    pthread_mutex_unlock(&event->mutex);
    return (uint32_t)result;
}

EXPORT BOOL CloseHandle(void *handle)
{
    Event *event = handle;
    if (event == NULL) {
        last_error = ERROR_INVALID_HANDLE;
        return 0;
    }
    pthread_cond_destroy(&event->signal);
    pthread_mutex_destroy(&event->mutex);
    low_free(event);
    return 1;
}

/* No thread is made here, so no handle names one. */
EXPORT BOOL TerminateThread(void *thread, uint32_t exit_code)
{
    (void)thread;
    (void)exit_code;
    last_error = ERROR_INVALID_HANDLE;
    return 0;
}

/* ---- ole32 and OLEAUT32 ---------------------------------------------------------------------- */

EXPORT void *CoTaskMemAlloc(size_t size) { return low_alloc(size); }
EXPORT void CoTaskMemFree(void *block) { low_free(block); }

/* "{XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}": 39 characters with the terminator, 0 if they do not
 * fit. */
EXPORT int StringFromGUID2(const unsigned char *guid, WCHAR *buffer, int length)
{
    static const char digits[] = "0123456789ABCDEF";
    static const signed char order[] = { 3, 2, 1, 0, -1, 5, 4, -1, 7, 6, -1, 8, 9, -1, 10, 11, 12, 13, 14, 15 };
    if (length < 39)
        return 0;
    int position = 0;
    buffer[position++] = '{';
    for (size_t index = 0; index < sizeof(order); index++) {
        if (order[index] < 0) {
            buffer[position++] = '-';
            continue;
        }
        buffer[position++] = (WCHAR)digits[guid[order[index]] >> 4];
        buffer[position++] = (WCHAR)digits[guid[order[index]] & 15];
    }
    buffer[position++] = '}';
    buffer[position++] = 0;
    return position;
}

/* A BSTR is preceded by its length in bytes and ends with a terminator. */
EXPORT WCHAR *SysAllocStringLen(const WCHAR *value, uint32_t length)
{
    if (length > 0x3FFFFFF0u)
        return NULL;
    uint32_t *block = low_alloc(4 + ((size_t)length + 1) * 2);
    if (block == NULL)
        return NULL;
    block[0] = length * 2;
    WCHAR *text = (WCHAR *)(block + 1);
    if (value != NULL)
        copy(text, value, (size_t)length * 2);
    else
        fill(text, 0, (size_t)length * 2);
    text[length] = 0;
    return text;
}

EXPORT WCHAR *SysAllocString(const WCHAR *value) { return value == NULL ? NULL : SysAllocStringLen(value, wcslen(value)); }
EXPORT void SysFreeString(WCHAR *value) { if (value != NULL) low_free((uint32_t *)value - 1); }
EXPORT uint32_t SysStringLen(const WCHAR *value) { return value == NULL ? 0 : ((const uint32_t *)value)[-1] / 2; }

/* VARIANT: the type at 0, the value at 8. VT_BSTR (8) owns its string. */
EXPORT void VariantInit(void *variant) { fill(variant, 0, 16); }

EXPORT HRESULT VariantClear(void *variant)
{
    if (*(uint16_t *)variant == 8)
        SysFreeString(PTR(FIELD(variant, 8)));
    fill(variant, 0, 16);
    return S_OK;
}

static HRESULT variant_copy(void *target, const void *source)
{
    copy(target, source, 16);
    if (*(const uint16_t *)source == 8 && FIELD(source, 8) != 0) {
        WCHAR *value = SysAllocStringLen(PTR(FIELD(source, 8)), SysStringLen(PTR(FIELD(source, 8))));
        if (value == NULL) {
            fill(target, 0, 16);
            return E_OUTOFMEMORY;
        }
        FIELD(target, 8) = LOW(value);
    }
    return S_OK;
}

/* ---- ADVAPI32: a registry kept in memory ------------------------------------------------------ */

/* Keys are named by their root and their path in lower case. HKEY_CLASSES_ROOT, HKEY_CURRENT_USER
 * and HKEY_LOCAL_MACHINE exist with Software under the last two; there is no call to create more.
 * An open key is a handle made here; the roots are their predefined values. */
typedef struct RegValue {
    struct RegValue *next;
    WCHAR name[256];
    uint32_t type;
    uint32_t size;
    unsigned char *data;
} RegValue;

typedef struct RegKey {
    struct RegKey *next;
    uint32_t root;
    WCHAR path[512];
    RegValue *values;
} RegKey;

typedef struct {
    uint32_t magic;
    RegKey *key;
} RegHandle;

#define REG_HANDLE_MAGIC 0x4B474552u

static pthread_mutex_t registry_lock = PTHREAD_MUTEX_INITIALIZER;
static RegKey *registry;

static void lower_copy(WCHAR *target, const WCHAR *source, uint32_t size)
{
    uint32_t index = 0;
    for (; source != NULL && source[index] != 0 && index + 1 < size; index++)
        target[index] = towlower(source[index]);
    target[index] = 0;
}

static RegKey *find_key(uint32_t root, const WCHAR *path)
{
    for (RegKey *key = registry; key != NULL; key = key->next)
        if (key->root == root && wcscmp(key->path, path) == 0)
            return key;
    return NULL;
}

static RegKey *add_key(uint32_t root, const char *path)
{
    RegKey *key = low_alloc(sizeof(RegKey));
    fill(key, 0, sizeof(RegKey));
    key->root = root;
    for (size_t index = 0; path[index] != 0; index++)
        key->path[index] = (WCHAR)path[index];
    key->next = registry;
    registry = key;
    return key;
}

/* The key an HKEY stands for, or NULL. */
static RegKey *open_key(void *handle)
{
    uint32_t value = LOW(handle);
    if (registry == NULL) {
        add_key(0x80000000u, "");
        add_key(0x80000001u, "");
        add_key(0x80000001u, "software");
        add_key(0x80000002u, "");
        add_key(0x80000002u, "software");
    }
    if (value >= 0x80000000u && value <= 0x80000002u)
        return find_key(value, empty);
    RegHandle *open = handle;
    return open != NULL && open->magic == REG_HANDLE_MAGIC ? open->key : NULL;
}

EXPORT int32_t RegOpenKeyExW(void *parent, const WCHAR *sub_key, uint32_t options, uint32_t access, void **result)
{
    (void)options;
    (void)access;
    pthread_mutex_lock(&registry_lock);
    RegKey *base = open_key(parent);
    int32_t status = ERROR_INVALID_HANDLE;
    if (base != NULL) {
        WCHAR path[512];
        lower_copy(path, base->path, 512);
        if (sub_key != NULL && sub_key[0] != 0) {
            uint32_t length = wcslen(path);
            if (length != 0 && length < 511)
                path[length++] = '\\';
            lower_copy(path + length, sub_key, 512 - length);
        }
        RegKey *key = find_key(base->root, path);
        RegHandle *handle = key == NULL ? NULL : low_alloc(sizeof(RegHandle));
        status = key == NULL ? ERROR_FILE_NOT_FOUND : handle == NULL ? ERROR_NOT_ENOUGH_MEMORY : 0;
        if (handle != NULL) {
            handle->magic = REG_HANDLE_MAGIC;
            handle->key = key;
            *(uint32_t *)result = LOW(handle);
        }
    }
    pthread_mutex_unlock(&registry_lock);
    return status;
}

EXPORT int32_t RegCloseKey(void *handle)
{
    uint32_t value = LOW(handle);
    if (value >= 0x80000000u && value <= 0x80000002u)
        return 0;
    RegHandle *open = handle;
    if (open == NULL || open->magic != REG_HANDLE_MAGIC)
        return ERROR_INVALID_HANDLE;
    open->magic = 0;
    low_free(open);
    return 0;
}

static RegValue *find_value(RegKey *key, const WCHAR *name)
{
    WCHAR lower[256];
    lower_copy(lower, name, 256);
    for (RegValue *value = key->values; value != NULL; value = value->next)
        if (wcscmp(value->name, lower) == 0)
            return value;
    return NULL;
}

EXPORT int32_t RegSetValueExW(void *handle, const WCHAR *name, uint32_t reserved, uint32_t type, const unsigned char *data, uint32_t size)
{
    (void)reserved;
    pthread_mutex_lock(&registry_lock);
    RegKey *key = open_key(handle);
    int32_t status = key == NULL ? ERROR_INVALID_HANDLE : 0;
    if (key != NULL) {
        unsigned char *stored = low_alloc(size == 0 ? 1 : size);
        RegValue *value = find_value(key, name);
        if (value == NULL && stored != NULL) {
            value = low_alloc(sizeof(RegValue));
            if (value != NULL) {
                lower_copy(value->name, name, 256);
                value->data = NULL;
                value->next = key->values;
                key->values = value;
            }
        }
        if (value == NULL || stored == NULL) {
            low_free(stored);
            status = ERROR_NOT_ENOUGH_MEMORY;
        } else {
            copy(stored, data, size);
            low_free(value->data);
            value->data = stored;
            value->type = type;
            value->size = size;
        }
    }
    pthread_mutex_unlock(&registry_lock);
    return status;
}

/* With no data buffer only the type and size are given; a buffer too small gets ERROR_MORE_DATA
 * and the size needed. */
EXPORT int32_t RegQueryValueExW(void *handle, const WCHAR *name, uint32_t *reserved, uint32_t *type, unsigned char *data, uint32_t *size)
{
    (void)reserved;
    pthread_mutex_lock(&registry_lock);
    RegKey *key = open_key(handle);
    RegValue *value = key == NULL ? NULL : find_value(key, name);
    int32_t status = key == NULL ? ERROR_INVALID_HANDLE : value == NULL ? ERROR_FILE_NOT_FOUND : 0;
    if (value != NULL) {
        if (type != NULL)
            *type = value->type;
        if (data != NULL && (size == NULL || *size < value->size))
            status = size == NULL ? ERROR_INVALID_PARAMETER : ERROR_MORE_DATA;
        else if (data != NULL)
            copy(data, value->data, value->size);
        if (size != NULL)
            *size = value->size;
    }
    pthread_mutex_unlock(&registry_lock);
    return status;
}

/* ---- USER32 ---------------------------------------------------------------------------------- */

/* There is no screen: the box is written to standard error and answered with IDOK. */
EXPORT int MessageBoxW(void *window, const WCHAR *text, const WCHAR *caption, uint32_t type)
{
    (void)window;
    (void)type;
    char line[1024];
    int length = WideCharToMultiByte(65001, 0, caption != NULL ? caption : empty, -1, line, 511, NULL, NULL);
    if (length == 0)
        length = 1;
    line[length - 1] = ':';
    line[length] = ' ';
    if (text == NULL || WideCharToMultiByte(65001, 0, text, -1, line + length + 1, 1024 - length - 1, NULL, NULL) == 0)
        line[length + 1] = 0;
    fprintf(stderr, "%s\n", line);
    return 1;
}

/* ---- The OPC toolkit's native core (OpcCore.dll) --------------------------------------------- */

static WCHAR *wide_copy(const WCHAR *value)
{
    if (value == NULL)
        return NULL;
    WCHAR *result = low_alloc(((size_t)wcslen(value) + 1) * 2);
    if (result != NULL)
        wcscpy(result, value);
    return result;
}

/* A wide string keeps its text, allocated here, in its first 4 bytes. */
EXPORT void *WideStringConstruct(void *string) { FIELD(string, 0) = 0; return string; }
EXPORT WCHAR *WideStringGet(void *string) { return PTR(FIELD(string, 0)); }

EXPORT void WideStringDestruct(void *string)
{
    low_free(PTR(FIELD(string, 0)));
    FIELD(string, 0) = 0;
}

EXPORT HRESULT WideStringSetString(void *string, const WCHAR *value)
{
    WCHAR *text = wide_copy(value);
    if (value != NULL && text == NULL)
        return E_OUTOFMEMORY;
    low_free(PTR(FIELD(string, 0)));
    FIELD(string, 0) = LOW(text);
    return S_OK;
}

/* A read/write lock keeps a rwlock, allocated by RWLockInitialize, in its first 4 bytes. */
EXPORT void *RWLockConstruct(void *lock) { fill(lock, 0, 32); return lock; }

EXPORT HRESULT RWLockInitialize(void *lock)
{
    pthread_rwlock_t *rwlock = low_alloc(sizeof(pthread_rwlock_t));
    if (rwlock == NULL)
        return E_OUTOFMEMORY;
    pthread_rwlock_init(rwlock, NULL);
    FIELD(lock, 0) = LOW(rwlock);
    return S_OK;
}

EXPORT void RWLockDestruct(void *lock)
{
    pthread_rwlock_t *rwlock = PTR(FIELD(lock, 0));
    if (rwlock != NULL) {
        pthread_rwlock_destroy(rwlock);
        low_free(rwlock);
        FIELD(lock, 0) = 0;
    }
}

EXPORT void RWLockBeginReading(void *lock) { pthread_rwlock_rdlock(PTR(FIELD(lock, 0))); }
EXPORT void RWLockEndReading(void *lock) { pthread_rwlock_unlock(PTR(FIELD(lock, 0))); }
EXPORT void RWLockBeginWriting(void *lock) { pthread_rwlock_wrlock(PTR(FIELD(lock, 0))); }
EXPORT void RWLockEndWriting(void *lock) { pthread_rwlock_unlock(PTR(FIELD(lock, 0))); }

/* The server handler: the failure of its initialisation at 96, then its kind, class name and flags
 * at 100, 104 and 108, and the module's list of item properties at 148. Until it is initialised it
 * reports E_FAIL. */
EXPORT void *ServerHandlerConstruct(void *handler)
{
    fill(handler, 0, 164);
    FIELD(handler, 96) = (uint32_t)E_FAIL;
    return handler;
}

EXPORT HRESULT ServerHandlerInitialize(void *handler, int32_t kind, const WCHAR *name, uint32_t flags)
{
    HRESULT result = name == NULL || name[0] == 0 ? E_INVALIDARG : S_OK;
    WCHAR *copied = result == S_OK ? wide_copy(name) : NULL;
    if (result == S_OK && copied == NULL)
        result = E_OUTOFMEMORY;
    if (result == S_OK) {
        low_free(PTR(FIELD(handler, 104)));
        FIELD(handler, 100) = (uint32_t)kind;
        FIELD(handler, 104) = LOW(copied);
        FIELD(handler, 108) = flags;
    }
    FIELD(handler, 96) = (uint32_t)result;
    return result;
}

EXPORT void ServerHandlerDestruct(void *handler)
{
    low_free(PTR(FIELD(handler, 104)));
    low_free(PTR(FIELD(handler, 148)));
    fill(handler, 0, 164);
}

/* A device item: its ID at 4, access rights at 8, value at 12, active flag at 28, attach count at
 * 32, blob size and blob at 36 and 40, access path at 44, EU type at 48 and EU info at 52. */
EXPORT void *DeviceItemConstruct(void *item) { fill(item, 0, 152); return item; }

EXPORT HRESULT DeviceItemCreate(void *item, const WCHAR *item_id, uint32_t access_rights, const void *value, BOOL active, uint32_t blob_size, const unsigned char *blob, const WCHAR *access_path, int32_t eu_type, const void *eu_info)
{
    if (item_id == NULL || item_id[0] == 0)
        return E_INVALIDARG;
    WCHAR *id = wide_copy(item_id);
    WCHAR *path = wide_copy(access_path);
    unsigned char *blob_copy = blob_size != 0 ? low_alloc(blob_size) : NULL;
    if (id == NULL || (access_path != NULL && path == NULL) || (blob_size != 0 && blob_copy == NULL)) {
        low_free(id);
        low_free(path);
        low_free(blob_copy);
        return E_OUTOFMEMORY;
    }
    if (blob_copy != NULL)
        copy(blob_copy, blob, blob_size);
    FIELD(item, 4) = LOW(id);
    FIELD(item, 8) = access_rights;
    if (value != NULL)
        variant_copy((char *)item + 12, value);
    FIELD(item, 28) = (uint32_t)active;
    FIELD(item, 36) = blob_size;
    FIELD(item, 40) = LOW(blob_copy);
    FIELD(item, 44) = LOW(path);
    FIELD(item, 48) = (uint32_t)eu_type;
    if (eu_info != NULL)
        variant_copy((char *)item + 52, eu_info);
    return S_OK;
}

EXPORT void DeviceItemDestruct(void *item)
{
    low_free(PTR(FIELD(item, 4)));
    VariantClear((char *)item + 12);
    low_free(PTR(FIELD(item, 40)));
    low_free(PTR(FIELD(item, 44)));
    VariantClear((char *)item + 52);
    fill(item, 0, 152);
}

EXPORT HRESULT DeviceItemAttach(void *item)
{
    __atomic_add_fetch((uint32_t *)((char *)item + 32), 1, __ATOMIC_SEQ_CST);
    return S_OK;
}

/* Detaching an item nobody has attached fails. */
EXPORT HRESULT DeviceItemDetach(void *item)
{
    uint32_t *count = (uint32_t *)((char *)item + 32);
    uint32_t current = __atomic_load_n(count, __ATOMIC_SEQ_CST);
    do
        if (current == 0)
            return E_FAIL;
    while (!__atomic_compare_exchange_n(count, &current, current - 1, 0, __ATOMIC_SEQ_CST, __ATOMIC_SEQ_CST));
    return S_OK;
}

EXPORT uint32_t DeviceItemAttachCount(void *item) { return __atomic_load_n((uint32_t *)((char *)item + 32), __ATOMIC_SEQ_CST); }

/* The OPC filter syntax: * any run, ? any character, # a digit, [list] and [!list] with ranges such
 * as a-z. Without case sensitivity ASCII letters match either case. */
static int match_from(const WCHAR *value, const WCHAR *pattern, int case_sensitive)
{
    for (; *pattern != 0; pattern++, value++) {
        if (*pattern == '*') {
            for (;; value++) {
                if (match_from(value, pattern + 1, case_sensitive))
                    return 1;
                if (*value == 0)
                    return 0;
            }
        }
        if (*value == 0)
            return 0;
        if (*pattern == '?')
            continue;
        if (*pattern == '#') {
            if (*value < '0' || *value > '9')
                return 0;
            continue;
        }
        WCHAR character = case_sensitive ? *value : towlower(*value);
        if (*pattern == '[') {
            const WCHAR *list = pattern + 1;
            int negate = *list == '!';
            if (negate)
                list++;
            int found = 0;
            for (; *list != 0 && *list != ']'; list++) {
                WCHAR low = case_sensitive ? list[0] : towlower(list[0]);
                WCHAR high = low;
                if (list[1] == '-' && list[2] != 0 && list[2] != ']') {
                    high = case_sensitive ? list[2] : towlower(list[2]);
                    list += 2;
                }
                if (character >= low && character <= high)
                    found = 1;
            }
            if (*list != ']' || found == negate)
                return 0;
            pattern = list;
            continue;
        }
        if (character != (case_sensitive ? *pattern : towlower(*pattern)))
            return 0;
    }
    return *value == 0;
}

EXPORT BOOL MatchPattern(const WCHAR *value, const WCHAR *pattern, BOOL case_sensitive)
{
    if (value == NULL || pattern == NULL)
        return 0;
    return match_from(value, pattern, case_sensitive);
}
