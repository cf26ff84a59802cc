# Stand-in for Stripe, Twilio and Google Cloud Storage used in local runs and tests; not the real services.
"""
One small HTTP server on 127.0.0.1 that answers the calls the back end makes to
Stripe, Twilio and Google Cloud Storage, from its own in-memory state.

    python3 standin.py [PORT]        (or STANDIN_PORT; default 12111)

Paths:
  Stripe   /v1/...                                    form-encoded in, Stripe JSON out
  Twilio   /2010-04-01/Accounts/{sid}/Messages.json
  GCS      /storage/v1/..., /upload/storage/v1/..., /download/storage/v1/...,
           /token (OAuth token endpoint for the service-account key file),
           /{bucket}/{object}?X-Goog-Signature=... (signed URLs)

Test-only paths (what a person or the outside world would do):
  POST /_standin/stripe/payment_intents/{id}/pay    the customer pays; answers the
                                                     payment_intent.succeeded event
  GET|POST /_standin/stripe/accounts/{id}/onboard   the account holder finishes onboarding
  POST /_standin/stripe/payouts/{id}/status         status=in_transit|paid|failed|canceled;
                                                     answers the payout.{status} event
  GET  /_standin/twilio/messages[?to=NUMBER]         the text messages sent so far

Money moves at once: charges, paid intents and top-ups add to the available
balance, refunds, transfers and payouts take from it. Buckets need no creating.
Stripe's test cards work: tok_visa and tok_mastercard, any card number that passes
the Luhn check, and 4000000000000002, which is declined.
"""

import base64
import email.utils
import gzip
import hashlib
import json
import os
import re
import secrets
import string
import sys
import threading
import time
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, quote, unquote, urlsplit

LOCK = threading.Lock()


def new_id(prefix, length=24):
    alphabet = string.ascii_letters + string.digits
    return prefix + "".join(secrets.choice(alphabet) for _ in range(length))


def now():
    return int(time.time())


class ApiError(Exception):
    """An error answer: HTTP status and the JSON body to send."""

    def __init__(self, status, body):
        super().__init__(status)
        self.status = status
        self.body = body


# --------------------------------------------------------------------------- Stripe

def stripe_error(status, message, code=None, param=None, kind="invalid_request_error", **extra):
    error = {"type": kind, "message": message}
    if code:
        error["code"] = code
    if param:
        error["param"] = param
    error.update(extra)
    return ApiError(status, {"error": error})


def no_such(kind, object_id, param="id"):
    return stripe_error(404, f"No such {kind}: '{object_id}'", "resource_missing", param)


def parse_form(body):
    """Stripe's form encoding (a[b][c]=v, a[0]=v) into nested dicts and lists."""
    root = {}
    for key, value in parse_qsl(body, keep_blank_values=True):
        path = [key.split("[", 1)[0]] + re.findall(r"\[([^\]]*)\]", key)
        node = root
        for i, part in enumerate(path):
            if part == "":
                part = str(len(node))
            if i == len(path) - 1:
                node[part] = value
            else:
                node = node.setdefault(part, {})
    return _lists(root)


def _lists(node):
    if not isinstance(node, dict):
        return node
    node = {k: _lists(v) for k, v in node.items()}
    if node and all(k.isdigit() for k in node):
        return [node[k] for k in sorted(node, key=int)]
    return node


def need(params, name):
    value = params.get(name)
    if value in (None, ""):
        raise stripe_error(400, f"Missing required param: {name}.", "parameter_missing", name)
    return value


def as_int(params, name, required=True):
    value = params.get(name)
    if value in (None, ""):
        if required:
            need(params, name)
        return None
    try:
        return int(value)
    except ValueError:
        raise stripe_error(400, f"Invalid integer: {value}", "parameter_invalid_integer", name)


def as_bool(value):
    return str(value).lower() == "true"


def one_of(params, name, allowed):
    value = params.get(name)
    if value not in (None, "") and value not in allowed:
        raise stripe_error(400, f"Invalid {name}: must be one of {', '.join(allowed)}",
                           "parameter_invalid_string", name)
    return value or None


def merge_metadata(current, given):
    """Stripe metadata: keys are set, an empty value removes the key."""
    merged = dict(current or {})
    for key, value in (given or {}).items():
        if value == "":
            merged.pop(key, None)
        else:
            merged[key] = value
    return merged


def luhn_ok(number):
    digits = [int(d) for d in number]
    total = 0
    for i, d in enumerate(reversed(digits)):
        if i % 2 == 1:
            d *= 2
            if d > 9:
                d -= 9
        total += d
    return len(digits) >= 12 and total % 10 == 0


def card_brand(number):
    if number.startswith("4"):
        return "visa"
    if number[:2] in ("51", "52", "53", "54", "55") or number.startswith("2"):
        return "mastercard"
    if number[:2] in ("34", "37"):
        return "amex"
    return "unknown"


TEST_TOKEN_CARDS = {"tok_visa": "4242424242424242", "tok_mastercard": "5555555555554444"}
DECLINED_CARD = "4000000000000002"


class Stripe:
    def __init__(self):
        self.objects = {}            # id -> object, for every kind
        self.card_numbers = {}       # card id -> number (never shown)
        self.balances = {}           # account ("platform" or acct_...) -> {currency: available}
        self.idempotent = {}         # (account, Idempotency-Key) -> (status, body)
        self.api_version = None

    # ---- helpers
    def get(self, kind, object_id, param="id"):
        obj = self.objects.get(object_id)
        if obj is None or obj["object"] != kind:
            raise no_such(kind, object_id, param)
        return obj

    def add(self, obj):
        self.objects[obj["id"]] = obj
        return obj

    def move(self, account, currency, amount):
        balance = self.balances.setdefault(account, {})
        balance[currency] = balance.get(currency, 0) + amount

    def available(self, account, currency):
        return self.balances.get(account, {}).get(currency, 0)

    def event(self, kind, obj):
        return {"id": new_id("evt_"), "object": "event", "api_version": self.api_version,
                "created": now(), "data": {"object": obj}, "livemode": False,
                "pending_webhooks": 1, "request": {"id": None, "idempotency_key": None},
                "type": kind}

    def check_account(self, account):
        if account and account != "platform":
            obj = self.objects.get(account)
            if obj is None or obj["object"] != "account":
                raise stripe_error(403, f"The provided key does not have access to account "
                                        f"'{account}' (or that account does not exist).",
                                   "account_invalid")

    # ---- routing
    def handle(self, method, path, query, params, headers, base):
        account = headers.get("Stripe-Account") or "platform"
        if headers.get("Stripe-Version") and not path.endswith("/ephemeral_keys"):
            self.api_version = headers["Stripe-Version"]       # the client's version, for events
        auth = headers.get("Authorization", "")
        if not auth.startswith("Bearer ") or len(auth) <= len("Bearer "):
            raise stripe_error(401, "You did not provide an API key.")
        self.check_account(account)
        key = headers.get("Idempotency-Key")
        if method == "POST" and key and (account, key) in self.idempotent:
            return self.idempotent[(account, key)]
        result = self.route(method, path, query, params, headers, account, base)
        if method == "POST" and key:
            self.idempotent[(account, key)] = result
        return result

    def route(self, method, path, query, params, headers, account, base):
        parts = path.strip("/").split("/")[1:]          # drop "v1"
        routes = [
            ("GET", ["customers"], lambda: self.list_customers(query)),
            ("POST", ["customers"], lambda: self.create_customer(params)),
            ("GET", ["customers", None], lambda i: self.get("customer", i)),
            ("POST", ["ephemeral_keys"], lambda: self.create_ephemeral_key(params, headers)),
            ("POST", ["payment_intents"], lambda: self.create_payment_intent(params)),
            ("GET", ["payment_intents", None], lambda i: self.get("payment_intent", i, "intent")),
            ("POST", ["payment_intents", None], lambda i: self.update_payment_intent(i, params)),
            ("POST", ["payment_intents", None, "cancel"], lambda i: self.cancel_payment_intent(i, params)),
            ("POST", ["refunds"], lambda: self.create_refund(params)),
            ("POST", ["tokens"], lambda: self.create_token(params)),
            ("GET", ["tokens", None], lambda i: self.token(i, "token")),
            ("POST", ["payment_methods"], lambda: self.create_payment_method(params)),
            ("GET", ["payment_methods", None], lambda i: self.get("payment_method", i, "payment_method")),
            ("POST", ["payment_methods", None, "attach"], lambda i: self.attach_payment_method(i, params)),
            ("POST", ["accounts"], lambda: self.create_account(params)),
            ("GET", ["accounts", None], lambda i: self.get("account", i, "account")),
            ("POST", ["account_links"], lambda: self.create_account_link(params, base)),
            ("POST", ["payouts"], lambda: self.create_payout(params, account)),
            ("POST", ["topups"], lambda: self.create_topup(params, account)),
            ("POST", ["charges"], lambda: self.create_charge(params, account)),
            ("POST", ["transfers"], lambda: self.create_transfer(params)),
            ("GET", ["balance"], lambda: self.balance(account)),
            ("POST", ["checkout", "sessions"], lambda: self.create_checkout_session(params, base)),
        ]
        for route_method, pattern, action in routes:
            if route_method == method and len(pattern) == len(parts) and all(
                    p is None or p == part for p, part in zip(pattern, parts)):
                ids = [part for p, part in zip(pattern, parts) if p is None]
                return 200, action(*ids)
        raise stripe_error(404, f"Unrecognized request URL ({method}: {path}).")

    # ---- customers
    def list_customers(self, query):
        limit = int(query.get("limit") or 10)
        found = [o for o in self.objects.values() if o["object"] == "customer"
                 and (not query.get("email") or o["email"] == query["email"])]
        found.sort(key=lambda o: o["created"], reverse=True)
        return {"object": "list", "data": found[:limit], "has_more": len(found) > limit,
                "url": "/v1/customers"}

    def create_customer(self, params):
        return self.add({
            "id": new_id("cus_", 14), "object": "customer", "created": now(), "livemode": False,
            "email": params.get("email"), "name": params.get("name"), "phone": params.get("phone"),
            "description": params.get("description"),
            "metadata": merge_metadata({}, params.get("metadata")),
        })

    def create_ephemeral_key(self, params, headers):
        if not headers.get("Stripe-Version"):
            raise stripe_error(400, "You must specify a Stripe API version to create an ephemeral key.")
        customer = self.get("customer", need(params, "customer"), "customer")
        created = now()
        return self.add({
            "id": new_id("ephkey_"), "object": "ephemeral_key", "created": created,
            "expires": created + 3600, "livemode": False, "secret": new_id("ek_test_", 40),
            "associated_objects": [{"id": customer["id"], "type": "customer"}],
        })

    # ---- cards: tokens and payment methods
    def create_token(self, params):
        card = params.get("card")
        if not isinstance(card, dict):
            raise stripe_error(400, "Missing required param: card.", "parameter_missing", "card")
        number = re.sub(r"\D", "", need(card, "number"))
        if not luhn_ok(number):
            raise stripe_error(402, "Your card number is incorrect.", "incorrect_number",
                               "number", kind="card_error")
        return self.new_token(number, as_int(card, "exp_month"), as_int(card, "exp_year"))

    def new_token(self, number, exp_month, exp_year, token_id=None):
        card_id = new_id("card_")
        self.card_numbers[card_id] = number
        card = {"id": card_id, "object": "card", "brand": card_brand(number).title(),
                "last4": number[-4:], "exp_month": exp_month, "exp_year": exp_year,
                "funding": "credit", "country": "US"}
        return self.add({"id": token_id or new_id("tok_"), "object": "token", "type": "card",
                         "card": card, "created": now(), "livemode": False, "used": False})

    def token(self, token_id, param):
        if token_id in TEST_TOKEN_CARDS:
            return self.new_token(TEST_TOKEN_CARDS[token_id], 12, datetime.now().year + 3)
        return self.get("token", token_id, param)

    def use_token(self, token_id, param):
        token = self.token(token_id, param)
        if token["used"]:
            raise stripe_error(400, f"You cannot use a Stripe token more than once: {token_id}.",
                               "token_already_used", param)
        token["used"] = True
        return token["card"]

    def create_payment_method(self, params):
        if need(params, "type") != "card":
            raise stripe_error(400, "This stand-in makes card payment methods only.", param="type")
        card_params = params.get("card") or {}
        if card_params.get("token"):
            card = self.use_token(card_params["token"], "card[token]")
        else:
            card = self.create_token({"card": card_params})["card"]
        pm_id = new_id("pm_")
        self.card_numbers[pm_id] = self.card_numbers[card["id"]]
        return self.add({
            "id": pm_id, "object": "payment_method", "type": "card", "created": now(),
            "livemode": False, "customer": None, "metadata": {}, "billing_details": {},
            "card": {"brand": card["brand"].lower(), "last4": card["last4"],
                     "exp_month": card["exp_month"], "exp_year": card["exp_year"],
                     "funding": card["funding"], "country": card["country"]},
        })

    def attach_payment_method(self, pm_id, params):
        method = self.get("payment_method", pm_id, "payment_method")
        customer = self.get("customer", need(params, "customer"), "customer")
        if method["customer"] and method["customer"] != customer["id"]:
            raise stripe_error(400, "The payment method you provided has already been attached "
                                    "to a customer.", "payment_method_unexpected_state")
        method["customer"] = customer["id"]
        return method

    # ---- payment intents, charges and refunds
    def create_payment_intent(self, params):
        amount = as_int(params, "amount")
        currency = need(params, "currency").lower()
        if amount < 1:
            raise stripe_error(400, "Amount must be at least 1.", "amount_too_small", "amount")
        if params.get("customer"):
            self.get("customer", params["customer"], "customer")
        if params.get("payment_method"):
            self.get("payment_method", params["payment_method"], "payment_method")
        automatic = params.get("automatic_payment_methods") or {}
        pi_id = new_id("pi_")
        intent = self.add({
            "id": pi_id, "object": "payment_intent", "amount": amount, "amount_capturable": 0,
            "amount_received": 0, "currency": currency, "created": now(), "livemode": False,
            "client_secret": f"{pi_id}_secret_{new_id('', 25)}",
            "customer": params.get("customer"), "description": params.get("description"),
            "metadata": merge_metadata({}, params.get("metadata")),
            "payment_method": params.get("payment_method"),
            "payment_method_types": ["card"], "receipt_email": params.get("receipt_email"),
            "automatic_payment_methods": {"enabled": as_bool(automatic.get("enabled")),
                                          "allow_redirects": automatic.get("allow_redirects")
                                          or "always"} if automatic else None,
            "capture_method": "automatic_async", "confirmation_method": "automatic",
            "status": "requires_confirmation" if params.get("payment_method")
            else "requires_payment_method",
            "cancellation_reason": None, "canceled_at": None, "latest_charge": None,
            "last_payment_error": None, "next_action": None,
        })
        if as_bool(params.get("confirm")):
            if not intent["payment_method"]:
                raise stripe_error(400, "You cannot confirm this PaymentIntent because it's "
                                        "missing a payment method.",
                                   "payment_intent_unexpected_state")
            self.confirm(intent)
        return intent

    def confirm(self, intent):
        """Charge the intent's card: succeeds, or is declined for the declined test card."""
        method = self.get("payment_method", intent["payment_method"], "payment_method")
        if self.card_numbers[method["id"]] == DECLINED_CARD:
            error = {"type": "card_error", "code": "card_declined", "decline_code": "generic_decline",
                     "message": "Your card was declined."}
            intent.update(status="requires_payment_method", last_payment_error=error)
            raise ApiError(402, {"error": dict(error, payment_intent=intent)})
        self.pay(intent, method)

    def pay(self, intent, method=None):
        charge = self.add({
            "id": new_id("ch_"), "object": "charge", "amount": intent["amount"],
            "amount_captured": intent["amount"], "amount_refunded": 0,
            "currency": intent["currency"], "created": now(), "livemode": False,
            "customer": intent["customer"], "description": intent["description"],
            "metadata": dict(intent["metadata"]), "paid": True, "captured": True,
            "refunded": False, "status": "succeeded", "payment_intent": intent["id"],
            "payment_method": method["id"] if method else intent["payment_method"],
            "receipt_email": intent["receipt_email"],
        })
        intent.update(status="succeeded", amount_received=intent["amount"],
                      latest_charge=charge["id"], last_payment_error=None)
        self.move("platform", intent["currency"], intent["amount"])
        return charge

    def update_payment_intent(self, pi_id, params):
        intent = self.get("payment_intent", pi_id, "intent")
        if intent["status"] in ("succeeded", "canceled") and set(params) - {"metadata", "description", "expand"}:
            raise stripe_error(400, f"This PaymentIntent's status is {intent['status']}, "
                                    "so it can no longer be updated.",
                               "payment_intent_unexpected_state")
        if "amount" in params:
            intent["amount"] = as_int(params, "amount")
        for field in ("currency", "customer", "description", "receipt_email", "payment_method"):
            if field in params:
                intent[field] = params[field] or None
        intent["metadata"] = merge_metadata(intent["metadata"], params.get("metadata"))
        return intent

    def cancel_payment_intent(self, pi_id, params):
        intent = self.get("payment_intent", pi_id, "intent")
        reason = one_of(params, "cancellation_reason",
                        ["abandoned", "duplicate", "fraudulent", "requested_by_customer"])
        if intent["status"] in ("succeeded", "canceled"):
            raise stripe_error(400, "You cannot cancel this PaymentIntent because it has a status "
                                    f"of {intent['status']}. Only a PaymentIntent with one of the "
                                    "following statuses may be canceled: requires_payment_method, "
                                    "requires_capture, requires_confirmation, requires_action, processing.",
                               "payment_intent_unexpected_state")
        intent.update(status="canceled", cancellation_reason=reason, canceled_at=now())
        return intent

    def create_refund(self, params):
        if params.get("payment_intent"):
            intent = self.get("payment_intent", params["payment_intent"], "payment_intent")
            if intent["status"] != "succeeded":
                raise stripe_error(400, f"This PaymentIntent ({intent['id']}) does not have a "
                                        "successful charge to refund.", "charge_not_refundable")
            charge = self.get("charge", intent["latest_charge"], "charge")
        else:
            charge = self.get("charge", need(params, "charge"), "charge")
        reason = one_of(params, "reason", ["duplicate", "fraudulent", "requested_by_customer"])
        left = charge["amount"] - charge["amount_refunded"]
        amount = as_int(params, "amount", required=False)
        amount = left if amount is None else amount
        if amount <= 0 or amount > left:
            raise stripe_error(400, f"Refund amount ({amount}) is greater than unrefunded amount "
                                    f"on charge ({left})", "amount_too_large", "amount")
        charge["amount_refunded"] += amount
        charge["refunded"] = charge["amount_refunded"] == charge["amount"]
        self.move("platform", charge["currency"], -amount)
        return self.add({
            "id": new_id("re_"), "object": "refund", "amount": amount,
            "currency": charge["currency"], "charge": charge["id"],
            "payment_intent": charge["payment_intent"], "reason": reason, "status": "succeeded",
            "created": now(), "metadata": merge_metadata({}, params.get("metadata")),
        })

    def create_charge(self, params, account):
        amount = as_int(params, "amount")
        currency = need(params, "currency").lower()
        if params.get("source"):
            card = self.use_token(params["source"], "source")
            number = self.card_numbers[card["id"]]
        else:
            raise stripe_error(400, "Must provide source or customer.", "parameter_missing", "source")
        if number == DECLINED_CARD:
            raise stripe_error(402, "Your card was declined.", "card_declined", kind="card_error",
                               decline_code="generic_decline")
        self.move(account, currency, amount)
        return self.add({
            "id": new_id("ch_"), "object": "charge", "amount": amount, "amount_captured": amount,
            "amount_refunded": 0, "currency": currency, "created": now(), "livemode": False,
            "customer": params.get("customer"), "description": params.get("description"),
            "metadata": merge_metadata({}, params.get("metadata")), "paid": True,
            "captured": True, "refunded": False, "status": "succeeded", "payment_intent": None,
            "source": card,
        })

    # ---- connected accounts
    def create_account(self, params):
        kind = one_of(params, "type", ["custom", "express", "standard"])
        requested = [name for name, value in (params.get("capabilities") or {}).items()
                     if isinstance(value, dict) and as_bool(value.get("requested"))]
        due = ["external_account", "individual.verification.document", "tos_acceptance.date"]
        profile = params.get("business_profile") or {}
        return self.add({
            "id": new_id("acct_", 16), "object": "account", "type": kind, "created": now(),
            "email": params.get("email"), "business_type": params.get("business_type"),
            "country": params.get("country") or "US", "default_currency": "usd",
            "business_profile": {"mcc": profile.get("mcc"), "url": profile.get("url")},
            "capabilities": {name: "inactive" for name in requested},
            "charges_enabled": False, "payouts_enabled": False, "details_submitted": False,
            "requirements": {"currently_due": due, "eventually_due": due, "past_due": due,
                             "disabled_reason": "requirements.past_due"},
            "metadata": merge_metadata({}, params.get("metadata")),
        })

    def create_account_link(self, params, base):
        account = self.get("account", need(params, "account"), "account")
        one_of(params, "type", ["account_onboarding", "account_update"])
        need(params, "type")
        created = now()
        return {"object": "account_link", "created": created, "expires_at": created + 300,
                "url": f"{base}/_standin/stripe/accounts/{account['id']}/onboard"}

    def onboard(self, account_id):
        account = self.get("account", account_id, "account")
        account["capabilities"] = {name: "active" for name in account["capabilities"]}
        account["requirements"] = {"currently_due": [], "eventually_due": [], "past_due": [],
                                   "disabled_reason": None}
        account.update(charges_enabled=True, payouts_enabled=True, details_submitted=True)
        return account

    # ---- money: balance, top-ups, transfers, payouts
    def balance(self, account):
        default = "usd"
        if account != "platform":
            default = self.objects[account]["default_currency"]
        amounts = dict(self.balances.get(account, {}))
        amounts.setdefault(default, 0)
        return {"object": "balance", "livemode": False,
                "available": [{"amount": a, "currency": c, "source_types": {"card": a}}
                              for c, a in amounts.items()],
                "pending": [{"amount": 0, "currency": c, "source_types": {"card": 0}}
                            for c in amounts]}

    def create_topup(self, params, account):
        amount = as_int(params, "amount")
        currency = need(params, "currency").lower()
        self.move(account, currency, amount)
        return self.add({
            "id": new_id("tu_"), "object": "topup", "amount": amount, "currency": currency,
            "description": params.get("description"), "created": now(), "livemode": False,
            "statement_descriptor": params.get("statement_descriptor"), "status": "succeeded",
            "metadata": merge_metadata({}, params.get("metadata")),
        })

    def create_transfer(self, params):
        amount = as_int(params, "amount")
        currency = need(params, "currency").lower()
        destination = self.get("account", need(params, "destination"), "destination")
        if self.available("platform", currency) < amount:
            raise stripe_error(400, "You have insufficient available funds in your Stripe account.",
                               "balance_insufficient")
        self.move("platform", currency, -amount)
        self.move(destination["id"], currency, amount)
        return self.add({
            "id": new_id("tr_"), "object": "transfer", "amount": amount, "currency": currency,
            "destination": destination["id"], "description": params.get("description"),
            "created": now(), "livemode": False, "reversed": False, "amount_reversed": 0,
            "metadata": merge_metadata({}, params.get("metadata")),
        })

    def create_payout(self, params, account):
        amount = as_int(params, "amount")
        currency = need(params, "currency").lower()
        if amount < 1:
            raise stripe_error(400, "Amount must be at least 1.", "amount_too_small", "amount")
        if self.available(account, currency) < amount:
            raise stripe_error(400, "You have insufficient funds in your Stripe account for this "
                                    "transfer. Your card balance is too low.", "balance_insufficient")
        self.move(account, currency, -amount)
        created = now()
        return self.add({
            "id": new_id("po_"), "object": "payout", "amount": amount, "currency": currency,
            "arrival_date": created + 2 * 86400, "created": created, "livemode": False,
            "description": params.get("description"), "destination": params.get("destination"),
            "statement_descriptor": params.get("statement_descriptor"), "status": "pending",
            "type": "bank_account", "method": "standard", "automatic": False,
            "metadata": merge_metadata({}, params.get("metadata")),
            "account": None if account == "platform" else account,
        })

    def set_payout_status(self, payout_id, status):
        payout = self.get("payout", payout_id)
        if status not in ("in_transit", "paid", "failed", "canceled"):
            raise stripe_error(400, "status must be in_transit, paid, failed or canceled", param="status")
        if payout["status"] in ("paid", "failed", "canceled"):
            raise stripe_error(400, f"This payout is already {payout['status']}.")
        if status in ("failed", "canceled"):
            self.move(payout["account"] or "platform", payout["currency"], payout["amount"])
        payout["status"] = status
        return self.event(f"payout.{status}", payout)

    # ---- checkout sessions
    def create_checkout_session(self, params, base):
        mode = need(params, "mode")
        items = params.get("line_items") or []
        total, currency = 0, None
        for item in items:
            price = item.get("price_data") or {}
            total += int(price.get("unit_amount") or 0) * int(item.get("quantity") or 1)
            currency = currency or (price.get("currency") or "").lower() or None
        session_id = new_id("cs_test_", 58)
        return self.add({
            "id": session_id, "object": "checkout.session", "mode": mode, "created": now(),
            "amount_total": total, "currency": currency, "livemode": False,
            "success_url": params.get("success_url"), "cancel_url": params.get("cancel_url"),
            "metadata": merge_metadata({}, params.get("metadata")), "payment_intent": None,
            "payment_status": "unpaid", "status": "open",
            "url": f"{base}/_standin/stripe/checkout/sessions/{session_id}",
        })

    # ---- test-only actions
    def handle_test(self, method, parts, params, base):
        if parts[:1] == ["payment_intents"] and parts[2:] == ["pay"] and method == "POST":
            intent = self.get("payment_intent", parts[1], "intent")
            if intent["status"] not in ("requires_payment_method", "requires_confirmation",
                                        "requires_action"):
                raise stripe_error(400, f"This PaymentIntent's status is {intent['status']}; "
                                        "it cannot be paid.", "payment_intent_unexpected_state")
            self.pay(intent)
            return 200, self.event("payment_intent.succeeded", intent)
        if parts[:1] == ["accounts"] and parts[2:] == ["onboard"]:
            return 200, self.onboard(parts[1])
        if parts[:1] == ["payouts"] and parts[2:] == ["status"] and method == "POST":
            return 200, self.set_payout_status(parts[1], params.get("status"))
        if parts[:2] == ["checkout", "sessions"] and len(parts) == 3 and method == "GET":
            return 200, self.get("checkout.session", parts[2], "session")
        raise stripe_error(404, f"Unrecognized request URL ({method}: /_standin/stripe/{'/'.join(parts)}).")


# --------------------------------------------------------------------------- Twilio

def twilio_error(status, code, message):
    return ApiError(status, {"code": code, "message": message, "status": status,
                             "more_info": f"https://www.twilio.com/docs/errors/{code}"})


class Twilio:
    def __init__(self):
        self.messages = []

    def create_message(self, account_sid, params, headers):
        user = basic_auth_user(headers)
        if not user or (user != account_sid and not user.startswith("SK")):
            raise twilio_error(401, 20003, "Authenticate")
        if not params.get("To"):
            raise twilio_error(400, 21604, "A 'To' phone number is required.")
        if not params.get("From") and not params.get("MessagingServiceSid"):
            raise twilio_error(400, 21603, "A 'From' phone number is required.")
        if not params.get("Body") and not params.get("MediaUrl"):
            raise twilio_error(400, 21602, "Message body is required.")
        sid = "SM" + secrets.token_hex(16)
        created = email.utils.format_datetime(datetime.now(timezone.utc))
        uri = f"/2010-04-01/Accounts/{account_sid}/Messages/{sid}.json"
        body = params.get("Body") or ""
        message = {
            "account_sid": account_sid, "api_version": "2010-04-01", "body": body,
            "date_created": created, "date_updated": created, "date_sent": None,
            "direction": "outbound-api", "error_code": None, "error_message": None,
            "from": params.get("From"), "messaging_service_sid": params.get("MessagingServiceSid"),
            "num_media": "0", "num_segments": str(max(1, -(-len(body) // 160))),
            "price": None, "price_unit": "USD", "sid": sid, "status": "queued",
            "subresource_uris": {"media": uri.replace(".json", "/Media.json")},
            "to": params.get("To"), "uri": uri,
        }
        self.messages.append(message)
        return 201, message

    def list_messages(self, query):
        found = [m for m in self.messages if not query.get("to") or m["to"] == query["to"]]
        return 200, {"messages": found}


def basic_auth_user(headers):
    auth = headers.get("Authorization", "")
    if not auth.startswith("Basic "):
        return None
    try:
        return base64.b64decode(auth[6:]).decode().split(":", 1)[0]
    except ValueError:
        return None


# --------------------------------------------------------------------------- Google Cloud Storage

def gcs_error(status, message, reason):
    return ApiError(status, {"error": {"code": status, "message": message, "errors": [
        {"message": message, "domain": "global", "reason": reason}]}})


def crc32c(data):
    crc = 0xFFFFFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ (0x82F63B78 if crc & 1 else 0)
    return crc ^ 0xFFFFFFFF


def rfc3339(seconds):
    return datetime.fromtimestamp(seconds, timezone.utc).strftime("%Y-%m-%dT%H:%M:%S.%f")[:-3] + "Z"


class Storage:
    def __init__(self):
        self.objects = {}     # (bucket, name) -> {"meta": resource, "data": bytes}
        self.sessions = {}    # upload id -> {"bucket", "name", "content_type", "data"}

    def resource(self, bucket, name, base):
        meta = dict(self.objects[(bucket, name)]["meta"])
        enc = quote(name, safe="")
        meta["selfLink"] = f"{base}/storage/v1/b/{bucket}/o/{enc}"
        meta["mediaLink"] = (f"{base}/download/storage/v1/b/{bucket}/o/{enc}"
                             f"?generation={meta['generation']}&alt=media")
        return meta

    def put(self, bucket, name, content_type, data, base):
        generation = str(time.time_ns() // 1000)
        stamp = rfc3339(time.time())
        self.objects[(bucket, name)] = {"data": data, "meta": {
            "kind": "storage#object", "id": f"{bucket}/{name}/{generation}", "name": name,
            "bucket": bucket, "generation": generation, "metageneration": "1",
            "contentType": content_type or "application/octet-stream", "size": str(len(data)),
            "md5Hash": base64.b64encode(hashlib.md5(data).digest()).decode(),
            "crc32c": base64.b64encode(crc32c(data).to_bytes(4, "big")).decode(),
            "etag": base64.b64encode(hashlib.md5(data).digest()[:8]).decode(),
            "storageClass": "STANDARD", "timeCreated": stamp, "updated": stamp,
        }}
        return self.resource(bucket, name, base)

    def find(self, bucket, name):
        found = self.objects.get((bucket, name))
        if found is None:
            raise gcs_error(404, f"No such object: {bucket}/{name}", "notFound")
        return found

    def media(self, bucket, name):
        found = self.find(bucket, name)
        meta = found["meta"]
        headers = {"Content-Type": meta["contentType"],
                   "x-goog-hash": f"crc32c={meta['crc32c']},md5={meta['md5Hash']}",
                   "x-goog-generation": meta["generation"]}
        return 200, found["data"], headers

    def handle(self, method, path, query, body, headers, base):
        if not headers.get("Authorization", "").startswith("Bearer "):
            raise gcs_error(401, "Anonymous caller does not have storage.objects access.", "required")
        parts = [unquote(p) for p in path.strip("/").split("/")]
        # /upload/storage/v1/b/{bucket}/o  (resumable start, then PUT with upload_id)
        if parts[:3] == ["upload", "storage", "v1"] and len(parts) == 6 and parts[5] == "o":
            return self.upload(method, parts[4], query, body, headers, base)
        # /download/storage/v1/b/{bucket}/o/{object}
        if parts[:3] == ["download", "storage", "v1"] and len(parts) == 7 and method == "GET":
            return self.media(parts[4], parts[6])
        if parts[:3] == ["storage", "v1", "b"] and len(parts) == 5 and parts[4] == "o" and method == "GET":
            return 200, self.list(parts[3], query, base)
        if parts[:3] == ["storage", "v1", "b"] and len(parts) == 6 and parts[4] == "o":
            bucket, name = parts[3], parts[5]
            if method == "GET" and query.get("alt") == "media":
                return self.media(bucket, name)
            if method == "GET":
                self.find(bucket, name)
                return 200, self.resource(bucket, name, base)
            if method == "DELETE":
                self.find(bucket, name)
                del self.objects[(bucket, name)]
                return 204, None
        raise gcs_error(404, f"Not Found: {method} {path}", "notFound")

    def list(self, bucket, query, base):
        prefix = query.get("prefix") or ""
        names = sorted(n for (b, n) in self.objects if b == bucket and n.startswith(prefix))
        if query.get("pageToken"):
            names = [n for n in names if n > query["pageToken"]]
        limit = int(query.get("maxResults") or 1000)
        page = {"kind": "storage#objects"}
        if names:
            page["items"] = [self.resource(bucket, n, base) for n in names[:limit]]
        if len(names) > limit:
            page["nextPageToken"] = names[limit - 1]
        return page

    def upload(self, method, bucket, query, body, headers, base):
        kind = query.get("uploadType")
        if method == "POST" and kind == "resumable":
            meta = json.loads(body or b"{}")
            name = query.get("name") or meta.get("name")
            if not name:
                raise gcs_error(400, "Required object name", "required")
            upload_id = new_id("", 32)
            self.sessions[upload_id] = {
                "bucket": bucket, "name": name, "data": b"",
                "content_type": headers.get("X-Upload-Content-Type") or meta.get("contentType"),
            }
            location = f"{base}/upload/storage/v1/b/{bucket}/o?uploadType=resumable&upload_id={upload_id}"
            return 200, b"", {"Location": location}
        if method == "PUT" and query.get("upload_id") in self.sessions:
            return self.upload_chunk(query["upload_id"], body, headers, base)
        raise gcs_error(400, "This stand-in takes resumable uploads only.", "invalid")

    def upload_chunk(self, upload_id, body, headers, base):
        session = self.sessions[upload_id]
        # Content-Range: "bytes 0-99/100", "bytes 0-99/*" (more to come) or "bytes */100"
        match = re.match(r"bytes (\*|(\d+)-(\d+))/(\*|\d+)", headers.get("Content-Range") or "")
        if match and match.group(2) is not None:
            start = int(match.group(2))
            session["data"] = session["data"][:start] + body
        elif not match:
            session["data"] += body
        total = match.group(4) if match else str(len(session["data"]))
        if total == "*" or len(session["data"]) < int(total):
            received = len(session["data"])
            range_header = {"Range": f"bytes=0-{received - 1}"} if received else {}
            return 308, b"", range_header
        del self.sessions[upload_id]
        return 200, self.put(session["bucket"], session["name"], session["content_type"],
                             session["data"], base)

    def signed_get(self, path, query):
        """GET on a signed URL (path style /{bucket}/{object}); the expiry is checked."""
        bucket, _, name = path.lstrip("/").partition("/")
        bucket, name = unquote(bucket), unquote(name)
        if "X-Goog-Date" in query:
            signed_at = datetime.strptime(query["X-Goog-Date"], "%Y%m%dT%H%M%SZ")
            expires = signed_at.replace(tzinfo=timezone.utc).timestamp() + int(query.get("X-Goog-Expires", 0))
        else:
            expires = int(query.get("Expires", 0))
        if time.time() > expires:
            return xml_error(400, "ExpiredToken", "The provided token has expired.")
        if (bucket, name) not in self.objects:
            return xml_error(404, "NoSuchKey", "The specified key does not exist.")
        return self.media(bucket, name)


def xml_error(status, code, message):
    body = (f"<?xml version='1.0' encoding='UTF-8'?><Error><Code>{code}</Code>"
            f"<Message>{message}</Message></Error>").encode()
    return status, body, {"Content-Type": "application/xml; charset=UTF-8"}


# --------------------------------------------------------------------------- HTTP server

STRIPE, TWILIO, STORAGE = Stripe(), Twilio(), Storage()
TWILIO_MESSAGES = re.compile(r"^/2010-04-01/Accounts/([^/]+)/Messages\.json$")


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    server_version = "standin"

    def do_GET(self):
        self.dispatch()

    def do_POST(self):
        self.dispatch()

    def do_PUT(self):
        self.dispatch()

    def do_DELETE(self):
        self.dispatch()

    def read_body(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            data = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0], 16)
                if size == 0:
                    self.rfile.readline()
                    return data
                data += self.rfile.read(size)
                self.rfile.readline()
            if self.headers.get("Content-Encoding", "").lower() == "gzip":
                data = gzip.decompress(data)
            return data
        data = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.headers.get("Content-Encoding", "").lower() == "gzip":
            data = gzip.decompress(data)
        return data

    def dispatch(self):
        url = urlsplit(self.path)
        path = url.path
        query = dict(parse_qsl(url.query, keep_blank_values=True))
        body = self.read_body()
        # the header names the handlers look up, in one spelling
        headers = {name: self.headers.get(name) for name in (
            "Authorization", "Stripe-Account", "Stripe-Version", "Idempotency-Key",
            "Content-Range", "X-Upload-Content-Type") if self.headers.get(name) is not None}
        base = f"http://{self.headers.get('Host') or self.server.server_address[0]}"
        try:
            with LOCK:
                result = self.route(self.command, path, query, body, headers, base)
        except ApiError as error:
            result = (error.status, error.body)
        except Exception as error:  # a bug here: say so instead of dropping the connection
            result = (500, {"error": {"message": f"stand-in failed: {error!r}"}})
        self.answer(*result)

    def route(self, method, path, query, body, headers, base):
        if path.startswith("/v1/"):
            params = parse_form(body.decode()) if method == "POST" else {}
            return STRIPE.handle(method, path, query, params, headers, base)
        if path.startswith("/_standin/stripe/"):
            params = dict(parse_qsl(body.decode(), keep_blank_values=True)) or query
            return STRIPE.handle_test(method, path.split("/")[3:], params, base)
        match = TWILIO_MESSAGES.match(path)
        if match and method == "POST":
            params = dict(parse_qsl(body.decode(), keep_blank_values=True))
            return TWILIO.create_message(unquote(match.group(1)), params, headers)
        if path == "/_standin/twilio/messages" and method == "GET":
            return TWILIO.list_messages(query)
        if path == "/token" and method == "POST":
            # OAuth token for a service-account key whose token_uri points here (the Storage
            # client signs its own tokens and does not call it; a plain scoped credential would)
            form = dict(parse_qsl(body.decode()))
            if not form.get("assertion"):
                return 400, {"error": "invalid_request", "error_description": "Missing assertion."}
            return 200, {"access_token": new_id("ya29.standin-", 40), "token_type": "Bearer",
                         "expires_in": 3599}
        if path.startswith(("/storage/v1/", "/upload/storage/v1/", "/download/storage/v1/")):
            return STORAGE.handle(method, path, query, body, headers, base)
        if method == "GET" and ("X-Goog-Signature" in query or "Signature" in query):
            return STORAGE.signed_get(path, query)
        return 404, {"error": {"message": f"Unrecognized request URL ({method}: {path})."}}

    def answer(self, status, body, extra_headers=None):
        headers = {"Content-Type": "application/json", "Request-Id": new_id("req_", 14)}
        headers.update(extra_headers or {})
        if body is None:
            data = b""
        elif isinstance(body, bytes):
            data = body
        else:
            data = json.dumps(body).encode()
        self.send_response(status)
        for name, value in headers.items():
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        sys.stderr.write(f"standin: {self.command} {self.path} -> {args[1] if len(args) > 1 else ''}\n")


def main():
    port = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("STANDIN_PORT", 12111))
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print(f"standin: Stripe, Twilio and Google Cloud Storage stand-in on http://127.0.0.1:{port}",
          flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
