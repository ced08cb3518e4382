#!/usr/bin/env python3
"""Stand-in for the payment gateways of Mellat, Parsian and City banks (billing services), on 127.0.0.1.

It speaks the web-service calls that BankMellat, BankParsian and CityBank send (POST /mellat, /parsian,
/city) and answers unpaid: a pay request gets a new reference, and verify, inquiry, settle and enquiry
refuse it until a test marks it paid with its own call, POST /test/paid?bank=...&ref=...[&amount=...],
which answers Mellat's SaleReferenceId. An unknown reference is always refused. It does no payment and
keeps everything in memory.

    python3 stubs/bank_gateways.py 18731
"""
import random
import sys
import threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

ENVELOPE = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"'
            ' xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">'
            '<soap:Body{0}>{1}</soap:Body></soap:Envelope>')
ENCODED = ' soap:encodingStyle="http://schemas.xmlsoap.org/soap/encoding/"'

lock = threading.Lock()
mellat = {}    # RefId: {order, amount, sale_reference, verified, settled, reversed}
parsian = {}   # authority: {order, amount, paid}
city = {}      # RefNum: amount, for receipts a payer has paid


def mellat_call(method, a):
    if method == "bpPayRequest":
        if any(p["order"] == a["orderId"] for p in mellat.values()):
            return "41"
        ref = "%016X" % random.getrandbits(64)
        mellat[ref] = {"order": a["orderId"], "amount": a["amount"], "sale_reference": None,
                       "verified": False, "settled": False, "reversed": False}
        return "0," + ref
    payment = next((p for p in mellat.values() if p["sale_reference"] is not None and p["order"] == a["saleOrderId"]
                    and p["sale_reference"] == a["saleReferenceId"] and not p["reversed"]), None)
    if payment is None:
        return "42"
    if method == "bpVerifyRequest":
        if payment["verified"]:
            return "43"
        payment["verified"] = True
        return "0"
    if method == "bpInquiryRequest":
        return "0" if payment["verified"] else "44"
    if method == "bpSettleRequest":
        if not payment["verified"]:
            return "44"
        if payment["settled"]:
            return "45"
        payment["settled"] = True
        return "0"
    if method == "bpReversalRequest":
        if payment["settled"]:
            return "45"
        payment["reversed"] = True
        return "0"
    return None


def parsian_call(method, a):
    if method == "PinPaymentRequest":
        authority = str(random.randint(10 ** 9, 10 ** 12))
        parsian[authority] = {"order": a["orderId"], "amount": a["amount"], "paid": False}
        return {"authority": authority, "status": "0"}
    if method == "PinPaymentEnquiry":
        payment = parsian.get(a["authority"])
        return {"status": "0" if payment and payment["paid"] else "1"}
    if method == "PinReversal":
        payment = next((p for p in parsian.values() if p["order"] == a["orderToReversal"] and p["paid"]), None)
        if payment is None:
            return {"status": "1"}
        payment["paid"] = False
        return {"status": "0"}
    return None


def city_call(method, a):
    if method == "verifyTransaction":
        return city.get(a["String_1"], "-14")
    return None


def mark_paid(bank, ref, amount):
    if bank == "mellat" and ref in mellat:
        mellat[ref]["sale_reference"] = str(random.randint(10 ** 9, 10 ** 10))
        return mellat[ref]["sale_reference"]
    if bank == "parsian" and ref in parsian:
        parsian[ref]["paid"] = True
        return ref
    if bank == "city" and amount:
        city[ref] = amount
        return ref
    return None


class Gateway(BaseHTTPRequestHandler):
    def do_POST(self):
        url = urlparse(self.path)
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        with lock:
            if url.path == "/test/paid":
                query = {k: v[0] for k, v in parse_qs(url.query).items()}
                answer = mark_paid(query.get("bank"), query.get("ref"), query.get("amount"))
                return self.reply(404 if answer is None else 200, answer or "unknown reference", "text/plain")
            call = ET.fromstring(body).find("{http://schemas.xmlsoap.org/soap/envelope/}Body")[0]
            method = call.tag.split("}")[-1]
            args = {child.tag.split("}")[-1]: child.text or "" for child in call}
            if url.path == "/mellat":
                result = mellat_call(method, args)
                xml = ('<ns2:{0}Response xmlns:ns2="http://interfaces.core.sw.bps.com/"><return>{1}</return>'
                       '</ns2:{0}Response>').format(method, result)
                encoding = ""
            elif url.path == "/parsian":
                result = parsian_call(method, args)
                xml = '<{0}Response xmlns="http://tempuri.org/">{1}</{0}Response>'.format(
                    method, "".join("<{0}>{1}</{0}>".format(k, v) for k, v in (result or {}).items()))
                encoding = ""
            elif url.path == "/city":
                result = city_call(method, args)
                xml = ('<ns0:{0}Response xmlns:ns0="urn:Foo"><result xsi:type="xsd:double">{1}</result>'
                       '</ns0:{0}Response>').format(method, result)
                encoding = ENCODED
            else:
                result = None
        if result is None:
            return self.reply(404, "no such call", "text/plain")
        self.reply(200, ENVELOPE.format(encoding, xml), "text/xml; charset=utf-8")

    def reply(self, status, text, content_type):
        body = text.encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 18731), Gateway).serve_forever()
