/* Stand-in for the Windows CE device (coredll, the imaging COM factory): the declarations the
 * stand-ins use from libgdiplus and cairo, written out because no -dev headers are installed.
 *
 * An HDC handed out by Graphics.GetHdc() under Mono is libgdiplus's GpGraphics, whose second
 * field is its cairo context; the stand-ins draw through that context. */
#ifndef WINCE_H
#define WINCE_H

#include <stdint.h>

typedef struct _cairo cairo_t;
typedef struct _cairo_surface cairo_surface_t;
typedef struct _cairo_pattern cairo_pattern_t;

cairo_t *cairo_create(cairo_surface_t *target);
void cairo_destroy(cairo_t *cr);
void cairo_save(cairo_t *cr);
void cairo_restore(cairo_t *cr);
void cairo_identity_matrix(cairo_t *cr);
void cairo_translate(cairo_t *cr, double tx, double ty);
void cairo_scale(cairo_t *cr, double sx, double sy);
void cairo_rectangle(cairo_t *cr, double x, double y, double w, double h);
void cairo_clip(cairo_t *cr);
void cairo_new_path(cairo_t *cr);
void cairo_set_operator(cairo_t *cr, int op);
void cairo_set_source(cairo_t *cr, cairo_pattern_t *source);
void cairo_set_source_surface(cairo_t *cr, cairo_surface_t *surface, double x, double y);
cairo_pattern_t *cairo_get_source(cairo_t *cr);
void cairo_paint(cairo_t *cr);
void cairo_paint_with_alpha(cairo_t *cr, double alpha);
cairo_surface_t *cairo_get_target(cairo_t *cr);
void cairo_pattern_set_filter(cairo_pattern_t *pattern, int filter);
void cairo_pattern_set_extend(cairo_pattern_t *pattern, int extend);
cairo_pattern_t *cairo_pattern_create_linear(double x0, double y0, double x1, double y1);
void cairo_pattern_add_color_stop_rgba(cairo_pattern_t *p, double offset, double r, double g, double b, double a);
void cairo_pattern_destroy(cairo_pattern_t *pattern);
void cairo_surface_flush(cairo_surface_t *surface);
void cairo_surface_mark_dirty(cairo_surface_t *surface);
void cairo_surface_destroy(cairo_surface_t *surface);
cairo_surface_t *cairo_image_surface_create(int format, int width, int height);
unsigned char *cairo_image_surface_get_data(cairo_surface_t *surface);
int cairo_image_surface_get_stride(cairo_surface_t *surface);

#define CAIRO_FORMAT_ARGB32 0
#define CAIRO_OPERATOR_SOURCE 1
#define CAIRO_OPERATOR_OVER 2
#define CAIRO_FILTER_GOOD 1
#define CAIRO_FILTER_NEAREST 3
#define CAIRO_EXTEND_PAD 3

/* libgdiplus */
typedef void GpGraphics, GpImage, GpBitmap, GpFont, GpFontFamily, GpBrush;
typedef struct { float X, Y, Width, Height; } RectF;
typedef struct { int X, Y, Width, Height; } GpRect;
typedef struct { unsigned Width, Height; int Stride; int PixelFormat; void *Scan0; uintptr_t Reserved; } BitmapData;

int GdiplusStartup(uintptr_t *token, const void *input, void *output);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, GpBitmap **bitmap);
int GdipGetImageGraphicsContext(GpImage *image, GpGraphics **graphics);
int GdipDeleteGraphics(GpGraphics *graphics);
int GdipDisposeImage(GpImage *image);
int GdipGetImageWidth(GpImage *image, unsigned *width);
int GdipGetImageHeight(GpImage *image, unsigned *height);
int GdipGetImageHorizontalResolution(GpImage *image, float *resolution);
int GdipGetImageVerticalResolution(GpImage *image, float *resolution);
int GdipBitmapLockBits(GpBitmap *bitmap, const GpRect *rect, unsigned flags, int format, BitmapData *data);
int GdipBitmapUnlockBits(GpBitmap *bitmap, BitmapData *data);
int GdipLoadImageFromDelegate_linux(int (*getHeader)(unsigned char *, int), int (*getBytes)(unsigned char *, int, int),
	int (*putBytes)(unsigned char *, int), long (*seek)(int, int), void (*close)(void), long (*size)(void), GpImage **image);
int GdipMeasureString(GpGraphics *graphics, const uint16_t *text, int length, const GpFont *font, const RectF *layout,
	const void *format, RectF *box, int *codepoints, int *lines);
int GdipGetGenericFontFamilySansSerif(GpFontFamily **family);
int GdipCreateFont(const GpFontFamily *family, float size, int style, int unit, GpFont **font);
int GdipCreateSolidFill(uint32_t argb, GpBrush **brush);
int GdipDeleteBrush(GpBrush *brush);
int GdipFillRectangleI(GpGraphics *graphics, GpBrush *brush, int x, int y, int width, int height);

#define PixelFormat32bppARGB 0x26200A
#define PixelFormat32bppPARGB 0xE200B

/* The head of libgdiplus's GpGraphics: the backend, then the cairo context. */
#define HDC_CAIRO(hdc) (((struct { int backend; cairo_t *ct; } *)(hdc))->ct)

typedef struct { int32_t left, top, right, bottom; } RECT;

int utf8_to_utf16(const char *in, uint16_t *out, int max);

#endif
