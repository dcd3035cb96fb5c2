// Decrypts, in a web page, a value the program protected with a password (Daldevel.Cryptography.Managed
// EncryptWithPasswordAsBase64String): header(8) | salt(16) | [header(8) | IV(16) | AES-256-CBC | HMAC-SHA256(32)].
// The key is PBKDF2-SHA256 of the password (10000 iterations by default); the AES and HMAC keys are
// HMAC-SHA256(key, "Daldevel.Cryptography/enc/v<version>") and ".../mac/v<version>".
// Usage: jsDecrypt(base64, password).then(function (text) { ... }); rejects on a wrong password or damaged data.
(function (root) {
    "use strict";
    var subtle = (root.crypto || {}).subtle;
    var utf8 = new TextEncoder();

    function fromBase64(text) {
        var raw = atob(text), bytes = new Uint8Array(raw.length);
        for (var i = 0; i < raw.length; i++) { bytes[i] = raw.charCodeAt(i); }
        return bytes;
    }

    function checkHeader(bytes, offset, dataType) {
        if (bytes.length < offset + 8 || bytes[offset] !== 0xDA || bytes[offset + 1] !== 0x1D || bytes[offset + 2] !== dataType || bytes[offset + 3] !== 0) {
            throw new Error("The data is not a protected value.");
        }
        return bytes[offset + 6] | (bytes[offset + 7] << 8);
    }

    function hmac(key, data) {
        return subtle.importKey("raw", key, { name: "HMAC", hash: "SHA-256" }, false, ["sign"])
            .then(function (k) { return subtle.sign("HMAC", k, data); })
            .then(function (sig) { return new Uint8Array(sig); });
    }

    function jsDecrypt(base64, password, iterations) {
        return Promise.resolve().then(function () {
            var data = fromBase64(base64);
            checkHeader(data, 0, 4);
            var salt = data.slice(8, 24), inner = data.slice(24);
            var version = checkHeader(inner, 0, 2);
            if (inner.length < 8 + 16 + 32) { throw new Error("The data is not a protected value."); }
            var body = inner.slice(0, inner.length - 32), tag = inner.slice(inner.length - 32);
            return subtle.importKey("raw", utf8.encode(password || ""), "PBKDF2", false, ["deriveBits"])
                .then(function (k) { return subtle.deriveBits({ name: "PBKDF2", hash: "SHA-256", salt: salt, iterations: iterations || 10000 }, k, 256); })
                .then(function (bits) {
                    var key = new Uint8Array(bits);
                    return Promise.all([hmac(key, utf8.encode("Daldevel.Cryptography/enc/v" + version)), hmac(key, utf8.encode("Daldevel.Cryptography/mac/v" + version))]);
                })
                .then(function (keys) {
                    return hmac(keys[1], body).then(function (expected) {
                        var diff = 0;
                        for (var i = 0; i < 32; i++) { diff |= expected[i] ^ tag[i]; }
                        if (diff !== 0) { throw new Error("The password is wrong or the data was altered."); }
                        return subtle.importKey("raw", keys[0], "AES-CBC", false, ["decrypt"]);
                    });
                })
                .then(function (aes) { return subtle.decrypt({ name: "AES-CBC", iv: body.slice(8, 24) }, aes, body.slice(24)); })
                .then(function (plain) { return new TextDecoder().decode(plain); });
        });
    }

    root.jsDecrypt = jsDecrypt;
})(typeof window !== "undefined" ? window : globalThis);
