/* Stand-in for the vendor's native library "base", the node client of a bandwidth-sharing
   network. It relays no traffic and talks to no server: it keeps each client's state,
   refuses calls out of order and reports through the log and status callbacks.
   It earns nothing, so traffic, requests, balance and earnings read 0.
   Every call returns 0 for success and -1 for failure, with the reason kept for
   base_last_error_message. */
#include <stdarg.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef struct { int64_t inbound_traffic, outgoing_traffic, requests_count; } base_client_statistics;
typedef struct { double ballance, earn_last_30_days; } base_ballance_statistics;
typedef struct { int billing_hours, billing_minutes; } base_content_delivery_statistics;
typedef void (*base_log_callback)(void *user_data, const char *message);
typedef void (*base_status_callback)(void *user_data, int status, const char *bind_ip);

typedef struct
{
    char *token, *device_id, *name, *bind_ip, *bind_device_id;
    bool started, accepting, delivering;
    time_t delivery_start;
} base_client;

static bool initialised, logging;
static char last_error[256];
static base_log_callback log_callback;
static void *log_user_data;
static base_status_callback status_callback;
static void *status_user_data;

static int fail(const char *reason)
{
    snprintf(last_error, sizeof last_error, "%s", reason);
    return -1;
}

static void say(const char *format, ...)
{
    char message[512];
    va_list args;
    if (!logging || !log_callback)
        return;
    va_start(args, format);
    vsnprintf(message, sizeof message, format, args);
    va_end(args);
    log_callback(log_user_data, message);
}

static void report(base_client *client, int status)
{
    if (status_callback)
        status_callback(status_user_data, status, client->bind_ip ? client->bind_ip : "");
}

static void keep(char **field, const char *value)
{
    free(*field);
    *field = strdup(value ? value : "");
}

const char *base_last_error_message(void)
{
    return last_error;
}

void base_init(void)
{
    initialised = true;
}

void *base_client_new(const char *token, const char *device_id)
{
    base_client *client;
    if (!initialised)
    {
        fail("base_init has not been called");
        return NULL;
    }
    if (!token || !*token || !device_id || !*device_id)
    {
        fail("token and device id must not be empty");
        return NULL;
    }
    client = calloc(1, sizeof *client);
    keep(&client->token, token);
    keep(&client->device_id, device_id);
    say("client created for device %s", device_id);
    return client;
}

void base_client_free(base_client *client)
{
    if (!client)
        return;
    free(client->token);
    free(client->device_id);
    free(client->name);
    free(client->bind_ip);
    free(client->bind_device_id);
    free(client);
}

int base_client_set_name(base_client *client, const char *name)
{
    keep(&client->name, name);
    say("name set to %s", client->name);
    return 0;
}

int base_client_set_bind_ip(base_client *client, const char *ip)
{
    keep(&client->bind_ip, ip);
    say("bound to %s", client->bind_ip);
    return 0;
}

int base_client_set_device_id_for_bind_ip(base_client *client, const char *bind_ip, const char *device_id)
{
    if (!client->bind_ip || !bind_ip || strcmp(client->bind_ip, bind_ip) != 0)
        return fail("that IP is not the bound one");
    keep(&client->bind_device_id, device_id);
    say("device %s set for %s", client->bind_device_id, client->bind_ip);
    return 0;
}

int base_client_start(base_client *client)
{
    if (client->started)
        return fail("client already started");
    client->started = true;
    say("client started");
    report(client, 1);
    return 0;
}

int base_client_stop(base_client *client)
{
    if (!client->started)
        return fail("client is not started");
    client->started = client->accepting = client->delivering = false;
    say("client stopped");
    report(client, 0);
    return 0;
}

int base_client_start_accept(base_client *client)
{
    if (!client->started)
        return fail("client is not started");
    if (client->accepting)
        return fail("client already accepts traffic");
    client->accepting = true;
    say("accepting traffic");
    say("Certification successful. sendHeartBeat");
    return 0;
}

int base_client_end_accept(base_client *client)
{
    if (!client->accepting)
        return fail("client does not accept traffic");
    client->accepting = client->delivering = false;
    say("no longer accepting traffic");
    return 0;
}

int base_client_start_accept_content_delivery(base_client *client)
{
    if (!client->accepting)
        return fail("client does not accept traffic");
    if (client->delivering)
        return fail("content delivery already started");
    client->delivering = true;
    client->delivery_start = time(NULL);
    say("accepting content delivery");
    return 0;
}

int base_client_get_statistics(base_client *client, base_client_statistics *stats)
{
    (void)client;
    memset(stats, 0, sizeof *stats);
    return 0;
}

int base_client_get_ballance(base_client *client, base_ballance_statistics *stats)
{
    (void)client;
    memset(stats, 0, sizeof *stats);
    return 0;
}

int base_client_get_content_delivery_statistics(base_client *client, base_content_delivery_statistics *stats)
{
    long seconds = client->delivering ? (long)(time(NULL) - client->delivery_start) : 0;
    stats->billing_hours = (int)(seconds / 3600);
    stats->billing_minutes = (int)(seconds / 60 % 60);
    return 0;
}

void base_set_logging_enabled(bool enabled)
{
    logging = enabled;
}

void base_set_log_callback(base_log_callback callback, void *user_data)
{
    log_callback = callback;
    log_user_data = user_data;
}

void base_set_status_callback(base_status_callback callback, void *user_data)
{
    status_callback = callback;
    status_user_data = user_data;
}
