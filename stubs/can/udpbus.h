/*
 * udpbus.h - shared part of the CAN dongle stand-ins (pcan_usb.c, usb2can.c).
 * A virtual bus port over UDP loopback, with no real hardware: the port listens
 * on 127.0.0.1:<port> and sends to 127.0.0.1:<peer>, both read from environment
 * variables when the port is opened. One datagram is one frame in Linux
 * candump's compact text form: 123#1122, 18EAFFF0#00FF01, 123#R, 123#.
 * Malformed datagrams are dropped. Each library includes this file once and
 * keeps one port in static state.
 */
#pragma GCC diagnostic ignored "-Wunused-function"

#include <errno.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define BUS_QUEUE 256

struct bus_frame {
	unsigned int id;
	int ext;                /* 29-bit id */
	int rtr;                /* remote frame */
	int len;                /* 0..8 */
	unsigned char data[8];
};

static int bus_fd = -1;
static struct sockaddr_in bus_peer;
static struct bus_frame bus_queue[BUS_QUEUE];
static int bus_head, bus_count;
static pthread_mutex_t bus_lock = PTHREAD_MUTEX_INITIALIZER;

/* A UDP port number from the environment, or 0 if unset or not a number. */
static int bus_env_port(const char *name)
{
	const char *s = getenv(name);
	char *end;
	long v;

	if (s == NULL || *s == '\0')
		return 0;
	v = strtol(s, &end, 10);
	if (*end != '\0' || v < 1 || v > 65535)
		return 0;
	return (int)v;
}

static void bus_close(void)
{
	pthread_mutex_lock(&bus_lock);
	if (bus_fd >= 0)
		close(bus_fd);
	bus_fd = -1;
	bus_head = bus_count = 0;
	pthread_mutex_unlock(&bus_lock);
}

/* Opens the port; returns 0, or -1 when the "dongle" is absent. */
static int bus_open(const char *port_var, const char *peer_var)
{
	int port = bus_env_port(port_var);
	int peer = bus_env_port(peer_var);
	struct sockaddr_in addr;
	int fd;

	bus_close();
	if (port == 0 || peer == 0)
		return -1;
	fd = socket(AF_INET, SOCK_DGRAM | SOCK_CLOEXEC, 0);
	if (fd < 0)
		return -1;
	memset(&addr, 0, sizeof addr);
	addr.sin_family = AF_INET;
	addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
	addr.sin_port = htons((unsigned short)port);
	if (bind(fd, (struct sockaddr *)&addr, sizeof addr) < 0) {
		close(fd);
		return -1;
	}
	pthread_mutex_lock(&bus_lock);
	bus_peer = addr;
	bus_peer.sin_port = htons((unsigned short)peer);
	bus_fd = fd;
	pthread_mutex_unlock(&bus_lock);
	return 0;
}

static int bus_is_open(void)
{
	return bus_fd >= 0;
}

/* Formats the frame as candump text and sends it; returns 0 or -1. */
static int bus_send(const struct bus_frame *f)
{
	static const char hex[] = "0123456789ABCDEF";
	char text[32];
	int n, i, rc;

	n = snprintf(text, sizeof text, f->ext ? "%08X#" : "%03X#", f->id);
	if (f->rtr) {
		text[n++] = 'R';
		if (f->len > 0)
			text[n++] = hex[f->len];
	} else {
		for (i = 0; i < f->len; i++) {
			text[n++] = hex[f->data[i] >> 4];
			text[n++] = hex[f->data[i] & 15];
		}
	}
	pthread_mutex_lock(&bus_lock);
	rc = bus_fd < 0 ? -1 : (int)sendto(bus_fd, text, n, 0,
		(struct sockaddr *)&bus_peer, sizeof bus_peer);
	pthread_mutex_unlock(&bus_lock);
	return rc == n ? 0 : -1;
}

static int bus_hexval(char c)
{
	if (c >= '0' && c <= '9')
		return c - '0';
	if (c >= 'A' && c <= 'F')
		return c - 'A' + 10;
	if (c >= 'a' && c <= 'f')
		return c - 'a' + 10;
	return -1;
}

/* Parses candump text of n chars; returns 0, or -1 if malformed. */
static int bus_parse(const char *s, int n, struct bus_frame *f)
{
	int i, digits, hi, lo;

	while (n > 0 && (s[n - 1] == '\n' || s[n - 1] == '\r'))
		n--;
	memset(f, 0, sizeof *f);
	for (digits = 0; digits < n && s[digits] != '#'; digits++) {
		if (bus_hexval(s[digits]) < 0)
			return -1;
		f->id = f->id * 16 + bus_hexval(s[digits]);
	}
	if (digits == n || (digits != 3 && digits != 8))
		return -1;
	f->ext = digits == 8;
	if (f->id > (f->ext ? 0x1FFFFFFFu : 0x7FFu))
		return -1;
	i = digits + 1;
	if (i < n && (s[i] == 'R' || s[i] == 'r')) {
		f->rtr = 1;
		i++;
		if (i < n && s[i] >= '0' && s[i] <= '8')
			f->len = s[i++] - '0';
		return i == n ? 0 : -1;
	}
	while (i < n) {
		if (s[i] == '.' && f->len > 0 && i + 1 < n) {
			i++;
			continue;
		}
		if (i + 1 >= n || f->len == 8)
			return -1;
		hi = bus_hexval(s[i]);
		lo = bus_hexval(s[i + 1]);
		if (hi < 0 || lo < 0)
			return -1;
		f->data[f->len++] = (unsigned char)(hi * 16 + lo);
		i += 2;
	}
	return 0;
}

/* Moves every waiting datagram into the queue; call with bus_lock held. */
static void bus_drain(void)
{
	char text[64];
	ssize_t n;

	while (bus_fd >= 0 && bus_count < BUS_QUEUE) {
		n = recv(bus_fd, text, sizeof text, MSG_DONTWAIT | MSG_TRUNC);
		if (n < 0 && errno == EINTR)
			continue;
		if (n < 0)
			break;
		if (n < (ssize_t)sizeof text && bus_parse(text, (int)n,
			&bus_queue[(bus_head + bus_count) % BUS_QUEUE]) == 0)
			bus_count++;
	}
}

/* Number of frames waiting. */
static int bus_pending(void)
{
	int count;

	pthread_mutex_lock(&bus_lock);
	bus_drain();
	count = bus_count;
	pthread_mutex_unlock(&bus_lock);
	return count;
}

/* Takes the oldest frame, if any; returns 1 if one was taken, else 0. */
static int bus_take(struct bus_frame *f)
{
	int got = 0;

	pthread_mutex_lock(&bus_lock);
	bus_drain();
	if (bus_count > 0) {
		*f = bus_queue[bus_head];
		bus_head = (bus_head + 1) % BUS_QUEUE;
		bus_count--;
		got = 1;
	}
	pthread_mutex_unlock(&bus_lock);
	return got;
}

static long long bus_now_ms(void)
{
	struct timespec ts;

	clock_gettime(CLOCK_MONOTONIC, &ts);
	return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

/* Like bus_take, but waits up to timeout_ms for a frame (0: no wait). */
static int bus_wait(struct bus_frame *f, unsigned int timeout_ms)
{
	long long deadline = bus_now_ms() + timeout_ms;
	long long left;
	struct pollfd p;

	for (;;) {
		if (bus_take(f))
			return 1;
		left = deadline - bus_now_ms();
		if (left <= 0 || bus_fd < 0)
			return 0;
		p.fd = bus_fd;
		p.events = POLLIN;
		p.revents = 0;
		poll(&p, 1, left > 100 ? 100 : (int)left);
	}
}

/* Microseconds on the monotonic clock, wrapping at 32 bits. */
static unsigned int bus_stamp_us(void)
{
	struct timespec ts;

	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (unsigned int)(ts.tv_sec * 1000000LL + ts.tv_nsec / 1000);
}
