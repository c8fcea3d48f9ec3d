#!/usr/bin/env python3
"""Stand-in for an Odoo 16 server, for the library's tests and example: no Odoo can be had here.

It serves Odoo's XML-RPC API on 127.0.0.1 only: /xmlrpc/2/common authenticate, and /xmlrpc/2/object
execute_kw with search_read, create, write, unlink and fields_get, on records held in memory and read
from a data file (data.json beside this script by default). Nothing is written back to the file.

    python3 stubs/odoo/server.py [--port 8069] [--data FILE]

The first line printed is the URL it listens on (--port 0 takes a free port).
"""
import argparse
import json
import os
import re
from xmlrpc.client import Fault
from xmlrpc.server import MultiPathXMLRPCServer, SimpleXMLRPCDispatcher, SimpleXMLRPCRequestHandler


class Handler(SimpleXMLRPCRequestHandler):
    rpc_paths = ('/xmlrpc/2/common', '/xmlrpc/2/object')

    def log_message(self, format, *args):
        pass


class Odoo:
    def __init__(self, data):
        self.data = data
        self.records = data['records']          # model -> list of records
        self.many2one = data['many2one']        # field -> related model
        self.one2many = data['one2many']        # model -> field -> [related model, inverse field, own field]
        self.many2many = set(data['many2many'])  # fields holding a list of ids

    def authenticate(self, db, login, key, env):
        data = self.data
        return data['uid'] if (db, login, key) == (data['database'], data['login'], data['api_key']) else False

    def execute_kw(self, db, uid, key, model, method, args, kwargs=None):
        data = self.data
        if (db, uid, key) != (data['database'], data['uid'], data['api_key']):
            raise Fault(3, 'Access Denied')
        if model not in self.records:
            raise Fault(2, f"Object {model} doesn't exist")
        methods = {'search_read': self.search_read, 'create': self.create, 'write': self.write,
                   'unlink': self.unlink, 'fields_get': self.fields_get}
        if method not in methods:
            raise Fault(2, f'Method {method} of {model} is not served')
        options = {k: v for k, v in (kwargs or {}).items() if k != 'context'}
        return methods[method](model, *args, **options)

    # reading

    def find(self, model, id):
        return next((r for r in self.records.get(model, []) if r['id'] == id), None)

    def value(self, model, record, field):
        """Stored or computed value of a field; a many2one as its id."""
        if field == 'display_name':
            return record.get('name') or record.get('x_name') or False
        if field in self.one2many.get(model, {}):
            related, inverse, own = self.one2many[model][field]
            return [r['id'] for r in self.records[related] if r.get(inverse) == record.get(own)]
        return record.get(field, [] if field in self.many2many else False)

    def read(self, model, record, field):
        value = self.value(model, record, field)
        if field in self.many2one and value:
            return [value, self.display_name(self.many2one[field], value)]
        return value

    def display_name(self, model, id):
        record = self.find(model, id)
        return self.value(model, record, 'display_name') if record else False

    def field_names(self, model):
        names = dict.fromkeys(['id', 'display_name'])
        for record in self.records[model]:
            names.update(dict.fromkeys(record))
        names.update(dict.fromkeys(self.one2many.get(model, {})))
        return list(names)

    def matches(self, model, record, domain):
        """Odoo domain in Polish notation, leaves joined by an implicit AND."""
        stack = []
        for term in reversed(domain):
            if term == '!':
                stack.append(not stack.pop())
            elif term in ('&', '|'):
                first, second = stack.pop(), stack.pop()
                stack.append(first and second if term == '&' else first or second)
            else:
                stack.append(self.leaf(model, record, *term))
        return all(stack)

    def leaf(self, model, record, left, operator, right):
        is_field = isinstance(left, str)
        value = self.value(model, record, left) if is_field else left
        if operator in ('like', 'ilike'):
            if is_field and left in self.many2one and value:
                value = self.display_name(self.many2one[left], value)
            pattern = re.escape(str(right)).replace('%', '.*').replace('_', '.')
            flags = re.IGNORECASE if operator == 'ilike' else 0
            return value is not False and re.search(pattern, str(value), flags) is not None
        if operator not in ('=', '!=', 'in', 'not in'):
            raise Fault(2, f'Operator {operator} is not served')
        if isinstance(value, list):  # x2many: "= false" is empty, else any of the ids
            wanted = right if isinstance(right, list) else [right]
            found = not value if right is False else bool(set(value) & set(wanted))
        else:
            found = value in right if operator in ('in', 'not in') else value == right
        return found if operator in ('=', 'in') else not found

    def search_read(self, model, domain=(), fields=None, limit=None, offset=0):
        found = [r for r in self.records[model] if self.matches(model, r, domain)][offset or 0:]
        names = ['id'] + [f for f in fields or self.field_names(model) if f != 'id']
        return [{f: self.read(model, r, f) for f in names} for r in found[:limit or None]]

    def fields_get(self, model, attributes=None):
        return {name: {'type': self.field_type(model, name), 'string': name,
                       'store': name != 'display_name', 'readonly': name in ('id', 'display_name')}
                for name in self.field_names(model)}

    def field_type(self, model, name):
        if name in self.one2many.get(model, {}):
            return 'one2many'
        if name in self.many2one:
            return 'many2one'
        if name in self.many2many:
            return 'many2many'
        sample = next((r[name] for r in self.records[model] if r.get(name, False) is not False), '')
        return {bool: 'boolean', int: 'integer', float: 'float'}.get(type(sample), 'char')

    # writing

    def create(self, model, values):
        record = {'id': max((r['id'] for r in self.records[model]), default=0) + 1}
        self.records[model].append(record)
        self.write(model, [record['id']], values)
        if model == 'product.product' and not record.get('product_tmpl_id'):
            record['product_tmpl_id'] = self.create('product.template', {
                'name': record.get('name', False), 'default_code': record.get('default_code', False)})
        return record['id']

    def write(self, model, ids, values):
        for id in ids:
            record = self.find(model, id)
            if record is None:
                raise Fault(2, f'Record {model}({id}) does not exist')
            old_values = set(record.get('value_ids', []))
            record.update({k: (v or False) if k in self.many2one else v
                           for k, v in values.items() if k not in self.one2many.get(model, {})})
            if model == 'product.template.attribute.line':
                for value_id in [v for v in record.get('value_ids', []) if v not in old_values]:
                    self.add_variant(record, value_id)
        return True

    def add_variant(self, line, value_id):
        """A new value of an attribute line gives a template attribute value and a variant carrying it."""
        template = self.find('product.template', line['product_tmpl_id'])
        template_value = self.create('product.template.attribute.value', {
            'name': self.find('product.attribute.value', value_id)['name'], 'product_tmpl_id': template['id'],
            'attribute_line_id': line['id'], 'product_attribute_value_id': value_id})
        self.create('product.product', {'name': template['name'], 'product_tmpl_id': template['id'],
                                        'product_template_attribute_value_ids': [template_value]})

    def unlink(self, model, ids):
        self.records[model] = [r for r in self.records[model] if r['id'] not in ids]
        return True


def main():
    parser = argparse.ArgumentParser(description='Stand-in for an Odoo 16 XML-RPC server')
    parser.add_argument('--port', type=int, default=8069)
    parser.add_argument('--data', default=os.path.join(os.path.dirname(os.path.abspath(__file__)), 'data.json'))
    args = parser.parse_args()
    with open(args.data, encoding='utf-8') as f:
        odoo = Odoo(json.load(f))

    server = MultiPathXMLRPCServer(('127.0.0.1', args.port), requestHandler=Handler, logRequests=False,
                                   allow_none=True)
    for path, name, function in (('/xmlrpc/2/common', 'authenticate', odoo.authenticate),
                                 ('/xmlrpc/2/object', 'execute_kw', odoo.execute_kw)):
        dispatcher = SimpleXMLRPCDispatcher(allow_none=True, encoding='utf-8')
        dispatcher.register_function(function, name)
        server.add_dispatcher(path, dispatcher)
    print(f'http://127.0.0.1:{server.server_address[1]}', flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
