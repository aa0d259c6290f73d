#!/usr/bin/env python3
"""Stand-in for the Garveno server's program-update API (the calls that ClientUpdate makes).

It serves one release folder, named on the command line, on 127.0.0.1:
  GET .../ProgramComponents/LastVersion?code=NAME  -> the release's version as a JSON string
  GET .../ProgramComponents/Package?programCode=NAME&version=V
                                                   -> ApiResult JSON holding the VersionPackage
  GET .../ProgramFiles/{id}?hashCode=H             -> the bytes of package item {id}
Any path prefix is accepted (e.g. http://127.0.0.1:5080/api/core/). Package items (folders
with their nested items, files with their hash) are computed from the folder's files on each
call; the hash is the one FileHelper.TestFileHash checks: SHA-256 of the file's bytes as lower
case hexadecimal. A Version.xml in the folder is not served as a package item.

usage: update_server.py RELEASE_FOLDER [--port 5080] [--version 1.0.0]
"""
import argparse
import hashlib
import json
import os
import time
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs


def sha256(path):
    h = hashlib.sha256()
    with open(path, 'rb') as f:
        for chunk in iter(lambda: f.read(65536), b''):
            h.update(chunk)
    return h.hexdigest()


def package_items(root):
    """Answers (tree of items, {id: file path}); ids are numbered in name order from 1."""
    files, counter = {}, [0]

    def walk(folder, parent_id):
        items = []
        for name in sorted(os.listdir(folder)):
            path = os.path.join(folder, name)
            if parent_id == 0 and name == 'Version.xml':
                continue
            counter[0] += 1
            item = {'Id': counter[0], 'ParentId': parent_id, 'Name': name,
                    'Path': os.path.relpath(path, root).replace(os.sep, '\\'),
                    'IsFolder': os.path.isdir(path), 'UpdatePrinciple': 'Default'}
            if item['IsFolder']:
                item['Items'] = walk(path, item['Id'])
            else:
                item['HashCode'] = sha256(path)
                files[item['Id']] = path
            items.append(item)
        return items

    return walk(root, 0), files


class Handler(BaseHTTPRequestHandler):
    def send_json(self, value, status=200):
        body = json.dumps(value).encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlsplit(self.path)
        parts = [p for p in url.path.split('/') if p]
        query = parse_qs(url.query)
        root, version = self.server.release, self.server.version
        if parts[-2:] == ['ProgramComponents', 'LastVersion']:
            self.send_json(version)
        elif parts[-2:] == ['ProgramComponents', 'Package']:
            items, _ = package_items(root)
            release_time = time.strftime('%Y-%m-%dT%H:%M:%S', time.localtime(
                max([os.path.getmtime(root)] + [os.path.getmtime(os.path.join(d, f))
                                                for d, _, fs in os.walk(root) for f in fs])))
            self.send_json({'IsSuccess': True, 'Value': {
                'Id': 1, 'ProgramId': 1, 'Version': version, 'Revision': 0,
                'ReleaseTime': release_time, 'IsCurrentVersion': True, 'Items': items}})
        elif len(parts) >= 2 and parts[-2] == 'ProgramFiles' and parts[-1].isdigit():
            _, files = package_items(root)
            path = files.get(int(parts[-1]))
            wanted = query.get('hashCode', [None])[0]
            if path is None or (wanted and wanted.lower() != sha256(path)):
                self.send_json({'IsSuccess': False, 'ErrorMessage': 'NotFound'}, 404)
                return
            with open(path, 'rb') as f:
                data = f.read()
            self.send_response(200)
            self.send_header('Content-Type', 'application/octet-stream')
            self.send_header('Content-Disposition', 'attachment; filename="%s"' % os.path.basename(path))
            self.send_header('Content-Length', str(len(data)))
            self.end_headers()
            self.wfile.write(data)
        else:
            self.send_json({'IsSuccess': False, 'ErrorMessage': 'NotFound'}, 404)


def main():
    parser = argparse.ArgumentParser(description='Stand-in for the program-update API.')
    parser.add_argument('release', help='folder holding the release files')
    parser.add_argument('--port', type=int, default=5080)
    parser.add_argument('--version', default='1.0.0', help='version the release is served as')
    args = parser.parse_args()
    server = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
    server.release, server.version = os.path.abspath(args.release), args.version
    print('update server on http://127.0.0.1:%d/ serving %s as %s' % (args.port, server.release, args.version), flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
