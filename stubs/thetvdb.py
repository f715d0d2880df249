#!/usr/bin/env python3
"""Stand-in for TheTVDB's XML API, which can't be reached here: a small working replacement.

python3 stubs/thetvdb.py COMMAND... serves on 127.0.0.1 at a free port, runs COMMAND with http_proxy
pointing at itself, so that the add-in's fixed URLs reach it unchanged, and ends with COMMAND's exit
code. Every answer is computed from the made-up records in stubs/thetvdb/<id>/: <lang>.xml,
actors.xml and banners.xml."""
import io
import os
import re
import subprocess
import sys
import threading
import zipfile
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

RECORDS = os.path.join(os.path.dirname(os.path.abspath(__file__)), "thetvdb")
ARCHIVE = re.compile(r"/api/[^/]+/series/(\w+)/all/(\w+)\.zip")


def languages(serie):
    """Each language file of a series, as (language, its Series element)."""
    folder = os.path.join(RECORDS, serie)
    return [(name[:-4], ET.parse(os.path.join(folder, name)).find("Series"))
            for name in sorted(os.listdir(folder)) if name not in ("actors.xml", "banners.xml")]


def search(name):
    """Each series whose name in any language holds name, ignoring case, once a language."""
    data = ET.Element("Data")
    for serie in sorted(os.listdir(RECORDS)):
        found = languages(serie)
        if any(name.lower() in series.findtext("SeriesName", "").lower() for _, series in found):
            for language, series in found:
                result = ET.SubElement(data, "Series")
                ET.SubElement(result, "language").text = language
                for tag in ("id", "SeriesName", "banner", "Overview", "FirstAired"):
                    ET.SubElement(result, tag).text = series.findtext(tag)
    return ET.tostring(data, encoding="utf-8")


def archive(serie, language):
    """The series' record in language, its actors and banners, zipped."""
    body = io.BytesIO()
    with zipfile.ZipFile(body, "w") as zip:
        for name in (language + ".xml", "actors.xml", "banners.xml"):
            zip.write(os.path.join(RECORDS, serie, name), name)
    return body.getvalue()


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        # Through a proxy, the path is the whole URL.
        url = urlsplit(self.path)
        match = ARCHIVE.fullmatch(url.path)
        if url.path == "/api/GetSeries.php":
            body = search(parse_qs(url.query).get("seriesname", [""])[0])
        elif match and os.path.isfile(os.path.join(RECORDS, *match.groups()) + ".xml"):
            body = archive(*match.groups())
        else:
            return self.send_error(404)
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", 0), Handler)
    threading.Thread(target=server.serve_forever, daemon=True).start()
    environment = dict(os.environ, http_proxy="http://127.0.0.1:%d" % server.server_port)
    environment.pop("no_proxy", None)
    sys.exit(subprocess.call(sys.argv[1:], env=environment))
