// A plain stand-in for the SDK core's HTTP client: HTTP/1.0 GET over a TCP socket to the host and port
// of an http(s) URL (https is fetched as plain HTTP), read to close. Not an HTTP library.
#include "stub.h"
#include <cctype>
#include <netdb.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

bool http_get(const std::string& url, HttpResponse& out, std::string& err) {
    size_t sep = url.find("://");
    if (sep == std::string::npos) { err = "not a URL: " + url; return false; }
    std::string scheme = lower(url.substr(0, sep));
    if (scheme != "http" && scheme != "https") { err = "not an http(s) URL: " + url; return false; }
    size_t start = sep + 3, end = url.find_first_of("/?#", start);
    std::string authority = url.substr(start, end == std::string::npos ? std::string::npos : end - start);
    std::string target = end == std::string::npos ? "/" : url.substr(end);
    target = target.substr(0, target.find('#'));
    if (target.empty() || target[0] != '/') target = "/" + target;
    std::string host = authority, port = scheme == "https" ? "443" : "80";
    size_t colon = authority.rfind(':');
    if (colon != std::string::npos) { host = authority.substr(0, colon); port = authority.substr(colon + 1); }
    if (host.empty()) { err = "no host in URL: " + url; return false; }

    addrinfo hints{}, *res = nullptr;
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host.c_str(), port.c_str(), &hints, &res) != 0 || !res) { err = "cannot resolve " + host; return false; }
    int fd = -1;
    for (addrinfo* a = res; a; a = a->ai_next) {
        fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
        if (fd < 0) continue;
        if (connect(fd, a->ai_addr, a->ai_addrlen) == 0) break;
        close(fd);
        fd = -1;
    }
    freeaddrinfo(res);
    if (fd < 0) { err = "cannot connect to " + authority; return false; }
    timeval tv{15, 0};
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);

    std::string req = "GET " + target + " HTTP/1.0\r\nHost: " + authority + "\r\nAccept: application/json\r\nConnection: close\r\n\r\n";
    for (size_t sent = 0; sent < req.size();) {
        ssize_t n = send(fd, req.data() + sent, req.size() - sent, MSG_NOSIGNAL);
        if (n <= 0) { close(fd); err = "cannot send to " + authority; return false; }
        sent += (size_t)n;
    }
    std::string resp;
    char buf[4096];
    ssize_t n;
    while ((n = recv(fd, buf, sizeof buf, 0)) > 0) resp.append(buf, (size_t)n);
    close(fd);
    if (n < 0) { err = "no answer from " + authority; return false; }

    size_t head = resp.find("\r\n\r\n");
    size_t sp = resp.find(' ');
    if (head == std::string::npos || sp == std::string::npos || resp.compare(0, 5, "HTTP/") != 0) {
        err = "bad HTTP answer from " + authority;
        return false;
    }
    out.status = std::atoi(resp.c_str() + sp + 1);
    out.body = resp.substr(head + 4);
    return true;
}

std::string url_encode(const std::string& s) {
    static const char* hex = "0123456789ABCDEF";
    std::string out;
    for (unsigned char c : s) {
        if (std::isalnum(c) || c == '-' || c == '_' || c == '.' || c == '~') out += (char)c;
        else { out += '%'; out += hex[c >> 4]; out += hex[c & 15]; }
    }
    return out;
}
