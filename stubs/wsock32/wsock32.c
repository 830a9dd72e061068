/*
 * Stand-in for Windows' PGM sockets (wsock32.dll, socket(AF_INET, SOCK_STREAM, 113)), which
 * Linux lacks. Mono's dllmap sends com.cyvilix.pgm.PGMHelper's calls here unchanged; only the
 * functions PGMHelper calls are present. A PGM session is carried over UDP multicast:
 * the sender connects to group:port and sends numbered datagrams, paced at the rate set with
 * RM_RATE_WINDOW_SIZE; a receiver bound to group:port accepts one session per sender (its
 * datagram 0) and reads its bytes in order; the sender's close sends an empty datagram (FIN),
 * after which recv returns 0. A lost datagram cannot be repaired: recv then fails with
 * WSAECONNRESET. Exported names are set with asm labels, and the host's sockets are reached by
 * syscall, so that these names never meet libc's own.
 * Build: gcc -shared -fPIC -O2 -o libwsock32.so wsock32.c -lpthread
 */
#define _GNU_SOURCE
#include <errno.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/random.h>
#include <sys/socket.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

#define WSAEMFILE 10024
#define WSAENOTSOCK 10038
#define WSAENOPROTOOPT 10042
#define WSAEPROTONOSUPPORT 10043
#define WSAECONNRESET 10054
#define WSAENOTCONN 10057
#define INVALID_SOCKET 0xFFFFFFFFu
#define IPPROTO_RM 113
#define RM_RATE_WINDOW_SIZE 1001
#define SLOTS 64
#define CHUNK 1400

struct hdr { uint32_t session, seq; };	/* host order: every end is this stand-in on one machine */

struct sock {
	uint32_t handle;
	int fd;			/* own UDP socket; an accepted session reads its listener's */
	int owner;		/* 1 when fd is this socket's own */
	uint32_t session, seq;	/* sender: next seq to send; session: next seq expected */
	uint32_t last;		/* listener: last session accepted */
	int connected, ended;
	unsigned rate;		/* kbit/s, 0 = unpaced */
	struct timespec due;
	size_t off, len;	/* unread payload in buf */
	char buf[sizeof(struct hdr) + CHUNK];
};

struct rm_send_window { uint32_t RateKbitsPerSec, WindowSizeInMSecs, WindowSizeInBytes; };

struct wsadata {
	uint16_t wVersion, wHighVersion;
	char szDescription[257], szSystemStatus[129];
	uint16_t iMaxSockets, iMaxUdpDg;
	char *lpVendorInfo;
};

int ws_WSAStartup(uint16_t version, struct wsadata *data) __asm__("WSAStartup");
int ws_WSAGetLastError(void) __asm__("WSAGetLastError");
uint32_t ws_socket(int af, int type, int protocol) __asm__("socket");
int ws_bind(uint32_t s, const struct sockaddr_in *addr, int namelen) __asm__("bind");
int ws_connect(uint32_t s, const struct sockaddr_in *addr, int namelen) __asm__("connect");
int ws_listen(uint32_t s, int backlog) __asm__("listen");
uint32_t ws_accept(uint32_t s, struct sockaddr_in *addr, int *addrlen) __asm__("accept");
int ws_send(uint32_t s, const char *buf, int len, int flags) __asm__("send");
int ws_recv(uint32_t s, char *buf, int len, int flags) __asm__("recv");
int ws_setsockopt(uint32_t s, int level, int optname, const void *optval, int optlen) __asm__("setsockopt");
int ws_closesocket(uint32_t s) __asm__("closesocket");
uint16_t ws_htons(uint16_t x) __asm__("htons");
uint32_t ws_htonl(uint32_t x) __asm__("htonl");

static __thread int lasterr;
static struct sock *socks[SLOTS];
static uint32_t gen[SLOTS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int fail(int err) {
	lasterr = err;
	return -1;
}

/* A failed host call reports its errno offset like the Winsock codes. */
static int hostfail(void) {
	return fail(10000 + errno);
}

static struct sock *find(uint32_t h) {
	struct sock *p = socks[h % SLOTS];
	if (p && p->handle == h)
		return p;
	fail(WSAENOTSOCK);
	return NULL;
}

static struct sock *add(int fd, int owner) {
	struct sock *p = calloc(1, sizeof *p);
	pthread_mutex_lock(&lock);
	for (int i = 0; i < SLOTS; i++)
		if (!socks[i]) {
			p->handle = i + SLOTS * ++gen[i];
			socks[i] = p;
			break;
		}
	pthread_mutex_unlock(&lock);
	if (!p->handle) {
		free(p);
		fail(WSAEMFILE);
		return NULL;
	}
	p->fd = fd;
	p->owner = owner;
	return p;
}

static void sendhdr(struct sock *p, const char *data, size_t len) {
	struct hdr h = { p->session, p->seq++ };
	memcpy(p->buf, &h, sizeof h);
	memcpy(p->buf + sizeof h, data, len);
	syscall(SYS_sendto, p->fd, p->buf, sizeof h + len, 0, NULL, 0);
}

/* Takes the datagram of n bytes in buf into the session: in order, a gap is a reset. */
static int take(struct sock *p, long n) {
	struct hdr h;
	if (n < (long) sizeof h)
		return 0;
	memcpy(&h, p->buf, sizeof h);
	if (h.session != p->session || h.seq < p->seq)
		return 0;
	if (h.seq > p->seq)
		return fail(WSAECONNRESET);
	p->seq++;
	p->off = sizeof h;
	p->len = n;
	p->ended = n == sizeof h;
	return 0;
}

int ws_WSAStartup(uint16_t version, struct wsadata *data) {
	data->wVersion = data->wHighVersion = version;
	strcpy(data->szDescription, "PGM stand-in over UDP multicast");
	return 0;
}

int ws_WSAGetLastError(void) {
	return lasterr;
}

uint32_t ws_socket(int af, int type, int protocol) {
	if (protocol != IPPROTO_RM)
		return fail(WSAEPROTONOSUPPORT);
	int fd = syscall(SYS_socket, af, SOCK_DGRAM, 0);
	if (fd < 0)
		return hostfail();
	struct sock *p = add(fd, 1);
	if (!p) {
		close(fd);
		return INVALID_SOCKET;
	}
	return p->handle;
}

/* A group address makes a receiver: it shares group:port and joins the group. */
int ws_bind(uint32_t s, const struct sockaddr_in *addr, int namelen) {
	struct sock *p = find(s);
	int one = 1, rcvbuf = 4 << 20;
	if (!p)
		return -1;
	if (IN_MULTICAST(ntohl(addr->sin_addr.s_addr))) {
		struct ip_mreq mreq = { addr->sin_addr, { INADDR_ANY } };
		syscall(SYS_setsockopt, p->fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
		syscall(SYS_setsockopt, p->fd, SOL_SOCKET, SO_RCVBUF, &rcvbuf, sizeof rcvbuf);
		if (syscall(SYS_setsockopt, p->fd, IPPROTO_IP, IP_ADD_MEMBERSHIP, &mreq, sizeof mreq))
			return hostfail();
	}
	return syscall(SYS_bind, p->fd, addr, namelen) ? hostfail() : 0;
}

int ws_connect(uint32_t s, const struct sockaddr_in *addr, int namelen) {
	struct sock *p = find(s);
	if (!p)
		return -1;
	if (syscall(SYS_connect, p->fd, addr, namelen))
		return hostfail();
	getrandom(&p->session, sizeof p->session, 0);
	p->connected = 1;
	return 0;
}

int ws_listen(uint32_t s, int backlog) {
	return find(s) ? 0 : -1;
}

/* Blocks until the first datagram of a session not yet accepted. */
uint32_t ws_accept(uint32_t s, struct sockaddr_in *addr, int *addrlen) {
	struct sock *l = find(s), *p;
	struct hdr h;
	socklen_t len = sizeof *addr;
	long n;
	if (!l)
		return INVALID_SOCKET;
	do {
		if ((n = syscall(SYS_recvfrom, l->fd, l->buf, sizeof l->buf, 0, addr, &len)) < 0)
			return hostfail();
		memcpy(&h, l->buf, sizeof h);
	} while (n < (long) sizeof h || h.seq != 0 || h.session == l->last);
	*addrlen = len;
	if (!(p = add(l->fd, 0)))
		return INVALID_SOCKET;
	l->last = p->session = h.session;
	memcpy(p->buf, l->buf, n);
	take(p, n);
	return p->handle;
}

int ws_send(uint32_t s, const char *buf, int len, int flags) {
	struct sock *p = find(s);
	if (!p)
		return -1;
	if (!p->connected)
		return fail(WSAENOTCONN);
	for (int i = 0; i < len; i += CHUNK) {
		size_t n = len - i < CHUNK ? len - i : CHUNK;
		sendhdr(p, buf + i, n);
		if (p->rate) {
			struct timespec now;
			clock_gettime(CLOCK_MONOTONIC, &now);
			if (p->due.tv_sec < now.tv_sec || (p->due.tv_sec == now.tv_sec && p->due.tv_nsec < now.tv_nsec))
				p->due = now;
			p->due.tv_nsec += (sizeof(struct hdr) + n) * 8000000L / p->rate;
			p->due.tv_sec += p->due.tv_nsec / 1000000000L;
			p->due.tv_nsec %= 1000000000L;
			/* A signal (the runtime's GC stops threads by one) cuts the sleep short. */
			while (clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &p->due, NULL) == EINTR)
				;
		}
	}
	return len;
}

/* Returns the session's next bytes in order, 0 once the sender has closed. */
int ws_recv(uint32_t s, char *buf, int len, int flags) {
	struct sock *p = find(s);
	if (!p)
		return -1;
	while (p->off == p->len && !p->ended) {
		long n = syscall(SYS_recvfrom, p->fd, p->buf, sizeof p->buf, 0, NULL, NULL);
		if (n < 0)
			return hostfail();
		if (take(p, n))
			return -1;
	}
	if ((size_t) len > p->len - p->off)
		len = p->len - p->off;
	memcpy(buf, p->buf + p->off, len);
	p->off += len;
	return len;
}

/* Only the sender's rate (RM_RATE_WINDOW_SIZE) is kept; the window sizes have no use here. */
int ws_setsockopt(uint32_t s, int level, int optname, const void *optval, int optlen) {
	struct sock *p = find(s);
	if (!p)
		return -1;
	if (level != IPPROTO_RM || optname != RM_RATE_WINDOW_SIZE || optlen < (int) sizeof(struct rm_send_window))
		return fail(WSAENOPROTOOPT);
	p->rate = ((const struct rm_send_window *) optval)->RateKbitsPerSec;
	return 0;
}

/* A sender's close ends its session: the FIN goes out three times, as datagrams may be lost. */
int ws_closesocket(uint32_t s) {
	struct sock *p = find(s);
	if (!p)
		return -1;
	if (p->connected)
		for (int i = 0; i < 3; i++) {
			sendhdr(p, "", 0);
			p->seq--;
		}
	if (p->owner)
		close(p->fd);
	pthread_mutex_lock(&lock);
	socks[s % SLOTS] = NULL;
	pthread_mutex_unlock(&lock);
	free(p);
	return 0;
}

uint16_t ws_htons(uint16_t x) {
	return __builtin_bswap16(x);
}

uint32_t ws_htonl(uint32_t x) {
	return __builtin_bswap32(x);
}
