/* Stand-in of Windows' IP helper (Iphlpapi.dll), not Microsoft's code: GetAdaptersAddresses for Ba_Register. */
/* Fills the caller's buffer with a list of adapters in the layout of Ba_Register.IP_Adapter_Addresses, */
/* made from this machine's network interfaces (/sys/class/net); the loopback comes last, as on Windows. */
#include <dirent.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct Adapter {        /* the managed class, sequential, x86_64: 128 bytes */
  uint32_t Length, IfIndex;
  struct Adapter *Next;
  char *AdapterName;
  void *FirstUnicastAddress, *FirstAnycastAddress, *FirstMulticastAddress, *FirstDnsServerAddress;
  uint16_t *DnsSuffix, *Description, *FriendlyName;
  uint8_t PhysicalAddress[8];
  uint32_t PhysicalAddressLength, Flags, Mtu, IfType, OperStatus, Ipv6IfIndex, ZoneIndices;
  void *FirstPrefix;
} Adapter;
_Static_assert(sizeof(Adapter) == 128 && offsetof(Adapter, PhysicalAddress) == 80 &&
               offsetof(Adapter, FirstPrefix) == 120, "layout of the managed class on x86_64");

typedef struct { char name[64]; uint8_t mac[8]; uint32_t maclen, index, mtu, type, oper; } Iface;

#define ERROR_INVALID_PARAMETER 87
#define ERROR_BUFFER_OVERFLOW 111
#define ERROR_NO_DATA 232

static int readLine(const char *ifname, const char *file, char *buf, int size) {
  char path[256];
  snprintf(path, sizeof path, "/sys/class/net/%s/%s", ifname, file);
  FILE *f = fopen(path, "r");
  if (!f) return 0;
  int ok = fgets(buf, size, f) != NULL;
  fclose(f);
  if (ok) buf[strcspn(buf, "\n")] = 0;
  return ok;
}

static unsigned readNum(const char *ifname, const char *file) {
  char b[32];
  return readLine(ifname, file, b, sizeof b) ? (unsigned)strtoul(b, NULL, 10) : 0;
}

static int order(const void *a, const void *b) {   /* loopback (type 24) last, then by index */
  const Iface *x = a, *y = b;
  if ((x->type == 24) != (y->type == 24)) return x->type == 24 ? 1 : -1;
  return x->index < y->index ? -1 : x->index > y->index;
}

static int listInterfaces(Iface *out, int max) {
  DIR *d = opendir("/sys/class/net");
  if (!d) return 0;
  int n = 0;
  struct dirent *e;
  while (n < max && (e = readdir(d)) != NULL) {
    if (e->d_name[0] == '.' || strlen(e->d_name) >= sizeof out->name) continue;
    Iface *f = &out[n];
    memset(f, 0, sizeof *f);
    strcpy(f->name, e->d_name);
    char addr[64], state[32];
    if (!readLine(f->name, "address", addr, sizeof addr)) continue;
    unsigned zero = 1;
    for (char *p = addr; *p && f->maclen < 8;) {         /* "aa:bb:..." */
      uint8_t b = (uint8_t)strtoul(p, &p, 16);
      f->mac[f->maclen++] = b;
      zero &= b == 0;
      if (*p != ':') break;
      p++;
    }
    unsigned t = readNum(f->name, "type");              /* ARPHRD_*: 1 ethernet, 772 loopback */
    f->type = t == 772 ? 24 : t == 1 ? 6 : 1;           /* IF_TYPE_SOFTWARE_LOOPBACK, _ETHERNET_CSMACD, _OTHER */
    if (f->type == 24 || zero) f->maclen = 0;            /* no hardware address, as Windows' loopback */
    f->index = readNum(f->name, "ifindex");
    f->mtu = readNum(f->name, "mtu");
    if (!readLine(f->name, "operstate", state, sizeof state)) state[0] = 0;
    static const char *states[] = {"up", "down", "testing", "unknown", "dormant", "notpresent", "lowerlayerdown"};
    f->oper = 4;                                         /* IfOperStatusUnknown */
    for (unsigned i = 0; i < 7; i++) if (!strcmp(state, states[i])) f->oper = i + 1;
    if (f->type == 24 && f->oper == 4) f->oper = 1;     /* Linux calls lo "unknown"; Windows "up" */
    n++;
  }
  closedir(d);
  qsort(out, n, sizeof *out, order);
  return n;
}

static size_t align8(size_t n) { return (n + 7) & ~(size_t)7; }

/* One adapter's block: the struct, its ANSI name, and UTF-16 description and friendly name (both the
   interface name) and an empty DNS suffix. */
static size_t blockSize(const Iface *f) {
  size_t l = strlen(f->name);
  return align8(sizeof(Adapter) + ((l + 2) & ~(size_t)1) + 2 * (2 * (l + 1)) + 2);
}

static uint16_t *wide(uint8_t **p, const char *s) {
  uint16_t *w = (uint16_t *)*p;
  size_t l = strlen(s);
  for (size_t i = 0; i <= l; i++) w[i] = (uint8_t)s[i];
  *p += 2 * (l + 1);
  return w;
}

uint32_t GetAdaptersAddresses(uint32_t Family, uint32_t Flags, void *Reserved, void *AdapterAddresses,
                              uint32_t *SizePointer) {
  (void)Flags; (void)Reserved;
  if (!SizePointer || (Family != 0 && Family != 2 && Family != 23)) return ERROR_INVALID_PARAMETER;
  Iface ifs[64];
  int n = listInterfaces(ifs, 64);
  if (n == 0) return ERROR_NO_DATA;
  size_t need = 0;
  for (int i = 0; i < n; i++) need += blockSize(&ifs[i]);
  if (!AdapterAddresses || *SizePointer < need) {
    *SizePointer = (uint32_t)need;
    return ERROR_BUFFER_OVERFLOW;
  }
  uint8_t *p = AdapterAddresses;
  memset(p, 0, need);
  Adapter *prev = NULL;
  for (int i = 0; i < n; i++) {
    const Iface *f = &ifs[i];
    Adapter *a = (Adapter *)p;
    uint8_t *s = p + sizeof(Adapter);
    a->Length = sizeof(Adapter);
    a->IfIndex = a->Ipv6IfIndex = f->index;
    a->AdapterName = strcpy((char *)s, f->name);
    s += (strlen(f->name) + 2) & ~(size_t)1;
    a->Description = wide(&s, f->name);
    a->FriendlyName = wide(&s, f->name);
    a->DnsSuffix = wide(&s, "");
    memcpy(a->PhysicalAddress, f->mac, 8);
    a->PhysicalAddressLength = f->maclen;
    a->Mtu = f->mtu;
    a->IfType = f->type;
    a->OperStatus = f->oper;
    if (prev) prev->Next = a;
    prev = a;
    p += blockSize(f);
  }
  return 0;
}
