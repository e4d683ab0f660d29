/* Stand-in for the Windows CE imaging COM factory (CLSID 327ABDA8-072B-11D3-9D7B-0000F81EF32E),
 * reached through ole32's CoCreateInstance. It decodes PNG, JPEG, GIF and BMP with libgdiplus and
 * draws the picture with cairo on an HDC. Mono's CoCreateInstance comes from mscorlib, so the
 * library is found through LD_LIBRARY_PATH. The methods are called with Mono's trailing retval
 * pointer, which they leave alone. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "wince.h"

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define FILE_NOT_FOUND ((HRESULT)0x80070002)
#define CLASS_NOT_REGISTERED ((HRESULT)0x80040154)

static const GUID CLSID_ImagingFactory = { 0x327ABDA8, 0x072B, 0x11D3, { 0x9D, 0x7B, 0x00, 0x00, 0xF8, 0x1E, 0xF3, 0x2E } };
static const GUID IID_IImagingFactory = { 0x327ABDA7, 0x072B, 0x11D3, { 0x9D, 0x7B, 0x00, 0x00, 0xF8, 0x1E, 0xF3, 0x2E } };
static const GUID IID_IImage = { 0x327ABDA9, 0x072B, 0x11D3, { 0x9D, 0x7B, 0x00, 0x00, 0xF8, 0x1E, 0xF3, 0x2E } };
static const GUID IID_IUnknown = { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

typedef struct Image {
	void **vtbl;
	volatile int refs;
	cairo_surface_t *surface;
	int width, height;
	double dpi_x, dpi_y;
} Image;

static void *image_vtbl[];

static HRESULT image_query(Image *self, const GUID *iid, void **out)
{
	if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_IImage, sizeof(GUID))) {
		*out = NULL;
		return E_NOINTERFACE;
	}
	__sync_add_and_fetch(&self->refs, 1);
	*out = self;
	return S_OK;
}

static uint32_t image_add_ref(Image *self)
{
	return __sync_add_and_fetch(&self->refs, 1);
}

static uint32_t image_release(Image *self)
{
	int refs = __sync_sub_and_fetch(&self->refs, 1);
	if (refs == 0) {
		cairo_surface_destroy(self->surface);
		free(self);
	}
	return refs;
}

/* The size in hundredths of a millimetre. */
static HRESULT image_get_physical_dimension(Image *self, int32_t *size)
{
	size[0] = (int32_t)(self->width * 2540 / self->dpi_x);
	size[1] = (int32_t)(self->height * 2540 / self->dpi_y);
	return S_OK;
}

typedef struct { GUID format; int pixel_format; uint32_t width, height, tile_width, tile_height; double xdpi, ydpi; uint32_t flags; } ImageInfo;

static HRESULT image_get_info(Image *self, ImageInfo *info)
{
	memset(info, 0, sizeof *info);
	info->pixel_format = PixelFormat32bppPARGB;
	info->width = info->tile_width = self->width;
	info->height = info->tile_height = self->height;
	info->xdpi = self->dpi_x;
	info->ydpi = self->dpi_y;
	return S_OK;
}

static HRESULT image_set_flags(Image *self, uint32_t flags)
{
	(void)self;
	(void)flags;
	return S_OK;
}

/* dst is a RECT (left, top, right, bottom); src, when given, is in hundredths of a millimetre. */
static HRESULT image_draw(Image *self, void *hdc, RECT *dst, RECT *src)
{
	double sx = 0, sy = 0, sw = self->width, sh = self->height;
	cairo_t *ct;
	if (!hdc || !dst || dst->right <= dst->left || dst->bottom <= dst->top)
		return E_INVALIDARG;
	if (src) {
		sx = src->left * self->dpi_x / 2540;
		sy = src->top * self->dpi_y / 2540;
		sw = (src->right - src->left) * self->dpi_x / 2540;
		sh = (src->bottom - src->top) * self->dpi_y / 2540;
		if (sw <= 0 || sh <= 0)
			return E_INVALIDARG;
	}
	ct = HDC_CAIRO(hdc);
	cairo_save(ct);
	cairo_identity_matrix(ct);
	cairo_new_path(ct);
	cairo_rectangle(ct, dst->left, dst->top, dst->right - dst->left, dst->bottom - dst->top);
	cairo_clip(ct);
	cairo_translate(ct, dst->left, dst->top);
	cairo_scale(ct, (dst->right - dst->left) / sw, (dst->bottom - dst->top) / sh);
	cairo_set_source_surface(ct, self->surface, -sx, -sy);
	cairo_pattern_set_filter(cairo_get_source(ct), CAIRO_FILTER_GOOD);
	cairo_pattern_set_extend(cairo_get_source(ct), CAIRO_EXTEND_PAD);
	cairo_set_operator(ct, CAIRO_OPERATOR_OVER);
	cairo_paint(ct);
	cairo_restore(ct);
	return S_OK;
}

static HRESULT not_implemented(void *self)
{
	(void)self;
	return E_NOTIMPL;
}

static Image *new_image(int width, int height, double dpi_x, double dpi_y)
{
	Image *image = calloc(1, sizeof *image);
	image->vtbl = image_vtbl;
	image->refs = 1;
	image->width = width;
	image->height = height;
	image->dpi_x = dpi_x > 0 ? dpi_x : 96;
	image->dpi_y = dpi_y > 0 ? dpi_y : 96;
	image->surface = cairo_image_surface_create(CAIRO_FORMAT_ARGB32, width, height);
	return image;
}

static HRESULT image_get_thumbnail(Image *self, uint32_t width, uint32_t height, Image **out)
{
	Image *thumb;
	cairo_t *ct;
	if (width == 0 || height == 0)
		return E_INVALIDARG;
	thumb = new_image(width, height, self->dpi_x, self->dpi_y);
	ct = cairo_create(thumb->surface);
	cairo_scale(ct, (double)width / self->width, (double)height / self->height);
	cairo_set_source_surface(ct, self->surface, 0, 0);
	cairo_pattern_set_filter(cairo_get_source(ct), CAIRO_FILTER_GOOD);
	cairo_paint(ct);
	cairo_destroy(ct);
	*out = thumb;
	return S_OK;
}

static void *image_vtbl[] = {
	image_query, image_add_ref, image_release, image_get_physical_dimension, image_get_info,
	image_set_flags, image_draw, not_implemented, image_get_thumbnail
};

/* libgdiplus reads the encoded picture through these callbacks, here over a memory buffer. */
static __thread const unsigned char *stream_data;
static __thread long stream_size, stream_pos;

static int stream_get_header(unsigned char *buf, int size)
{
	int n = size < stream_size ? size : (int)stream_size;
	memcpy(buf, stream_data, n);
	return n;
}

static int stream_get_bytes(unsigned char *buf, int size, int peek)
{
	long n = stream_size - stream_pos;
	if (n > size)
		n = size;
	if (n < 0)
		n = 0;
	memcpy(buf, stream_data + stream_pos, n);
	if (!peek)
		stream_pos += n;
	return (int)n;
}

static int stream_put_bytes(unsigned char *buf, int size)
{
	(void)buf;
	(void)size;
	return 0;
}

static long stream_seek(int offset, int whence)
{
	long pos = whence == 0 ? offset : whence == 1 ? stream_pos + offset : stream_size + offset;
	if (pos >= 0 && pos <= stream_size)
		stream_pos = pos;
	return stream_pos;
}

static void stream_close(void)
{
}

static long stream_length(void)
{
	return stream_size;
}

/* Decodes the bytes at once (the caller's buffer lives only for the call) into premultiplied
 * ARGB, the layout of both GDI+'s PARGB and cairo's ARGB32. */
static HRESULT decode(const unsigned char *data, long size, Image **out)
{
	GpImage *gp = NULL;
	BitmapData *locked;
	unsigned width, height, y;
	float dpi_x = 96, dpi_y = 96;
	GpRect rect;
	uintptr_t token;
	Image *image;
	unsigned char *pixels;

	GdiplusStartup(&token, NULL, NULL);
	stream_data = data;
	stream_size = size;
	stream_pos = 0;
	if (size <= 0 || GdipLoadImageFromDelegate_linux(stream_get_header, stream_get_bytes, stream_put_bytes,
			stream_seek, stream_close, stream_length, &gp) != 0 || !gp)
		return E_FAIL;
	GdipGetImageWidth(gp, &width);
	GdipGetImageHeight(gp, &height);
	GdipGetImageHorizontalResolution(gp, &dpi_x);
	GdipGetImageVerticalResolution(gp, &dpi_y);
	rect.X = rect.Y = 0;
	rect.Width = width;
	rect.Height = height;
	/* libgdiplus writes its larger internal BitmapData into the one given. */
	locked = calloc(1, 256);
	if (GdipBitmapLockBits(gp, &rect, 1, PixelFormat32bppPARGB, locked) != 0) {
		free(locked);
		GdipDisposeImage(gp);
		return E_FAIL;
	}
	image = new_image(width, height, dpi_x, dpi_y);
	cairo_surface_flush(image->surface);
	pixels = cairo_image_surface_get_data(image->surface);
	for (y = 0; y < height; y++)
		memcpy(pixels + y * cairo_image_surface_get_stride(image->surface),
			(unsigned char *)locked->Scan0 + y * locked->Stride, width * 4);
	cairo_surface_mark_dirty(image->surface);
	GdipBitmapUnlockBits(gp, locked);
	free(locked);
	GdipDisposeImage(gp);
	*out = image;
	return S_OK;
}

typedef struct { void **vtbl; } Factory;
static void *factory_vtbl[];
static Factory factory = { factory_vtbl };

static HRESULT factory_query(Factory *self, const GUID *iid, void **out)
{
	if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_IImagingFactory, sizeof(GUID))) {
		*out = NULL;
		return E_NOINTERFACE;
	}
	*out = self;
	return S_OK;
}

/* The factory is static, so its count never matters. */
static uint32_t factory_add_ref(Factory *self)
{
	(void)self;
	return 1;
}

static HRESULT factory_from_file(Factory *self, const uint16_t *filename, Image **out)
{
	char path[4096];
	int i = 0;
	FILE *f;
	long size;
	unsigned char *data;
	HRESULT hr;
	(void)self;
	/* UTF-16 to UTF-8, with the device's backslashes as slashes. */
	for (; *filename && i < (int)sizeof path - 4; filename++) {
		uint32_t c = *filename;
		if (c >= 0xD800 && c < 0xDC00 && filename[1] >= 0xDC00 && filename[1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*++filename - 0xDC00);
		if (c == '\\')
			c = '/';
		if (c < 0x80)
			path[i++] = c;
		else if (c < 0x800) {
			path[i++] = 0xC0 | c >> 6;
			path[i++] = 0x80 | (c & 0x3F);
		} else if (c < 0x10000) {
			path[i++] = 0xE0 | c >> 12;
			path[i++] = 0x80 | (c >> 6 & 0x3F);
			path[i++] = 0x80 | (c & 0x3F);
		} else {
			path[i++] = 0xF0 | c >> 18;
			path[i++] = 0x80 | (c >> 12 & 0x3F);
			path[i++] = 0x80 | (c >> 6 & 0x3F);
			path[i++] = 0x80 | (c & 0x3F);
		}
	}
	path[i] = 0;
	f = fopen(path, "rb");
	if (!f)
		return FILE_NOT_FOUND;
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	fseek(f, 0, SEEK_SET);
	data = malloc(size > 0 ? size : 1);
	size = (long)fread(data, 1, size, f);
	fclose(f);
	hr = decode(data, size, out);
	free(data);
	return hr;
}

static HRESULT factory_from_buffer(Factory *self, const unsigned char *buffer, uint32_t size, int disposal, Image **out)
{
	(void)self;
	(void)disposal;
	if (!buffer)
		return E_INVALIDARG;
	return decode(buffer, size, out);
}

static void *factory_vtbl[] = {
	factory_query, factory_add_ref, factory_add_ref, not_implemented, factory_from_file, factory_from_buffer,
	not_implemented, not_implemented, not_implemented, not_implemented, not_implemented, not_implemented,
	not_implemented, not_implemented, not_implemented, not_implemented
};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
	uintptr_t token;
	(void)outer;
	(void)context;
	if (memcmp(clsid, &CLSID_ImagingFactory, sizeof(GUID))) {
		*out = NULL;
		return CLASS_NOT_REGISTERED;
	}
	GdiplusStartup(&token, NULL, NULL);
	return factory_query(&factory, iid, out);
}
