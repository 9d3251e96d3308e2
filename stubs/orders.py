#!/usr/bin/env python3
"""Stand-in for the delivery order server, for machines where the real one can't be had.

Takes the orders QuasaTia POSTs as JSON on 127.0.0.1 and appends each to ORDERS_FILE, one JSON
object a line. Point setting.ini's ORDER_URL at http://127.0.0.1:PORT/api/order.php.

    python3 stubs/orders.py PORT ORDERS_FILE

A request without the KEY header, a body that is not a JSON object, or one that lacks
SERVICE_CODE API_DVRY_INPUT_ORDER, in_SHOP_CODE or in_ORDER_CODE gets 400 and an error; a stored
order gets {"RESULT": "SUCCESS", "ORDER_CODE": ...}.
"""
import json
import sys

from jsonserver import JsonHandler, serve


class Handler(JsonHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        try:
            order = json.loads(body.decode('utf-8'))
        except ValueError:
            order = None
        if not self.headers.get('KEY'):
            return self.answer(400, {'RESULT': 'ERROR', 'MESSAGE': 'KEY header missing'})
        if not isinstance(order, dict):
            return self.answer(400, {'RESULT': 'ERROR', 'MESSAGE': 'body is not a JSON object'})
        if order.get('SERVICE_CODE') != 'API_DVRY_INPUT_ORDER':
            return self.answer(400, {'RESULT': 'ERROR', 'MESSAGE': 'SERVICE_CODE must be API_DVRY_INPUT_ORDER'})
        for field in ('in_SHOP_CODE', 'in_ORDER_CODE'):
            if not order.get(field):
                return self.answer(400, {'RESULT': 'ERROR', 'MESSAGE': field + ' missing'})
        with open(sys.argv[2], 'a', encoding='utf-8') as orders:
            orders.write(json.dumps(order, ensure_ascii=False) + '\n')
        self.answer(200, {'RESULT': 'SUCCESS', 'ORDER_CODE': order['in_ORDER_CODE']})


if __name__ == '__main__':
    serve(Handler)
