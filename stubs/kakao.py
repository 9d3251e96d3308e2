#!/usr/bin/env python3
"""Stand-in for the Kakao Local search API, for machines where the real service can't be had.

Serves /v2/local/search/address.json and /v2/local/search/keyword.json on 127.0.0.1, GET or
POST, with {"documents": [...]} computed from kakao-addresses.json beside this file. Point
setting.ini's KAKAO_URL at http://127.0.0.1:PORT.

    python3 stubs/kakao.py PORT

Address search: the query's words must equal an entry's road address (ROAD_ADDR) or lot
address (REGION_ADDR). Keyword search: entries whose place name or addresses hold every query
word; with x, y and radius (metres) only those within the radius, nearest first. A request
without an "Authorization: KakaoAK ..." header gets 401, one without a query 400.
"""
import json
import math
import os
from urllib.parse import parse_qs, urlsplit

from jsonserver import JsonHandler, serve

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'kakao-addresses.json'), encoding='utf-8') as file:
    PLACES = json.load(file)


def metres(x1, y1, x2, y2):
    """Great-circle distance between two longitude/latitude points."""
    lon1, lat1, lon2, lat2 = map(math.radians, (float(x1), float(y1), float(x2), float(y2)))
    a = math.sin((lat2 - lat1) / 2) ** 2 + math.cos(lat1) * math.cos(lat2) * math.sin((lon2 - lon1) / 2) ** 2
    return 6371000 * 2 * math.asin(math.sqrt(a))


def address_documents(query):
    wanted = ' '.join(query.split())
    documents = []
    for place in PLACES:
        for kind, name in (('ROAD_ADDR', place['road']), ('REGION_ADDR', place['lot'])):
            if name and name == wanted:
                documents.append({
                    'address_name': name,
                    'address_type': kind,
                    'x': place['x'],
                    'y': place['y'],
                    'address': {'address_name': place['lot'], 'region_3depth_name': place['lot'].split()[2]},
                    'road_address': {'address_name': place['road']} if place['road'] else None,
                })
    return documents


def keyword_documents(query, params):
    found = [place for place in PLACES
             if all(word in ' '.join((place['place_name'], place['road'], place['lot'])) for word in query.split())]
    if 'x' in params and 'y' in params:
        def distance(place):
            return metres(params['x'], params['y'], place['x'], place['y'])
        found.sort(key=distance)
        if 'radius' in params:
            found = [place for place in found if distance(place) <= float(params['radius'])]
    return [{'place_name': place['place_name'], 'address_name': place['lot'], 'road_address_name': place['road'],
             'x': place['x'], 'y': place['y']} for place in found]


class Handler(JsonHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        params = {key: values[0] for key, values in parse_qs(url.query, keep_blank_values=True).items()}
        query = params.get('query', '').strip()
        if not self.headers.get('Authorization', '').startswith('KakaoAK '):
            self.answer(401, {'errorType': 'AccessDeniedError', 'message': 'cannot find appkey'})
        elif url.path not in ('/v2/local/search/address.json', '/v2/local/search/keyword.json'):
            self.answer(404, {'errorType': 'NotFound', 'message': url.path})
        elif not query:
            self.answer(400, {'errorType': 'MissingParameter', 'message': 'query parameter required'})
        elif url.path.endswith('/address.json'):
            self.answer(200, {'documents': address_documents(query)})
        else:
            self.answer(200, {'documents': keyword_documents(query, params)})

    do_POST = do_GET


if __name__ == '__main__':
    serve(Handler)
