#!/usr/bin/env python3
# Stand-in for the Intel AMT firmware's SOAP services (RemoteControl, GeneralInfo, NetworkTime,
# NetworkAdministration, SecurityAdministration, WirelessConfiguration, CircuitBreaker) that the
# module's SOAP proxies call on port 16992. It listens on 127.0.0.1 only, never contacts any other
# machine, and answers every call from the device state it keeps in memory (and, with --state,
# in a JSON file).
"""Intel AMT device stand-in.

    python3 stubs/amt/amt_device.py [--port 16992] [--user admin --password P@ssw0rd]
                                    [--power on|off] [--core-version 3.2.1] [--max-profiles 16]
                                    [--wired-address 127.0.0.1] [--wireless-address 127.0.0.2]
                                    [--state FILE]

Requests must carry HTTP Digest authentication for the AMT user; anything else gets 401.
With --state FILE the device state is loaded from FILE when it exists (the other options then
only set what the file lacks) and written back after every call.
"""
import argparse
import base64
import hashlib
import hmac
import json
import os
import re
import secrets
import sys
import threading
import time
import uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

SOAP_ENV = "http://schemas.xmlsoap.org/soap/envelope/"
BASE = "http://schemas.intel.com/platform/client/"
# URL path -> (XML namespace of the service, name of its status element)
SERVICES = {
    "/RemoteControlService": (BASE + "RemoteControl/2004/01", "StatusCode"),
    "/GeneralInfoService": (BASE + "GeneralInfo/2004/01", "StatusCode"),
    "/NetworkTimeService": (BASE + "NetworkTime/2004/01", "StatusCode"),
    "/NetworkAdministrationService": (BASE + "NetworkAdministration/2004/01", "StatusCode"),
    "/SecurityAdministrationService": (BASE + "SecurityAdministration/2004/01", "StatusCode"),
    "/WirelessConfigurationService": (BASE + "WirelessConfiguration/2006/01", "Status"),
    "/CircuitBreakerService": (BASE + "CircuitBreaker/2004/01", "Status"),
}
REALM = "Digest:AMT"

# PT status codes, the values of AMTConstants.INTEL_PT_STATUS.
SUCCESS, INTERNAL_ERROR, NOT_PERMITTED = 0x0, 0x1, 0x10
MAX_LIMIT_REACHED, INVALID_PARAMETER = 0x23, 0x24
UNSUPPORTED_OEM_NUMBER, INVALID_COMMAND, INVALID_HANDLE = 0x801, 0x803, 0x805
IN_USE, DUPLICATE, NOT_FOUND = 0x808, 0x80A, 0x814

S0, S5 = 0, 5                       # system power states: on, soft off
RESET, POWER_UP, POWER_DOWN, POWER_CYCLE_RESET = 0x10, 0x11, 0x12, 0x13
IANA_NUMBERS = (0x157, 0x11C6)      # Intel, ASF
LINK_POLICY_BITS = 0x1F             # S0/AC, Sx/AC (three bits), S0/DC
MAX_CB_FILTERS, MAX_CB_POLICIES = 32, 8
HARDWARE_IDS = (0, 1)               # circuit-breaker interfaces: wired, wireless


class Fault(Exception):
    pass


def local(tag):
    return tag.rsplit("}", 1)[-1]


def child(el, name):
    if el is not None:
        for c in el:
            if local(c.tag) == name:
                return c
    return None


def text(el, name, default=None):
    c = child(el, name)
    return default if c is None else (c.text or "").strip()


def number(el, name, default=None):
    value = text(el, name)
    if value is None:
        if default is None:
            raise Fault("missing element " + name)
        return default
    try:
        return int(value)
    except ValueError:
        raise Fault("element %s is not a number" % name)


def to_xml(items):
    out = []
    for name, value in items:
        if isinstance(value, list):
            value = to_xml(value)
        elif isinstance(value, bool):
            value = "true" if value else "false"
        else:
            value = escape(str(value))
        out.append("<%s>%s</%s>" % (name, value, name))
    return "".join(out)


def ip_to_uint(address):
    a = [int(x) for x in address.split(".")]
    return (a[0] << 24) | (a[1] << 16) | (a[2] << 8) | a[3]


def uint_to_ip(value):
    return ".".join(str((value >> s) & 0xFF) for s in (24, 16, 8, 0))


def valid_ip(address):
    parts = (address or "").split(".")
    return len(parts) == 4 and all(p.isdigit() and int(p) <= 255 for p in parts)


def initial_state(args):
    packages = ["ON in S0", "ON in S0, S3", "ON in S0, S3, S4-5"]
    return {
        "power": S0 if args.power == "on" else S5,
        "boots": 0,
        "core_version": args.core_version,
        "clock_offset": 0.0,
        "last_ta0": None,
        "interfaces": {
            "0": {"description": "Wired LAN interface", "mac": "00-15-58-2A-10-01",
                  "mode": "SHARED_MAC_ADDRESS", "link_policy": 0x1F, "dhcp": True,
                  "ipv4": [args.wired_address, "255.0.0.0", "127.0.0.1", "127.0.0.1", "0.0.0.0"]},
            "1": {"description": "Wireless LAN interface", "mac": "00-15-58-2A-10-02",
                  "mode": "SEPARATE_MAC_ADDRESS", "link_policy": 0x11, "dhcp": True,
                  "ipv4": [args.wireless_address, "255.0.0.0", "127.0.0.1", "127.0.0.1", "0.0.0.0"]},
        },
        "pending": {},
        "power_packages": [{"guid": str(uuid.uuid5(uuid.NAMESPACE_URL, "amt-power-package:" + p)), "name": p}
                           for p in packages],
        "max_profiles": args.max_profiles,
        "profiles": [],
        "cb": {"next_handle": 1, "filters": {}, "policies": {}, "enabled": {}},
    }


class Device:
    def __init__(self, args):
        self.lock = threading.Lock()
        self.state_file = args.state
        self.st = initial_state(args)
        if self.state_file and os.path.exists(self.state_file):
            with open(self.state_file) as f:
                self.st.update(json.load(f))

    def save(self):
        if self.state_file:
            tmp = self.state_file + ".tmp"
            with open(tmp, "w") as f:
                json.dump(self.st, f, indent=1)
            os.replace(tmp, self.state_file)

    def call(self, service, op, req):
        handler = getattr(self, service.strip("/").replace("Service", "_") + op, None)
        if handler is None:
            raise Fault("operation %s is not supported by %s" % (op, service))
        with self.lock:
            status, items = handler(req)
            self.save()
        return status, items

    # ---- RemoteControl ----
    def RemoteControl_GetSystemPowerState(self, req):
        return SUCCESS, [("SystemPowerState", self.st["power"])]

    def RemoteControl_RemoteControl(self, req):
        command, iana = number(req, "Command"), number(req, "IanaOemNumber")
        if iana not in IANA_NUMBERS:
            return UNSUPPORTED_OEM_NUMBER, []
        on = self.st["power"] == S0
        if command not in (RESET, POWER_UP, POWER_DOWN, POWER_CYCLE_RESET):
            return INVALID_COMMAND, []
        if on == (command == POWER_UP):
            # Power-up needs a system that is off; every other command needs one that is on.
            return NOT_PERMITTED, []
        self.st["power"] = S5 if command == POWER_DOWN else S0
        if command != POWER_DOWN:
            self.st["boots"] += 1
        return SUCCESS, []

    # ---- GeneralInfo ----
    def GeneralInfo_GetCoreVersion(self, req):
        return SUCCESS, [("Version", self.st["core_version"])]

    # ---- NetworkTime: the clock runs with real time from the last value set ----
    def clock(self):
        return time.time() + self.st["clock_offset"]

    def NetworkTime_GetLowAccuracyTimeSynch(self, req):
        self.st["last_ta0"] = int(self.clock())
        return SUCCESS, [("Ta0", self.st["last_ta0"])]

    def NetworkTime_SetHighAccuracyTimeSynch(self, req):
        ta0, tm1, tm2 = number(req, "Ta0"), number(req, "Tm1"), number(req, "Tm2")
        if ta0 != self.st["last_ta0"] or tm2 < tm1:
            return INVALID_PARAMETER, []
        # Half of the round trip not spent in the console is the delay of one message.
        delay = max(0.0, ((self.clock() - ta0) - (tm2 - tm1)) / 2)
        self.st["clock_offset"] = tm2 + delay - time.time()
        self.st["last_ta0"] = None
        return SUCCESS, []

    # ---- NetworkAdministration: settings are staged until CommitChanges ----
    def NetworkAdministration_EnumerateInterfaces(self, req):
        return SUCCESS, [("InterfaceHandles", h) for h in sorted(self.st["interfaces"], key=int)]

    def NetworkAdministration_GetInterfaceSettings(self, req):
        i = self.st["interfaces"].get(str(number(req, "InterfaceHandle")))
        if i is None:
            return INVALID_HANDLE, []
        names = ["LocalAddress", "SubnetMask", "DefaultGatewayAddress", "PrimaryDnsAddress", "SecondaryDnsAddress"]
        return SUCCESS, [("InterfaceDescriptor", [
            ("HardwareAddressDescription", i["description"]), ("MACAddress", i["mac"]),
            ("InterfaceMode", i["mode"]), ("LinkPolicy", i["link_policy"]), ("DhcpEnabled", i["dhcp"]),
            ("IPv4Parameters", [(n, ip_to_uint(a)) for n, a in zip(names, i["ipv4"])])])]

    def NetworkAdministration_SetInterfaceSettings(self, req):
        handle = str(number(req, "InterfaceHandle"))
        if handle not in self.st["interfaces"]:
            return INVALID_HANDLE, []
        desc = child(req, "InterfaceDescriptor")
        mode, policy = text(desc, "InterfaceMode"), number(desc, "LinkPolicy")
        if mode not in ("SEPARATE_MAC_ADDRESS", "SHARED_MAC_ADDRESS") or policy & ~LINK_POLICY_BITS:
            return INVALID_PARAMETER, []
        if self.st["interfaces"][handle]["description"].startswith("Wireless") and mode != "SEPARATE_MAC_ADDRESS":
            return INVALID_PARAMETER, []
        change = {"mode": mode, "link_policy": policy}
        ipv4 = child(desc, "IPv4Parameters")
        if ipv4 is not None:
            change["ipv4"] = [uint_to_ip(number(ipv4, n, 0)) for n in
                              ("LocalAddress", "SubnetMask", "DefaultGatewayAddress", "PrimaryDnsAddress", "SecondaryDnsAddress")]
            change["dhcp"] = False
        self.st["pending"].setdefault(handle, {}).update(change)
        return SUCCESS, []

    # ---- SecurityAdministration ----
    def SecurityAdministration_CommitChanges(self, req):
        for handle, change in self.st["pending"].items():
            self.st["interfaces"][handle].update(change)
        self.st["pending"] = {}
        return SUCCESS, []

    def SecurityAdministration_EnumeratePowerPackages(self, req):
        return SUCCESS, [("PolicyGUID", base64.b64encode(uuid.UUID(p["guid"]).bytes_le).decode())
                         for p in self.st["power_packages"]]

    def SecurityAdministration_GetPowerPackage(self, req):
        try:
            guid = str(uuid.UUID(bytes_le=base64.b64decode(text(req, "PolicyGUID", ""))))
        except ValueError:
            return INVALID_PARAMETER, []
        for p in self.st["power_packages"]:
            if p["guid"] == guid:
                return SUCCESS, [("PolicyDescriptor", p["name"])]
        return INVALID_PARAMETER, []

    # ---- WirelessConfiguration ----
    def radio_on(self):
        policy = self.st["interfaces"]["1"]["link_policy"]
        return bool(policy & (0x01 if self.st["power"] == S0 else 0x0E))

    def active_profile(self):
        if not self.radio_on() or not self.st["profiles"]:
            return None
        return min(self.st["profiles"], key=lambda p: p["priority"])["name"]

    def find_profile(self, name):
        return next((p for p in self.st["profiles"] if p["name"] == name), None)

    @staticmethod
    def parse_profile(el):
        """The profile as stored, or None when the firmware would refuse it."""
        security = child(el, "Security")
        kind = security[0] if security is not None and len(security) else None
        encryption = kind[0] if kind is not None and len(kind) else None
        key = encryption[0] if encryption is not None and len(encryption) else None
        try:
            ssid = base64.b64decode(text(el, "SSID", ""), validate=True)
            priority = number(el, "Priority")
        except (ValueError, Fault):
            return None
        profile = {"name": text(el, "ProfileName", ""), "priority": priority,
                   "ssid": base64.b64encode(ssid).decode(),
                   "security": local(kind.tag) if kind is not None else None,
                   "encryption": local(encryption.tag) if encryption is not None else None,
                   "key_type": local(key.tag) if key is not None else None,
                   "key": (key.text or "").strip() if key is not None else ""}
        if not 0 < len(profile["name"]) <= 32 or not 0 < len(ssid) <= 32 or not 0 <= priority <= 255:
            return None
        if profile["security"] not in ("WPA", "RSN") or \
                profile["encryption"] not in ("DataEncryptionTKIP", "DataEncryptionCCMP"):
            return None
        if profile["key_type"] == "PassPhrase":
            return profile if 8 <= len(profile["key"]) <= 63 and profile["key"].isprintable() else None
        if profile["key_type"] == "RawKey":
            try:
                return profile if len(base64.b64decode(profile["key"])) == 32 else None
            except ValueError:
                return None
        return None

    def WirelessConfiguration_AddWirelessProfile(self, req):
        profile = self.parse_profile(child(req, "Profile"))
        if profile is None:
            return INVALID_PARAMETER, []
        if self.find_profile(profile["name"]):
            return DUPLICATE, []
        if len(self.st["profiles"]) >= self.st["max_profiles"]:
            return MAX_LIMIT_REACHED, []
        self.st["profiles"].append(profile)
        return SUCCESS, []

    def WirelessConfiguration_UpdateWirelessProfile(self, req):
        profile = self.parse_profile(child(req, "Profile"))
        if profile is None:
            return INVALID_PARAMETER, []
        old = self.find_profile(profile["name"])
        if old is None:
            return NOT_FOUND, []
        self.st["profiles"][self.st["profiles"].index(old)] = profile
        return SUCCESS, []

    def WirelessConfiguration_RemoveWirelessProfile(self, req):
        name = text(req, "ProfileName", "")
        profile = self.find_profile(name)
        if profile is None:
            return INTERNAL_ERROR, []   # what the firmware answers for an unknown name
        if name == self.active_profile():
            return IN_USE, []
        self.st["profiles"].remove(profile)
        return SUCCESS, []

    def WirelessConfiguration_EnumerateWirelessProfiles(self, req):
        return SUCCESS, [("ProfilesNames", p["name"]) for p in self.st["profiles"]]

    def WirelessConfiguration_GetWirelessProfile(self, req):
        p = self.find_profile(text(req, "ProfileName", ""))
        if p is None:
            return NOT_FOUND, []
        # The key never leaves the device: the encryption element comes back empty.
        return SUCCESS, [("Profile", [("ProfileName", p["name"]), ("Priority", p["priority"]), ("SSID", p["ssid"]),
                                      ("Security", [(p["security"], [(p["encryption"], [])])])])]

    def WirelessConfiguration_GetWirelessSettings(self, req):
        return SUCCESS, [("WirelessSettings", [("RadioOn", self.radio_on())])]

    # ---- CircuitBreaker: filters, policies, and the policy enabled on each interface ----
    def new_handle(self):
        cb = self.st["cb"]
        cb["next_handle"] += 1
        return cb["next_handle"] - 1

    @staticmethod
    def parse_filter(el):
        packet = child(el, "FilterPacket")
        eth, ip = child(packet, "PacketETH"), child(packet, "PacketIPv4")
        f = {"name": text(el, "FilterName", ""), "direction": number(el, "FilterDirection"),
             "profile": number(el, "FilterProfile")}
        if eth is not None:
            f["eth_type"] = number(eth, "EthernetFrameType")
        elif ip is not None:
            f["ip"] = [number(ip, "IPAddressDirection"), text(ip, "Address"), text(ip, "AddressMask")]
            if f["ip"][0] not in (0, 1) or not valid_ip(f["ip"][1]) or not valid_ip(f["ip"][2]):
                return None
        else:
            return None
        return f if f["direction"] in (0, 1) and 0 <= f["profile"] <= 4 else None

    def policy_xml(self, p):
        return [("PolicyName", p["name"]), ("PolicyPrecedence", p["precedence"])] + \
               [("FilterCreationHandles", h) for h in p["filters"]] + \
               [("DefaultTXFilter", [("BlockAll", p["block_tx"])]), ("DefaultRXFilter", [("BlockAll", p["block_rx"])])]

    def CircuitBreaker_CbFilterCreate(self, req):
        cb = self.st["cb"]
        f = self.parse_filter(child(req, "Filter"))
        if f is None:
            return INVALID_PARAMETER, [("FilterCreationHandle", 0)]
        if len(cb["filters"]) >= MAX_CB_FILTERS:
            return MAX_LIMIT_REACHED, [("FilterCreationHandle", 0)]
        handle = self.new_handle()
        cb["filters"][str(handle)] = f
        return SUCCESS, [("FilterCreationHandle", handle)]

    def CircuitBreaker_CbFilterDelete(self, req):
        cb, handle = self.st["cb"], number(req, "FilterCreationHandle")
        if str(handle) not in cb["filters"]:
            return INVALID_HANDLE, []
        if any(handle in p["filters"] for p in cb["policies"].values()):
            return IN_USE, []
        del cb["filters"][str(handle)]
        return SUCCESS, []

    def CircuitBreaker_CbPolicyCreate(self, req):
        cb, el = self.st["cb"], child(req, "Policy")
        if el is None:
            return INVALID_PARAMETER, [("PolicyCreationHandle", 0)]
        filters = [int(c.text) for c in el if local(c.tag) == "FilterCreationHandles"]
        if any(str(h) not in cb["filters"] for h in filters):
            return INVALID_HANDLE, [("PolicyCreationHandle", 0)]
        if len(cb["policies"]) >= MAX_CB_POLICIES:
            return MAX_LIMIT_REACHED, [("PolicyCreationHandle", 0)]
        block = lambda name: text(child(el, name), "BlockAll", "false") in ("true", "1")
        handle = self.new_handle()
        cb["policies"][str(handle)] = {"name": text(el, "PolicyName", ""), "precedence": number(el, "PolicyPrecedence", 0),
                                       "filters": filters, "block_tx": block("DefaultTXFilter"),
                                       "block_rx": block("DefaultRXFilter")}
        return SUCCESS, [("PolicyCreationHandle", handle)]

    def CircuitBreaker_CbPolicyDelete(self, req):
        cb, handle = self.st["cb"], number(req, "PolicyCreationHandle")
        if str(handle) not in cb["policies"]:
            return INVALID_HANDLE, []
        if handle in cb["enabled"].values():
            return IN_USE, []
        del cb["policies"][str(handle)]
        return SUCCESS, []

    def CircuitBreaker_CbPolicyEnumerate(self, req):
        return SUCCESS, [("PolicyInfos", [("Policy", self.policy_xml(p)), ("PolicyCreationHandle", h)])
                         for h, p in sorted(self.st["cb"]["policies"].items(), key=lambda i: int(i[0]))]

    def CircuitBreaker_CbPolicyEnable(self, req):
        cb, changes = self.st["cb"], {}
        for el in (c for c in req if local(c.tag) == "EnablePolicies"):
            handle = number(el, "PolicyCreationHandle")
            if str(handle) not in cb["policies"]:
                return INVALID_HANDLE, []
            for hw in (int(c.text) for c in el if local(c.tag) == "HardwareID"):
                if hw not in HARDWARE_IDS:
                    return INVALID_PARAMETER, []
                changes[str(hw)] = handle
        cb["enabled"].update(changes)
        return SUCCESS, []

    def CircuitBreaker_CbPolicyDisable(self, req):
        hw = number(req, "HardwareID")
        if hw not in HARDWARE_IDS:
            return INVALID_PARAMETER, []
        self.st["cb"]["enabled"].pop(str(hw), None)
        return SUCCESS, []

    def CircuitBreaker_CbPolicyGetEnabled(self, req):
        return SUCCESS, [("HwPolicies", [("HardwareID", int(hw)), ("PolicyCreationHandle", h)])
                         for hw, h in sorted(self.st["cb"]["enabled"].items())]


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    server_version = "AMT-stand-in"
    nonces = set()

    def read_body(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            body = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0], 16)
                body += self.rfile.read(size)
                self.rfile.readline()
                if size == 0:
                    return body
        return self.rfile.read(int(self.headers.get("Content-Length", 0)))

    def authorized(self):
        header = self.headers.get("Authorization", "")
        if not header.startswith("Digest "):
            return False
        p = {m[0]: m[1] if m[1] else m[2] for m in re.findall(r'(\w+)=(?:"([^"]*)"|([^,\s]*))', header[7:])}
        if p.get("username") != self.server.user or p.get("realm") != REALM or p.get("nonce") not in self.nonces:
            return False
        md5 = lambda s: hashlib.md5(s.encode()).hexdigest()
        ha1 = md5("%s:%s:%s" % (self.server.user, REALM, self.server.password))
        ha2 = md5("%s:%s" % (self.command, p.get("uri", "")))
        if p.get("qop"):
            expected = md5(":".join([ha1, p["nonce"], p.get("nc", ""), p.get("cnonce", ""), p["qop"], ha2]))
        else:
            expected = md5(":".join([ha1, p["nonce"], ha2]))
        return hmac.compare_digest(expected, p.get("response", ""))

    def reply(self, code, body, content_type="text/xml; charset=utf-8", headers=()):
        data = body.encode("utf-8")
        self.send_response(code)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def fault(self, message):
        self.reply(500, '<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body><soap:Fault>'
                        '<faultcode>soap:Client</faultcode><faultstring>%s</faultstring></soap:Fault></soap:Body>'
                        '</soap:Envelope>' % (SOAP_ENV, escape(message)))

    def do_POST(self):
        body = self.read_body()
        if not self.authorized():
            nonce = secrets.token_hex(16)
            if len(self.nonces) > 1000:
                self.nonces.clear()
            self.nonces.add(nonce)
            self.reply(401, "<html><body>401 Unauthorized</body></html>", "text/html",
                       [("WWW-Authenticate", 'Digest realm="%s", nonce="%s", qop="auth"' % (REALM, nonce))])
            return
        service = SERVICES.get(self.path)
        if service is None:
            self.reply(404, "<html><body>404 Not Found</body></html>", "text/html")
            return
        namespace, status_name = service
        try:
            request = child(ET.fromstring(body), "Body")[0]
            if not request.tag.startswith("{%s}" % namespace):
                raise Fault("%s is not an element of %s" % (request.tag, namespace))
            op = local(request.tag)
            status, items = self.server.device.call(self.path, op, request)
        except (ET.ParseError, TypeError, IndexError, ValueError, Fault) as e:
            self.fault(str(e) or "malformed request")
            return
        self.log_message("%s %s -> status 0x%X", self.path, op, status)
        self.reply(200, '<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>'
                        '<%sResponse xmlns="%s">%s</%sResponse></soap:Body></soap:Envelope>'
                   % (SOAP_ENV, op, namespace, to_xml([(status_name, status)] + items), op))

    def log_message(self, fmt, *args):
        sys.stderr.write("amt_device: %s\n" % (fmt % args))


def main():
    parser = argparse.ArgumentParser(description="Intel AMT device stand-in (127.0.0.1 only).")
    parser.add_argument("--port", type=int, default=16992)
    parser.add_argument("--user", default="admin")
    parser.add_argument("--password", default="P@ssw0rd")
    parser.add_argument("--power", choices=["on", "off"], default="on", help="initial power state (S0 or S5)")
    parser.add_argument("--core-version", default="3.2.1", help="firmware core version, e.g. 2.1.0 for an old one")
    parser.add_argument("--max-profiles", type=int, default=16, help="firmware limit of wireless profiles")
    parser.add_argument("--wired-address", default="127.0.0.1")
    parser.add_argument("--wireless-address", default="127.0.0.2")
    parser.add_argument("--state", help="JSON file the device state is loaded from and saved to")
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.daemon_threads = True
    server.device, server.user, server.password = Device(args), args.user, args.password
    sys.stderr.write("amt_device: listening on 127.0.0.1:%d\n" % args.port)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
