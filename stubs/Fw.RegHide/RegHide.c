/* Stand-in for Fw.RegHide.dll, the native hidden registry of the licence store, which can't be had
 * here. It refuses every call: no key opens or is created (a null handle), and nothing is read,
 * written or deleted. Built as libFw.RegHide.so beside the library on non-Windows systems. */
#include <stddef.h>
#include <wchar.h>

void *RegHideCreate(const wchar_t *pass) { return NULL; }
void *RegHideOpen(const wchar_t *pass) { return NULL; }
int RegHideSet(void *handle, const wchar_t *value, const wchar_t *valueKey) { return 0; }
int RegHideQuery(void *handle, const wchar_t *value, wchar_t *valueKey) { return 0; }
int RegHideDeleteValue(void *handle, const wchar_t *value) { return 0; }
