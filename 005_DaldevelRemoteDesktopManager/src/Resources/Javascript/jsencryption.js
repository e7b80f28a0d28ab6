<script>
// Shows the protected values of an exported page: each is AES-256-CBC in the OpenSSL
// "Salted__" form, its key and IV made from the page's password and its salt with MD5
// (EVP_BytesToKey). The password is asked once and kept while it decrypts.
var gibberishPassword = null, gibberishExp = [], gibberishLog = [], gibberishSbox = [], gibberishInvSbox = [];
(function () {
  for (var i = 0, x = 1; i < 255; i++) { gibberishExp[i] = x; gibberishLog[x] = i; x = (x ^ (x << 1) ^ (x & 0x80 ? 0x11b : 0)) & 255; }
  for (i = 0; i < 256; i++) {
    var b = i ? gibberishExp[(255 - gibberishLog[i]) % 255] : 0, s = b;
    for (var j = 0; j < 4; j++) { b = ((b << 1) | (b >> 7)) & 255; s ^= b; }
    gibberishSbox[i] = s ^ 0x63; gibberishInvSbox[s ^ 0x63] = i;
  }
})();

function gibberishMul(a, b) {
  return a && b ? gibberishExp[(gibberishLog[a] + gibberishLog[b]) % 255] : 0;
}

function gibberishMd5(bytes) {
  var k = [], r = [7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21], h = [0x67452301, 0xefcdab89, 0x98badcfe, 0x10325476];
  for (var i = 0; i < 64; i++) k[i] = Math.floor(Math.abs(Math.sin(i + 1)) * 4294967296) | 0;
  var m = bytes.slice(), bits = bytes.length * 8;
  m.push(0x80);
  while (m.length % 64 != 56) m.push(0);
  for (i = 0; i < 8; i++) m.push(i < 4 ? (bits >>> (8 * i)) & 255 : 0);
  for (var o = 0; o < m.length; o += 64) {
    var w = [], a = h[0], b = h[1], c = h[2], d = h[3];
    for (i = 0; i < 16; i++) w[i] = m[o + 4 * i] | m[o + 4 * i + 1] << 8 | m[o + 4 * i + 2] << 16 | m[o + 4 * i + 3] << 24;
    for (i = 0; i < 64; i++) {
      var f = i < 16 ? (b & c) | (~b & d) : i < 32 ? (d & b) | (~d & c) : i < 48 ? b ^ c ^ d : c ^ (b | ~d);
      var g = i < 16 ? i : i < 32 ? (5 * i + 1) % 16 : i < 48 ? (3 * i + 5) % 16 : (7 * i) % 16;
      var x = (a + f + k[i] + w[g]) | 0, n = r[(i >> 4) * 4 + i % 4];
      a = d; d = c; c = b; b = (b + ((x << n) | (x >>> (32 - n)))) | 0;
    }
    h = [(h[0] + a) | 0, (h[1] + b) | 0, (h[2] + c) | 0, (h[3] + d) | 0];
  }
  var out = [];
  for (i = 0; i < 16; i++) out.push((h[i >> 2] >>> (8 * (i % 4))) & 255);
  return out;
}

function gibberishDecryptBlock(block, w) {
  var s = block.slice(), r, c, round;
  function addRoundKey(n) { for (c = 0; c < 4; c++) for (r = 0; r < 4; r++) s[4 * c + r] ^= w[4 * n + c][r]; }
  addRoundKey(14);
  for (round = 13; round >= 0; round--) {
    var t = s.slice();
    for (c = 0; c < 4; c++) for (r = 0; r < 4; r++) s[4 * ((c + r) % 4) + r] = gibberishInvSbox[t[4 * c + r]];
    addRoundKey(round);
    for (c = 0; round > 0 && c < 4; c++) {
      var a = s.slice(4 * c, 4 * c + 4);
      for (r = 0; r < 4; r++) s[4 * c + r] = gibberishMul(a[r], 14) ^ gibberishMul(a[(r + 1) % 4], 11) ^ gibberishMul(a[(r + 2) % 4], 13) ^ gibberishMul(a[(r + 3) % 4], 9);
    }
  }
  return s;
}

function gibberishDecrypt(data, password) {
  var raw = atob(data), bytes = [], pass = [], keyIv = [], block = [], w = [], rcon = 1, out = [], i;
  for (i = 0; i < raw.length; i++) bytes.push(raw.charCodeAt(i));
  var utf8 = unescape(encodeURIComponent(password));
  for (i = 0; i < utf8.length; i++) pass.push(utf8.charCodeAt(i));
  while (keyIv.length < 48) { block = gibberishMd5(block.concat(pass, bytes.slice(8, 16))); keyIv = keyIv.concat(block); }
  for (i = 0; i < 60; i++) {
    var t = i < 8 ? keyIv.slice(4 * i, 4 * i + 4) : w[i - 1].slice();
    if (i >= 8 && i % 8 == 0) { t = [gibberishSbox[t[1]] ^ rcon, gibberishSbox[t[2]], gibberishSbox[t[3]], gibberishSbox[t[0]]]; rcon = (rcon << 1) ^ (rcon & 0x80 ? 0x11b : 0); }
    else if (i >= 8 && i % 8 == 4) t = t.map(function (v) { return gibberishSbox[v]; });
    w[i] = i < 8 ? t : w[i - 8].map(function (v, j) { return v ^ t[j]; });
  }
  for (var prev = keyIv.slice(32, 48), o = 16; o < bytes.length; o += 16) {
    var plain = gibberishDecryptBlock(bytes.slice(o, o + 16), w);
    for (i = 0; i < 16; i++) out.push(plain[i] ^ prev[i]);
    prev = bytes.slice(o, o + 16);
  }
  var pad = out[out.length - 1];
  for (i = 1; i <= pad; i++) if (pad > 16 || out[out.length - i] != pad) throw new Error('%BadKey%');
  return decodeURIComponent(escape(String.fromCharCode.apply(null, out.slice(0, out.length - pad))));
}

function decryptText(id) {
  var span = document.getElementById(id);
  if (gibberishPassword === null) gibberishPassword = window.prompt('%PleaseEnterThePassword%', '');
  if (gibberishPassword === null) return;
  try {
    span.innerHTML = gibberishDecrypt(span.getAttribute('data'), gibberishPassword);
  } catch (e) {
    gibberishPassword = null;
    window.alert('%InvalidDecryptionKey%');
  }
}
</script>
