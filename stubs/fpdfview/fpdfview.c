/* Stand-in for fpdfview.dll, the commercial PDF renderer that SyriNia's LorromexFoxitRenderer calls.
 * It exports the functions that the C# DllImports call, with their C# signatures, and hands the work
 * on to PDFium (libpdfium.so from the NuGet package bblanchon.PDFium.Linux, beside this library).
 * PDFium exports the same names with other signatures, so it is opened with dlopen, not linked.
 * Documents, pages and bitmaps travel through C# as int: they are small ints from a table. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <sys/mman.h>

#define SLOTS 1024

static struct { void *object; void *pixels; size_t size; } slots[SLOTS];

static void *pdfium;
static void (*InitLibrary)(void);
static void *(*LoadMemDocument)(const void *, int, const char *);
static unsigned long (*GetLastError)(void);
static void *(*LoadPage)(void *, int);
static int (*GetPageCount)(void *);
static double (*GetPageWidth)(void *);
static double (*GetPageHeight)(void *);
static void *(*BitmapCreateEx)(int, int, int, void *, int);
static void (*RenderPageBitmap)(void *, void *, int, int, int, int, int, int);
static int (*BitmapFillRect)(void *, int, int, int, int, unsigned long);
static int (*BitmapGetWidth)(void *);
static int (*BitmapGetHeight)(void *);
static void (*BitmapDestroy)(void *);
static void (*ClosePage)(void *);
static void (*CloseDocument)(void *);

static int load_pdfium(void)
{
    if (pdfium)
        return 1;
    pdfium = dlopen("libpdfium.so", RTLD_NOW | RTLD_LOCAL);
    if (!pdfium)
        return 0;
    InitLibrary = dlsym(pdfium, "FPDF_InitLibrary");
    LoadMemDocument = dlsym(pdfium, "FPDF_LoadMemDocument");
    GetLastError = dlsym(pdfium, "FPDF_GetLastError");
    LoadPage = dlsym(pdfium, "FPDF_LoadPage");
    GetPageCount = dlsym(pdfium, "FPDF_GetPageCount");
    GetPageWidth = dlsym(pdfium, "FPDF_GetPageWidth");
    GetPageHeight = dlsym(pdfium, "FPDF_GetPageHeight");
    BitmapCreateEx = dlsym(pdfium, "FPDFBitmap_CreateEx");
    RenderPageBitmap = dlsym(pdfium, "FPDF_RenderPageBitmap");
    BitmapFillRect = dlsym(pdfium, "FPDFBitmap_FillRect");
    BitmapGetWidth = dlsym(pdfium, "FPDFBitmap_GetWidth");
    BitmapGetHeight = dlsym(pdfium, "FPDFBitmap_GetHeight");
    BitmapDestroy = dlsym(pdfium, "FPDFBitmap_Destroy");
    ClosePage = dlsym(pdfium, "FPDF_ClosePage");
    CloseDocument = dlsym(pdfium, "FPDF_CloseDocument");
    InitLibrary();
    return 1;
}

/* Stores an object and returns its handle, 0 when there is none. */
static int put(void *object)
{
    int i;
    if (!object)
        return 0;
    for (i = 0; i < SLOTS; i++)
        if (!slots[i].object)
        {
            slots[i].object = object;
            return i + 1;
        }
    return 0;
}

static void *get(intptr_t handle)
{
    return handle > 0 && handle <= SLOTS ? slots[handle - 1].object : 0;
}

/* The renderer's licence call: this stand-in unlocks nothing and records nothing. */
void FPDF_UnlockDLL(const char *license_id, const char *unlock_code)
{
}

int FPDF_LoadMemDocument(const void *data_buf, int size, const char *password)
{
    return load_pdfium() ? put(LoadMemDocument(data_buf, size, password)) : 0;
}

int FPDF_GetLastError(void)
{
    return load_pdfium() ? (int)GetLastError() : 1;
}

int FPDF_LoadPage(int document, int page_index)
{
    return get(document) ? put(LoadPage(get(document), page_index)) : 0;
}

int FPDF_GetPageCount(intptr_t document)
{
    return get(document) ? GetPageCount(get(document)) : 0;
}

double FPDF_GetPageWidth(intptr_t page)
{
    return get(page) ? GetPageWidth(get(page)) : 0;
}

double FPDF_GetPageHeight(intptr_t page)
{
    return get(page) ? GetPageHeight(get(page)) : 0;
}

/* The pixels lie below 2 GiB, as FPDFBitmap_GetBuffer hands their address to C# as an int. */
int FPDFBitmap_Create(int width, int height, int alpha)
{
    size_t size = (size_t)width * height * 4;
    int handle;
    void *pixels;
#ifdef MAP_32BIT
    pixels = mmap(0, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, 0);
#else
    pixels = mmap((void *)0x10000000, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
#endif
    if (pixels == MAP_FAILED)
        return 0;
    if ((uintptr_t)pixels + size > 0x80000000u || !load_pdfium()
        || !(handle = put(BitmapCreateEx(width, height, alpha ? 4 : 3, pixels, width * 4))))
    {
        munmap(pixels, size);
        return 0;
    }
    slots[handle - 1].pixels = pixels;
    slots[handle - 1].size = size;
    return handle;
}

void FPDF_RenderPageBitmap(int bitmap, int page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags)
{
    if (get(bitmap) && get(page))
        RenderPageBitmap(get(bitmap), get(page), start_x, start_y, size_x, size_y, rotate, flags);
}

void FPDFBitmap_FillRect(int bitmap, int left, int top, int width, int height, int red, int green, int blue, int alpha)
{
    if (get(bitmap))
        BitmapFillRect(get(bitmap), left, top, width, height,
            (unsigned long)(alpha & 255) << 24 | (red & 255) << 16 | (green & 255) << 8 | (blue & 255));
}

int FPDFBitmap_GetBuffer(int bitmap)
{
    return get(bitmap) ? (int)(intptr_t)slots[bitmap - 1].pixels : 0;
}

int FPDFBitmap_GetWidth(int bitmap)
{
    return get(bitmap) ? BitmapGetWidth(get(bitmap)) : 0;
}

int FPDFBitmap_GetHeight(int bitmap)
{
    return get(bitmap) ? BitmapGetHeight(get(bitmap)) : 0;
}

void FPDFBitmap_Destroy(int bitmap)
{
    if (!get(bitmap))
        return;
    BitmapDestroy(get(bitmap));
    munmap(slots[bitmap - 1].pixels, slots[bitmap - 1].size);
    slots[bitmap - 1].object = slots[bitmap - 1].pixels = 0;
}

void FPDF_ClosePage(int page)
{
    if (!get(page))
        return;
    ClosePage(get(page));
    slots[page - 1].object = 0;
}

void FPDF_CloseDocument(int document)
{
    if (!get(document))
        return;
    CloseDocument(get(document));
    slots[document - 1].object = 0;
}
