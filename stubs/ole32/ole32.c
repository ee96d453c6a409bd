/* Stand-in for Windows' ole32 under Mono: no COM server is installed here, so CoCreateInstance
 * hands back an object that answers only IUnknown. A cast to any other interface (such as
 * ExcelImporter's Excel.Application) then fails as on a Windows machine without that program. */
#include <stdint.h>
#include <string.h>

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct Unknown { const struct UnknownVtbl *vtbl; } Unknown;
struct UnknownVtbl {
	int32_t (*QueryInterface)(Unknown *self, const GUID *iid, void **out);
	uint32_t (*AddRef)(Unknown *self);
	uint32_t (*Release)(Unknown *self);
};

static const GUID IID_IUnknown = { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

static int32_t QueryInterface(Unknown *self, const GUID *iid, void **out)
{
	if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) == 0) {
		*out = self;
		return 0;
	}
	*out = 0;
	return (int32_t)0x80004002; /* E_NOINTERFACE */
}

static uint32_t AddRef(Unknown *self) { return 1; }
static uint32_t Release(Unknown *self) { return 1; }

static const struct UnknownVtbl vtbl = { QueryInterface, AddRef, Release };
static Unknown object = { &vtbl };

int32_t CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
	return QueryInterface(&object, iid, out);
}
