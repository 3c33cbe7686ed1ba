#!/usr/bin/env python3
"""Stand-in for an instrument's Ethernet card (a device): serves the command frames that
InstrumentCommunications sends, for one instrument whose flash header is read from a firmware
file and whose serial number is given.

    python3 stubs/instrument.py PORT SFTFILE SERIAL [POWERCYCLESECONDS]

PUT /Upload takes one frame: command (UInt16), total length (UInt16), data, checksum (UInt16, the
16-bit sum of all bytes before it), little-endian. GET /Respond answers the last command.
With POWERCYCLESECONDS, a load through the boot loader (START_BOOTLOADER to BOOT_FINISH) leaves the
unit answering nothing until its power is cycled, which here happens that many seconds later.
"""
import struct
import sys
import time
from http.server import BaseHTTPRequestHandler, HTTPServer

GET_INFO, BOOT_HEADER, BOOT_RECORD, BOOT_FINISH = 0x06, 0x0D, 0x21, 0x24
VISUAL_IDENTIFY_ON, START_BOOTLOADER = 0x28, 0xFE
NUMBERS = ('productID', 'prodIDExt', 'LoadAddress', 'EndAddress', 'EntryAddress')


def read_fixed(data):
    """The fixed 284-byte layout: strings at 8, 92 and 176, numbers from 260, flag at 280."""
    data = data[:284].ljust(284, b'\0')
    header = dict(zip(('IMGcheckField', 'FILEcheckField'), struct.unpack_from('<II', data, 0)))
    for name, offset in (('ProdName', 8), ('Version', 92), ('SerialNumber', 176)):
        header[name] = data[offset:offset + 84].rstrip(b'\0')
    header.update(zip(NUMBERS, struct.unpack_from('<5I', data, 260)))
    header['ItisApplication'] = data[280] != 0
    return header


def read_compact(data):
    """The compact layout: each string carries a 2-byte length prefix and its terminating NUL."""
    header = dict(zip(('IMGcheckField', 'FILEcheckField'), struct.unpack_from('<II', data, 0)))
    index = 8
    for name in ('ProdName', 'Version', 'SerialNumber'):
        (length,) = struct.unpack_from('<H', data, index)
        header[name] = data[index + 2:index + 2 + length].rstrip(b'\0')
        index += 2 + length
    header.update(zip(NUMBERS, struct.unpack_from('<5I', data, index)))
    header['ItisApplication'] = data[index + 20] != 0
    return header


def write_compact(header):
    out = struct.pack('<II', header['IMGcheckField'], header['FILEcheckField'])
    for name in ('ProdName', 'Version', 'SerialNumber'):
        text = header[name] + b'\0'
        out += struct.pack('<H', len(text)) + text
    out += struct.pack('<5I', *(header[name] for name in NUMBERS))
    return out + struct.pack('<I', 1 if header['ItisApplication'] else 0)


def frame(command, data=b''):
    body = struct.pack('<HH', command, len(data) + 6) + data
    return body + struct.pack('<H', sum(body) & 0xFFFF)


class Instrument(BaseHTTPRequestHandler):
    wbufsize = 1 << 16  # headers leave with the first piece of the body
    header = None
    held_header = None
    image_bytes = 0
    last_command = None
    power_cycle_seconds = 0
    in_boot_loader = False
    down_until = 0

    def log_message(self, format, *args):
        pass

    def answer(self, status, body=b''):
        self.send_response(status)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        # A body leaves in two pieces, as the network often delivers a few hundred bytes.
        half = len(body) // 2
        if half:
            self.wfile.write(body[:half])
            self.wfile.flush()
            time.sleep(0.05)
        self.wfile.write(body[half:])

    def do_PUT(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        if time.time() < self.down_until:
            return self.answer(503)
        if self.path != '/Upload' or len(body) < 6:
            return self.answer(400)
        command, length = struct.unpack_from('<HH', body, 0)
        if length != len(body) or struct.unpack_from('<H', body, len(body) - 2)[0] != sum(body[:-2]) & 0xFFFF:
            print('refused frame: bad length or checksum', flush=True)
            return self.answer(400)
        data = body[4:-2]
        cls = type(self)
        if command == GET_INFO:
            print('GET_INFO', flush=True)
        elif command == VISUAL_IDENTIFY_ON:
            print('VISUAL_IDENTIFY_ON: blinks for %d s' % struct.unpack('<i', data[:4]), flush=True)
        elif command == START_BOOTLOADER:
            print('START_BOOTLOADER', flush=True)
            cls.image_bytes = 0
            cls.in_boot_loader = True
        elif command == BOOT_HEADER:
            cls.held_header = read_compact(data)
            print('BOOT_HEADER: %s %s' % (cls.held_header['ProdName'].decode('latin-1'),
                                          cls.held_header['Version'].decode('latin-1')), flush=True)
        elif command == BOOT_RECORD:
            cls.image_bytes += len(data)
            print('BOOT_RECORD: %d bytes' % len(data), flush=True)
        elif command == BOOT_FINISH:
            if cls.held_header is not None:
                cls.header, cls.held_header = cls.held_header, None
            print('BOOT_FINISH: %d image bytes, now %s' % (cls.image_bytes, cls.header['Version'].decode('latin-1')), flush=True)
            cls.image_bytes = 0
            if cls.in_boot_loader and cls.power_cycle_seconds:
                print('waits for a power cycle', flush=True)
                cls.down_until = time.time() + cls.power_cycle_seconds
            cls.in_boot_loader = False
        else:
            print('refused command 0x%02X' % command, flush=True)
            return self.answer(400)
        cls.last_command = command
        self.answer(200)

    def do_GET(self):
        if time.time() < self.down_until:
            return self.answer(503)
        if self.path != '/Respond' or self.last_command is None:
            return self.answer(400)
        data = write_compact(self.header) if self.last_command == GET_INFO else b''
        self.answer(200, frame(self.last_command, data))


def main():
    port, sftfile, serial = int(sys.argv[1]), sys.argv[2], sys.argv[3]
    with open(sftfile, 'rb') as f:
        Instrument.header = read_fixed(f.read(284))
    Instrument.header['SerialNumber'] = serial.encode('latin-1')
    Instrument.power_cycle_seconds = float(sys.argv[4]) if len(sys.argv) > 4 else 0
    server = HTTPServer(('127.0.0.1', port), Instrument)
    print('instrument %s %s on 127.0.0.1:%d' % (Instrument.header['ProdName'].decode('latin-1'),
                                                Instrument.header['Version'].decode('latin-1'), port), flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
