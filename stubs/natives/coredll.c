/* Stand-in for the Windows CE coredll.dll functions XFControls imports: BitBlt, AlphaBlend and
 * GradientFill draw with cairo on the HDC's context; GetDC, SelectObject, ReleaseDC, DeleteDC,
 * DeleteObject and DrawText measure text the way GDI+ draws it; SHGetFileInfo hands out a file or
 * folder icon, which DestroyIcon frees.
 * Mono loads it as libcoredll.so from the folder of XFControls.dll. */
#include <math.h>
#include <pthread.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <string.h>
#include "wince.h"

#define SRCCOPY 0x00CC0020
#define DT_WORDBREAK 0x10
#define DT_CALCRECT 0x400

/* Copies a w x h block of the source HDC to (x, y) of the destination, within its clip. */
static void blit(void *dst, int x, int y, int w, int h, void *src, int sx, int sy, int sw, int sh, double alpha, int filter)
{
	cairo_t *ct = HDC_CAIRO(dst);
	cairo_surface_t *surface = cairo_get_target(HDC_CAIRO(src));
	cairo_surface_flush(surface);
	cairo_save(ct);
	cairo_identity_matrix(ct);
	cairo_new_path(ct);
	cairo_rectangle(ct, x, y, w, h);
	cairo_clip(ct);
	cairo_translate(ct, x, y);
	cairo_scale(ct, (double)w / sw, (double)h / sh);
	cairo_set_source_surface(ct, surface, -sx, -sy);
	cairo_pattern_set_filter(cairo_get_source(ct), filter);
	if (alpha < 1) {
		cairo_set_operator(ct, CAIRO_OPERATOR_OVER);
		cairo_paint_with_alpha(ct, alpha);
	} else {
		cairo_set_operator(ct, CAIRO_OPERATOR_SOURCE);
		cairo_paint(ct);
	}
	cairo_restore(ct);
}

int BitBlt(void *dst, int x, int y, int w, int h, void *src, int sx, int sy, unsigned rop)
{
	if (!dst || !src || w <= 0 || h <= 0 || rop != SRCCOPY)
		return 0;
	blit(dst, x, y, w, h, src, sx, sy, w, h, 1, CAIRO_FILTER_NEAREST);
	return 1;
}

/* The BLENDFUNCTION arrives by value: BlendOp, BlendFlags, SourceConstantAlpha, AlphaFormat. The
 * source's own alpha always counts, as with AC_SRC_ALPHA. */
int AlphaBlend(void *dst, int x, int y, int w, int h, void *src, int sx, int sy, int sw, int sh, uint32_t blend)
{
	if (!dst || !src || w <= 0 || h <= 0 || sw <= 0 || sh <= 0)
		return 0;
	blit(dst, x, y, w, h, src, sx, sy, sw, sh, ((blend >> 16) & 0xFF) / 255.0, CAIRO_FILTER_NEAREST);
	return 1;
}

typedef struct { int32_t x, y; uint16_t red, green, blue, alpha; } TRIVERTEX;
typedef struct { uint32_t upperLeft, lowerRight; } GRADIENT_RECT;

/* Fills each rectangle with a horizontal (mode 0) or vertical (mode 1) ramp between its two
 * vertices' colours; channels are 16 bits. */
int GradientFill(void *hdc, TRIVERTEX *v, unsigned nv, GRADIENT_RECT *mesh, unsigned nmesh, unsigned mode)
{
	cairo_t *ct;
	unsigned i;
	if (!hdc || mode > 1)
		return 0;
	ct = HDC_CAIRO(hdc);
	for (i = 0; i < nmesh; i++) {
		TRIVERTEX *a, *b;
		cairo_pattern_t *p;
		if (mesh[i].upperLeft >= nv || mesh[i].lowerRight >= nv)
			return 0;
		a = &v[mesh[i].upperLeft];
		b = &v[mesh[i].lowerRight];
		p = mode ? cairo_pattern_create_linear(0, a->y, 0, b->y) : cairo_pattern_create_linear(a->x, 0, b->x, 0);
		cairo_pattern_add_color_stop_rgba(p, 0, a->red / 65280.0, a->green / 65280.0, a->blue / 65280.0, 1);
		cairo_pattern_add_color_stop_rgba(p, 1, b->red / 65280.0, b->green / 65280.0, b->blue / 65280.0, 1);
		cairo_save(ct);
		cairo_identity_matrix(ct);
		cairo_new_path(ct);
		cairo_rectangle(ct, a->x, a->y, b->x - a->x, b->y - a->y);
		cairo_clip(ct);
		cairo_set_source(ct, p);
		cairo_set_operator(ct, CAIRO_OPERATOR_SOURCE);
		cairo_paint(ct);
		cairo_restore(ct);
		cairo_pattern_destroy(p);
	}
	return 1;
}

/* GetDC(NULL) is a graphics on a 1x1 bitmap; Graphics.FromHdc makes another graphics on the same
 * bitmap, and that one reaches DrawText. The font selected last on the thread is the one used. */
#define MAX_DCS 64
static struct { GpGraphics *graphics; GpBitmap *bitmap; } dcs[MAX_DCS];
static pthread_mutex_t dcs_lock = PTHREAD_MUTEX_INITIALIZER;
static __thread GpFont *selected_font;

void *GetDC(void *hwnd)
{
	uintptr_t token;
	GpBitmap *bitmap = NULL;
	GpGraphics *graphics = NULL;
	int i;
	(void)hwnd;
	GdiplusStartup(&token, NULL, NULL);
	if (GdipCreateBitmapFromScan0(1, 1, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
		return NULL;
	GdipGetImageGraphicsContext(bitmap, &graphics);
	pthread_mutex_lock(&dcs_lock);
	for (i = 0; i < MAX_DCS && dcs[i].graphics; i++)
		;
	if (i < MAX_DCS) {
		dcs[i].graphics = graphics;
		dcs[i].bitmap = bitmap;
	}
	pthread_mutex_unlock(&dcs_lock);
	return graphics;
}

void *SelectObject(void *hdc, void *object)
{
	void *previous = selected_font;
	(void)hdc;
	selected_font = object;
	return previous;
}

/* Font.ToHfont() under Mono is the font itself, which the Font still owns: nothing to delete. */
int DeleteObject(void *object)
{
	(void)object;
	return 1;
}

int DeleteDC(void *hdc)
{
	int i;
	pthread_mutex_lock(&dcs_lock);
	for (i = 0; i < MAX_DCS; i++)
		if (dcs[i].graphics == hdc) {
			GdipDeleteGraphics(dcs[i].graphics);
			GdipDisposeImage(dcs[i].bitmap);
			dcs[i].graphics = NULL;
			break;
		}
	pthread_mutex_unlock(&dcs_lock);
	return i < MAX_DCS;
}

/* A DC from GetDC comes back through ReleaseDC; DeleteDC frees it the same way. */
int ReleaseDC(void *hwnd, void *hdc)
{
	(void)hwnd;
	return DeleteDC(hdc);
}

/* The text comes as UTF-8 (Mono's default string marshalling), nCount in UTF-16 units. */
int utf8_to_utf16(const char *in, uint16_t *out, int max)
{
	const unsigned char *s = (const unsigned char *)in;
	int n = 0;
	while (*s && n < max - 1) {
		uint32_t c = *s++;
		int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		c &= extra ? 0x3F >> extra : 0x7F;
		while (extra-- && (*s & 0xC0) == 0x80)
			c = c << 6 | (*s++ & 0x3F);
		if (c >= 0x10000 && n < max - 2) {
			out[n++] = 0xD800 | ((c - 0x10000) >> 10);
			c = 0xDC00 | (c & 0x3FF);
		}
		out[n++] = c;
	}
	out[n] = 0;
	return n;
}

/* Only measuring (DT_CALCRECT) is used: the rectangle grows to the text wrapped at its width. */
int DrawText(void *hdc, const char *text, int count, RECT *rect, unsigned format)
{
	static GpFont *fallback;
	uint16_t *wide;
	int length;
	RectF layout = { 0, 0, 0, 0 }, box = { 0, 0, 0, 0 };
	GpFont *font = selected_font;

	if (!hdc || !text || !rect)
		return 0;
	if (!font) {
		if (!fallback) {
			GpFontFamily *family;
			GdipGetGenericFontFamilySansSerif(&family);
			GdipCreateFont(family, 9, 0, 3, &fallback);
		}
		font = fallback;
	}
	wide = malloc((strlen(text) + 1) * 2 * sizeof(uint16_t));
	length = utf8_to_utf16(text, wide, (strlen(text) + 1) * 2);
	if (count >= 0 && count < length)
		length = count;
	if (format & DT_WORDBREAK)
		layout.Width = rect->right - rect->left;
	GdipMeasureString(hdc, wide, length, font, &layout, NULL, &box, NULL, NULL);
	free(wide);
	if (format & DT_CALCRECT) {
		rect->right = rect->left + (int)ceil(box.Width);
		rect->bottom = rect->top + (int)ceil(box.Height);
	}
	return (int)ceil(box.Height);
}

typedef struct {
	void *hIcon;
	int iIcon;
	uint32_t dwAttributes;
	uint16_t szDisplayName[260];
	uint16_t szTypeName[80];
} SHFILEINFO;

/* A 32 px icon: a white page or a yellow folder. The caller frees it with DestroyIcon. */
static GpBitmap *make_icon(int folder)
{
	GpBitmap *bitmap = NULL;
	GpGraphics *g = NULL;
	GpBrush *edge, *fill;
	uintptr_t token;
	GdiplusStartup(&token, NULL, NULL);
	GdipCreateBitmapFromScan0(32, 32, 0, PixelFormat32bppARGB, NULL, &bitmap);
	GdipGetImageGraphicsContext(bitmap, &g);
	GdipCreateSolidFill(0xFF808080, &edge);
	GdipCreateSolidFill(folder ? 0xFFF0C040 : 0xFFFFFFFF, &fill);
	if (folder) {
		GdipFillRectangleI(g, edge, 2, 6, 28, 22);
		GdipFillRectangleI(g, fill, 3, 9, 26, 18);
		GdipFillRectangleI(g, fill, 3, 7, 10, 2);
	} else {
		GdipFillRectangleI(g, edge, 6, 2, 20, 28);
		GdipFillRectangleI(g, fill, 7, 3, 18, 26);
	}
	GdipDeleteBrush(edge);
	GdipDeleteBrush(fill);
	GdipDeleteGraphics(g);
	return bitmap;
}

void *SHGetFileInfo(const char *path, uint32_t attributes, SHFILEINFO *info, unsigned size, unsigned flags)
{
	struct stat st;
	char *unix_path;
	int folder, i;
	(void)attributes;
	(void)size;
	(void)flags;
	if (!path || !info)
		return NULL;
	unix_path = strdup(path);
	for (i = 0; unix_path[i]; i++)
		if (unix_path[i] == '\\')
			unix_path[i] = '/';
	i = stat(unix_path, &st);
	free(unix_path);
	if (i != 0)
		return NULL;
	folder = S_ISDIR(st.st_mode);
	info->hIcon = make_icon(folder);
	info->iIcon = folder;
	info->dwAttributes = folder ? 0x10 : 0x80;
	return (void *)1;
}

int DestroyIcon(void *icon)
{
	return icon && GdipDisposeImage(icon) == 0;
}
