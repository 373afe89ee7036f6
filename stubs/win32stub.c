/*
 * Stand-in under Mono for the user32 and gdi32 entries that SmartListView and SortedListView
 * call. VaultClientUILib.dll.config maps those DLLs here where the OS is not Windows; Windows
 * uses the real DLLs. SendMessage keeps each list view's column order, hands out a header handle
 * and accepts the header messages; DeleteObject releases what Mono's Bitmap.GetHbitmap handed out.
 */
#include <stdint.h>
#include <string.h>
#include <dlfcn.h>

#define LVM_GETHEADER 0x101f
#define LVM_SETCOLUMNORDERARRAY 0x103a
#define LVM_GETCOLUMNORDERARRAY 0x103b
#define HDM_FIRST 0x1200
#define HDM_LAST 0x12ff

#define MAX_VIEWS 256
#define MAX_COLUMNS 64

/* the column order last set on each list view */
static struct
{
	void *hwnd;
	int count;
	int order[MAX_COLUMNS];
} _views[MAX_VIEWS];
static int _viewCount;
static int _nextReused;

static int FindView(void *hwnd)
{
	int i;
	for (i = 0; i < _viewCount; i++)
	{
		if (_views[i].hwnd == hwnd)
			return i;
	}
	return -1;
}

intptr_t SendMessage(void *hwnd, int msg, intptr_t wParam, void *lParam)
{
	int count = (int)wParam;
	int *orders = (int *)lParam;
	int view, i;

	switch (msg)
	{
		case LVM_SETCOLUMNORDERARRAY:
			if (count < 0 || count > MAX_COLUMNS || orders == NULL)
				return 0;
			view = FindView(hwnd);
			if (view < 0)
			{
				/* once the table is full, the oldest entries are reused in turn */
				view = (_viewCount < MAX_VIEWS) ? _viewCount++ : _nextReused++ % MAX_VIEWS;
				_views[view].hwnd = hwnd;
			}
			_views[view].count = count;
			memcpy(_views[view].order, orders, count * sizeof(int));
			return 1;

		case LVM_GETCOLUMNORDERARRAY:
			if (count < 0 || orders == NULL)
				return 0;
			view = FindView(hwnd);
			/* columns with no order set keep their natural place */
			for (i = 0; i < count; i++)
				orders[i] = (view >= 0 && i < _views[view].count) ? _views[view].order[i] : i;
			return 1;

		case LVM_GETHEADER:
			return (intptr_t)hwnd;
	}
	return (msg >= HDM_FIRST && msg <= HDM_LAST) ? 1 : 0;
}

int DeleteObject(void *handle)
{
	/* Mono's GetHbitmap hands out a libgdiplus image */
	static int (*disposeImage)(void *);
	if (disposeImage == NULL)
	{
		void *gdiplus = dlopen("libgdiplus.so.0", RTLD_LAZY);
		if (gdiplus != NULL)
			disposeImage = (int (*)(void *))dlsym(gdiplus, "GdipDisposeImage");
	}
	return handle != NULL && disposeImage != NULL && disposeImage(handle) == 0;
}
