/*
 * Stand-in for the ncpod.dll USB driver and the ncPod controller behind it (not the product).
 * Built by the build with gcc into libncpod.so beside the assemblies that load the library, so
 * Mono finds it for "ncpod.dll". One device per process, kept in memory; motion follows
 * wall-clock time, advanced whenever the library calls in. Specified in shared/ncpod-standin.md.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { POWERED_ON = 1, PROBE_HIT = 16, WAITING = 64, IMMEDIATE_MOTION = 128, MOTION = 256,
	SD_PAUSED = 2048, IMMEDIATE_PAUSED = 4096 };
enum { INTERACTIVE = 0, SD_RUN = 1, DRIP_FEED = 2, SD_STORE = 8 };
enum { BLOCK = 512, COMMAND = 16 };

static struct {
	int loader, firmware, mode, flags, ack;
	uint8_t outio, inio, home;
	uint32_t sequence, synch;
	int32_t position[6];
	/* immediate move */
	int moving, paused, kind, stopped[6];
	int32_t start[6], delta[6];
	int64_t elapsed, duration;
	/* SD card, SD run and drip-feed stream */
	uint8_t *card, *stream;
	int cardBlocks, streamBlocks, storeBlock, readBlock, runBlock, runCommand, runPaused, delay;
	int queued, streaming;
	int16_t fraction[6];
	int64_t lastMs;
} d;

static int64_t nowMs(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return (int64_t)t.tv_sec * 1000 + t.tv_nsec / 1000000;
}

static int32_t be32(const uint8_t *p) { return (int32_t)((uint32_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]); }
static int16_t be16(const uint8_t *p) { return (int16_t)(p[0] << 8 | p[1]); }
static void put32(uint8_t *p, uint32_t v) { p[0] = v >> 24; p[1] = v >> 16; p[2] = v >> 8; p[3] = v; }
static void put16(uint8_t *p, uint16_t v) { p[0] = v >> 8; p[1] = v; }

/* A block of the SD card or of the drip-feed stream, grown with zeros on first use. */
static uint8_t *block(uint8_t **area, int *blocks, int number)
{
	if (number >= *blocks) {
		*area = realloc(*area, (size_t)(number + 1) * BLOCK);
		memset(*area + (size_t)*blocks * BLOCK, 0, (size_t)(number + 1 - *blocks) * BLOCK);
		*blocks = number + 1;
	}
	return *area + (size_t)number * BLOCK;
}

static uint8_t *storeTarget(int number)
{
	return (d.mode & DRIP_FEED) || d.streaming ? block(&d.stream, &d.streamBlocks, number)
		: block(&d.card, &d.cardBlocks, number);
}

static void endRun(void)
{
	d.mode = INTERACTIVE;
	d.streaming = 0;
	d.flags &= ~WAITING;
}

static void startRun(int firstBlock)
{
	d.runBlock = firstBlock;
	d.runCommand = 0;
	d.runPaused = 0;
	d.delay = 0;
	memset(d.fraction, 0, sizeof d.fraction);
}

/* One stored command, as the controller runs it in one millisecond. */
static void runCommand(void)
{
	const uint8_t *c = storeTarget(d.runBlock) + d.runCommand * COMMAND;
	if (++d.runCommand == BLOCK / COMMAND) { d.runCommand = 0; d.runBlock++; if (d.streaming) d.queued--; }
	switch (c[0]) {
	case 0x64: case 0x65: /* MoveLinearXYZ, MoveLinearABC */
		for (int i = 0; i < 3; i++) d.position[i + (c[0] - 0x64) * 3] = be32(c + 4 + 4 * i);
		break;
	case 0xAB: case 0xAC: /* ProbeRelativeXYZ, ProbeRelativeABC */
		for (int i = 0; i < 3; i++) d.position[i + (c[0] - 0xAB) * 3] += be32(c + 4 + 4 * i);
		break;
	case 0x69: /* MoveAtVelocity: the 75 servo cycles of a millisecond */
		for (int i = 0; i < 6; i++) {
			int16_t velReg = be16(c + 4 + 2 * i);
			for (int j = 0; j < 75; j++) {
				d.fraction[i] = (int16_t)(d.fraction[i] + velReg);
				if (d.fraction[i] < 0) { d.fraction[i] &= 0x7FFF; d.position[i] += velReg > 0 ? 1 : -1; }
			}
		}
		break;
	case 0x9F: d.delay = be16(c + 4) - 1; break;
	case 0xAF: d.outio = (d.outio & ~c[5]) | (c[7] & c[5]); break;
	case 0xB6: d.flags |= WAITING; break;
	case 0xFF: endRun(); break;
	}
}

static void tick(void)
{
	if (d.moving && !d.paused) {
		int active = 0;
		if (d.kind == 0xA2 || d.kind == 0xA3) {
			if (d.inio & 0x10) { d.flags |= PROBE_HIT; d.moving = 0; }
		}
		d.elapsed++;
		for (int i = 0; i < 6; i++) {
			if (d.kind == 0xA6 && (d.home >> i & 1)) d.stopped[i] = 1;
			if (!d.moving || d.stopped[i] || d.delta[i] == 0) continue;
			d.position[i] = d.start[i] + (int32_t)(d.delta[i] * d.elapsed / d.duration);
			active = 1;
		}
		if (!active || d.elapsed >= d.duration) d.moving = 0;
	}
	if (((d.mode & SD_RUN) || d.streaming) && !d.runPaused && !(d.flags & WAITING)) {
		if (d.streaming && d.queued == 0) endRun();
		else if (d.delay > 0) d.delay--;
		else runCommand();
	}
}

static void advance(void)
{
	int64_t now = nowMs();
	for (; d.lastMs < now; d.lastMs++) tick();
}

static void startMove(int code, const int32_t *axes, int velocity, int relative)
{
	int32_t longest = 0;
	for (int i = 0; i < 6; i++) {
		d.start[i] = d.position[i];
		d.delta[i] = relative ? axes[i] : axes[i] - d.position[i];
		d.stopped[i] = 0;
		if (abs(d.delta[i]) > longest) longest = abs(d.delta[i]);
	}
	d.kind = code;
	d.flags &= ~PROBE_HIT;
	d.elapsed = 0;
	d.duration = (int64_t)longest * 1000 / (velocity > 0 ? velocity : 1) + 1;
	d.moving = 1;
	d.paused = 0;
}

static void command(const uint8_t *b)
{
	int code = b[0];
	int32_t axes[6];
	for (int i = 0; i < 6; i++) axes[i] = be32(b + 5 + 4 * i);
	int velocity = be32(b + 29);
	int loc = (uint16_t)be16(b + 33);
	d.synch = (uint32_t)be32(b + 1);
	d.sequence = (uint32_t)be32(b + 35);
	d.ack = 1;
	switch (code) {
	case 0x06: d.loader = 1; break;
	case 0x04: d.loader = 0; break;
	case 0x65: case 0xA3: startMove(code, axes, velocity, 0); break;
	case 0x6A: case 0x6B: case 0xA2: case 0xA6: startMove(code, axes, velocity, 1); break;
	case 0xA1: d.paused = d.moving; break;
	case 0x9D: d.paused = 0; break;
	case 0xC9: d.moving = 0; break;
	case 0xC8: d.moving = 0; endRun(); break;
	case 0xA0: for (int i = 0; i < 6; i++) if (loc >> i & 1) d.position[i] = axes[i]; break;
	case 0xAF: d.outio = (d.outio & ~axes[0]) | (axes[1] & axes[0]); break;
	case 0x23:
		d.inio = (d.inio & ~axes[0]) | (axes[1] & axes[0]);
		d.home = (d.home & ~axes[2]) | (axes[3] & axes[2]);
		break;
	case 0x0C: d.mode = SD_STORE; d.storeBlock = axes[0]; break;
	case 0x0D: d.mode = INTERACTIVE; break;
	case 0x82: d.readBlock = axes[0]; break;
	case 0x0E: d.mode = SD_RUN; startRun(axes[0]); break;
	case 0x99: d.runPaused = 1; break;
	case 0x9C: d.runPaused = 0; break;
	case 0x9E: d.flags &= ~WAITING; break;
	case 0x0B: d.mode = DRIP_FEED | SD_STORE; d.storeBlock = 0; d.queued = 0; d.streaming = 0; break;
	case 0x01: case 0x0A: case 0x16: case 0x17: case 0x19: case 0x3E: case 0x3F: case 0x6E:
	case 0x8C: case 0x9A: case 0xA8: case 0xB0: case 0xCD: case 0xCE: break;
	default: d.ack = 5;
	}
}

static void data(const uint8_t *b)
{
	if (!(d.mode & SD_STORE)) return;
	memcpy(storeTarget(d.storeBlock++), b, BLOCK);
	if ((d.mode & DRIP_FEED) && ++d.queued >= 4 && !d.streaming) { startRun(0); d.streaming = 1; }
}

static void status(uint8_t *b)
{
	memset(b, 0, 64);
	if (d.loader) {
		put32(b, 10417);
		put32(b + 4, 20260801);
		put32(b + 8, 1042);
		b[30] = d.ack;
		return;
	}
	for (int i = 0; i < 6; i++) put32(b + 4 * i, (uint32_t)d.position[i]);
	put32(b + 24, d.synch);
	b[28] = d.outio;
	b[29] = d.inio;
	b[30] = d.ack;
	int flags = d.flags | POWERED_ON;
	if (d.moving) flags |= IMMEDIATE_MOTION | (d.paused ? IMMEDIATE_PAUSED : MOTION);
	if ((d.mode & SD_RUN) || d.streaming) flags |= d.runPaused ? SD_PAUSED : MOTION;
	put16(b + 31, (uint16_t)flags);
	put32(b + 37, d.sequence);
	put16(b + 41, (uint16_t)d.firmware);
	put16(b + 43, (uint16_t)d.lastMs);
	b[47] = (uint8_t)d.mode;
	b[49] = d.home;
	put16(b + 50, (uint16_t)(d.lastMs / 10));
}

void usb_init(void) {}

void *usb_open(void *handle)
{
	const char *firmware = getenv("NCPOD_FIRMWARE_VERSION");
	uint8_t *card = d.card;
	int cardBlocks = d.cardBlocks;
	free(d.stream);
	memset(&d, 0, sizeof d);
	d.card = card;
	d.cardBlocks = cardBlocks;
	d.firmware = firmware ? atoi(firmware) : 2031;
	d.lastMs = nowMs();
	return &d;
}

int usb_bulk_write(void *handle, int endpoint, const uint8_t *buffer, int size, int timeout)
{
	advance();
	if (endpoint == 3) command(buffer); else data(buffer);
	return size;
}

int usb_bulk_read(void *handle, int endpoint, uint8_t *buffer, int size, int timeout)
{
	advance();
	if (endpoint == 0x82) status(buffer); else memcpy(buffer, block(&d.card, &d.cardBlocks, d.readBlock), BLOCK);
	return size;
}

int usb_release_interface(void *handle, int number) { return 0; }
int usb_close(void *handle) { return 0; }
char *usb_strerror(void) { return strdup("ncPod stand-in: no error"); }
