/*
 * Stand-in for declcftusb3.dll and the signal generators behind it (a device that cannot be had
 * here): only the calls that a public Usb3Device call reaches, answering from the state each
 * generator keeps. The number of generators is the DECLCFTUSB3_DEVICES environment setting (1
 * when unset). Built by AwgPlayer.csproj into libdeclcftusb3.so beside the program's .exe.
 * ../shared/device-protocol.md lists what each call must answer.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DEVICES 16
#define PAGE 512
#define ACK 1u

struct buffer {
	uint8_t *data;
	size_t size;
};

struct device {
	int powered, open;
	uint32_t reg[256];
	uint32_t reply;         /* the MCU reply register: each command overwrites it */
	int data_frames;        /* frames still to come that are data, not opcodes */
	uint64_t frequency;     /* Hz */
	int16_t power;          /* hundredths of dBm */
	int rf, modulation, ext_ref;
	uint16_t alc_staged[256];
	int alc_count;
	uint32_t alc_address;
	uint16_t qmc_staged[256], qmc[65536];
	struct buffer alc, card, ddr;
	size_t ddr_written;     /* bytes of onboard memory written from address 0 on */
};

static struct device devices[MAX_DEVICES];

static int count_setting(void)
{
	const char *setting = getenv("DECLCFTUSB3_DEVICES");
	int n = setting ? atoi(setting) : 1;
	return n < 0 ? 0 : n > MAX_DEVICES ? MAX_DEVICES : n;
}

/* The handle is the generator's index plus one, valid while it is open. */
static struct device *of(void *handle)
{
	intptr_t i = (intptr_t)handle - 1;
	if (i < 0 || i >= MAX_DEVICES || !devices[i].open)
		return NULL;
	return &devices[i];
}

/* Grows b to at least size bytes, new bytes zero. */
static int reserve(struct buffer *b, size_t size)
{
	if (size <= b->size)
		return 1;
	uint8_t *p = realloc(b->data, size);
	if (!p)
		return 0;
	memset(p + b->size, 0, size - b->size);
	b->data = p;
	b->size = size;
	return 1;
}

static void serial_of(int index, char serial[16])
{
	memset(serial, 0, 16);
	snprintf(serial, 16, "AWG-STUB-%04d", index + 1);
}

int GetActiveDevices(void)
{
	return count_setting();
}

int GetSerial(uint8_t serial[16], uint8_t index)
{
	if (index >= count_setting())
		return 0;
	serial_of(index, (char *)serial);
	return 1;
}

int GetHandelByIndex(uint8_t index, void **handle)
{
	if (index >= count_setting())
		return 0;
	struct device *d = &devices[index];
	if (!d->powered) {  /* power-on state: 1 GHz, -10 dBm, RF off */
		d->powered = 1;
		d->frequency = 1000000000;
		d->power = -1000;
	}
	d->open = 1;
	*handle = (void *)(intptr_t)(index + 1);
	return 1;
}

/* The same handle as GetHandelByIndex gives the generator whose 16-byte serial matches. */
int GetHandelBySerial(uint8_t serial[16], void **handle)
{
	char own[16];
	for (int i = 0; i < count_setting(); i++) {
		serial_of(i, own);
		if (memcmp(own, serial, 16) == 0)
			return GetHandelByIndex((uint8_t)i, handle);
	}
	return 0;
}

int InitGPIO(void *h) { return of(h) != NULL; }
int RestDevice(void *h, uint64_t ms) { (void)ms; return of(h) != NULL; }
int UnLink(void *h) { return of(h) != NULL; }

int LinkDevice(void *h, uint8_t ack[4])
{
	if (!of(h))
		return 0;
	memcpy(ack, "ACK", 4);
	return 1;
}

int CloseHandel(void *h)
{
	struct device *d = of(h);
	if (!d)
		return 0;
	d->open = 0;
	return 1;
}

int ReadReg(void *h, uint8_t address, uint32_t *value)
{
	struct device *d = of(h);
	if (!d)
		return 0;
	*value = d->reg[address];
	return 1;
}

int WriteReg(void *h, uint8_t address, uint32_t value)
{
	struct device *d = of(h);
	if (!d)
		return 0;
	d->reg[address] = value;
	return 1;
}

/* VID, PID, then manufacturer, product and a second product line, each ended by a byte 3. */
int GetConfig(void *h, uint8_t conf[128])
{
	static const char fields[] = "Stand-in\3AWG generator stand-in\3declcftusb3 stub\3";
	if (!of(h))
		return 0;
	memset(conf, 0, 128);
	conf[0] = 0x34; conf[1] = 0x12;  /* VID 0x1234 */
	conf[2] = 0x01; conf[3] = 0x00;  /* PID 0x0001 */
	memcpy(conf + 4, fields, sizeof fields - 1);
	return 1;
}

int ConfigMMCM(void *h, uint16_t D, uint32_t M, uint32_t M0, uint32_t M1, uint32_t M2)
{
	(void)D; (void)M; (void)M0; (void)M1; (void)M2;
	return of(h) != NULL;
}

int Write_Wavwform1(void *h) { return of(h) != NULL; }
int Write_Wavwform2(void *h) { return of(h) != NULL; }
int Write_Wavwform3(void *h) { return of(h) != NULL; }

/* Three characters of identity part 0, 1 or 2 from the offset asked, space padded. */
static uint32_t identity(struct device *d, uint8_t part, uint8_t offset)
{
	char text[32] = "";
	uint32_t v = 0;
	if (part == 0)
		strcpy(text, "STUB01");
	else if (part == 1)
		strcpy(text, "-1.0.0 rev01");
	else if (part == 2)
		serial_of((int)(d - devices), text);
	for (int i = 2; i >= 0; i--) {
		size_t at = (size_t)offset + i;
		char c = at < sizeof text && text[at] ? text[at] : ' ';
		v = (v << 8) | (uint8_t)c;
	}
	return v << 8;
}

static uint32_t bytes24(const uint8_t f[4])
{
	return f[1] | (uint32_t)f[2] << 8 | (uint32_t)f[3] << 16;
}

static void command(struct device *d, const uint8_t f[4], int direct)
{
	uint8_t op = direct ? f[0] & 0x7F : f[0];
	uint32_t v = bytes24(f);
	d->reply = ACK;
	switch (op) {
	case 0x00: break;                                            /* link */
	case 0x01: break;                                            /* unlink */
	case 0x12:                                                   /* DAC clock, one data frame follows */
		d->data_frames = 1;
		break;
	case 0x14: d->frequency = (d->frequency & 0xFFFFFF) | (uint64_t)v << 24; break;
	case 0x15: d->frequency = (d->frequency & ~(uint64_t)0xFFFFFF) | v; break;
	case 0x16: d->power = (int16_t)(f[2] | f[3] << 8); break;
	case 0x17: d->modulation = f[1] != 0; break;
	case 0x18: d->rf = f[1] != 0; break;
	case 0x19: d->ext_ref = f[1] != 0; break;
	case 0x1A: d->data_frames = f[2] / 4; break;                 /* info block follows */
	case 0x1B: case 0x1C: break;                                 /* list kept on the card */
	case 0x1D: d->reply = (uint32_t)d->rf << 8 | (uint32_t)d->modulation << 16 | (uint32_t)d->ext_ref << 24; break;
	case 0x1E: d->reply = (uint32_t)(d->frequency >> 24 & 0xFFFFFF) << 8; break;
	case 0x1F: d->reply = (uint32_t)(d->frequency & 0xFFFFFF) << 8; break;
	case 0x20: {
		uint32_t magnitude = (uint32_t)abs(d->power);
		d->reply = magnitude << 8 | (d->power < 0 ? 0x80000000u : 0);
		break;
	}
	case 0x23: case 0x24: case 0x25: break;                      /* DSA, VCA0, VCA1 */
	case 0x26:
		d->alc_address = v;
		d->alc_count = 0;
		break;
	case 0x27:
		if (d->alc_count < 256)
			d->alc_staged[d->alc_count++] = f[1] | f[2] << 8;
		else
			d->reply = 0;
		break;
	case 0x28:
		if (d->alc_count == 256 && reserve(&d->alc, (size_t)d->alc_address + PAGE))
			memcpy(d->alc.data + d->alc_address, d->alc_staged, PAGE);
		else
			d->reply = 0;
		break;
	case 0x29:
		d->reply = 0;
		if ((size_t)v + 2 <= d->alc.size)
			d->reply = (uint32_t)(d->alc.data[v] | d->alc.data[v + 1] << 8) << 8;
		break;
	case 0x2A: d->qmc_staged[f[1]] = f[2] | f[3] << 8; break;
	case 0x2B: memcpy(d->qmc + f[1] * 256, d->qmc_staged, sizeof d->qmc_staged); break;
	case 0x2C: d->reply = (uint32_t)d->qmc[f[1] | f[2] << 8] << 8; break;
	case 0x2D: d->reply = identity(d, f[1], f[3]); break;
	case 0x2F: case 0x30: break;                                 /* power offsets */
	case 0x31: d->reply = ACK | (d->power > 1500 ? 0x100u : 0); break;  /* over 15 dBm */
	default: d->reply = 0; break;                                /* unknown: no ack */
	}
}

static int frame(void *h, const uint8_t f[4], int direct)
{
	struct device *d = of(h);
	if (!d)
		return 0;
	if (d->data_frames > 0) {
		if (--d->data_frames == 0)
			d->reply = ACK;
		return 1;
	}
	command(d, f, direct);
	return 1;
}

int WriteMcu(void *h, uint8_t f[4]) { return frame(h, f, 0); }
int WriteMcuDirect(void *h, uint8_t f[4]) { return frame(h, f, 1); }

int ReadMcu(void *h, uint32_t *value)
{
	struct device *d = of(h);
	if (!d)
		return 0;
	*value = d->reply;
	return 1;
}

int TFWritePages(void *h, uint32_t page, uint32_t count, uint8_t *data)
{
	struct device *d = of(h);
	if (!d || !reserve(&d->card, ((size_t)page + count) * PAGE))
		return 0;
	memcpy(d->card.data + (size_t)page * PAGE, data, (size_t)count * PAGE);
	return 1;
}

int TFReadPages(void *h, uint32_t page, uint32_t count, uint8_t *data)
{
	struct device *d = of(h);
	if (!d || !reserve(&d->card, ((size_t)page + count) * PAGE))
		return 0;
	memcpy(data, d->card.data + (size_t)page * PAGE, (size_t)count * PAGE);
	return 1;
}

int TFWrite(void *h, uint32_t page, uint8_t data[PAGE])
{
	return TFWritePages(h, page, 1, data);
}

int TFRead(void *h, uint32_t page, uint8_t data[PAGE])
{
	return TFReadPages(h, page, 1, data) ? PAGE : 0;
}

/* address counts 8-byte words, len64 blocks of 64 bytes. */
int WriteDDR(void *h, uint32_t address, uint8_t *data, uint16_t len64)
{
	struct device *d = of(h);
	size_t at = (size_t)address * 8, end = at + (size_t)len64 * 64;
	if (!d || len64 > 128 || !reserve(&d->ddr, end))
		return 0;
	memcpy(d->ddr.data + at, data, end - at);
	if (at <= d->ddr_written && end > d->ddr_written)
		d->ddr_written = end;
	return 1;
}

int DacSet(void *h, uint8_t setting) { (void)setting; return of(h) != NULL; }

/* Plays words start..stop of onboard memory, which must lie inside what was written. */
int DacStart(void *h, uint32_t start, uint32_t stop, uint8_t msg[4])
{
	struct device *d = of(h);
	if (!d)
		return 0;
	memcpy(msg, start <= stop && ((size_t)stop + 1) * 8 <= d->ddr_written ? "ACK" : "NAK", 4);
	return 1;
}

int DacStop(void *h, uint8_t msg[4])
{
	if (!of(h))
		return 0;
	memcpy(msg, "STOP", 4);
	return 1;
}
