#!/usr/bin/env bash
# Makes a throwaway test PKI with openssl and puts it into the current user's Mono certificate stores.
# It is made once in $TEST_PKI_DIR (default ~/.cache/signature-test-pki) and added to the stores on every run,
# so running it again changes nothing.
set -euo pipefail
dir=${TEST_PKI_DIR:-$HOME/.cache/signature-test-pki}
pass=test
mkdir -p "$dir"

# Mono's store loads no private key whose exponent or CRT values are shorter than their full size.
full_key() {
  openssl rsa -in "$1" -noout -text | awk '/^[a-zA-Z]/ {n = $1} /^ / {gsub(/[ :]/, ""); h[n] = h[n] $0}
    END {for (k in h) {sub(/^00/, "", h[k]); l[k] = length(h[k]) / 2}
      exit !(l["privateExponent:"] == 256 && l["prime1:"] == 128 && l["prime2:"] == 128 &&
        l["exponent1:"] == 128 && l["exponent2:"] == 128 && l["coefficient:"] == 128)}'
}
cd "$dir"

if [ ! -f ca.crl ]; then
  cat > ca.cnf <<'CNF'
[ca]
default_ca = test_ca
[test_ca]
dir = .
database = index.txt
new_certs_dir = .
serial = serial
certificate = ca.pem
private_key = ca.key
default_md = sha256
default_days = 3650
default_crl_days = 3650
policy = any
copy_extensions = none
crl_extensions = crl_ext
[any]
commonName = supplied
[req]
distinguished_name = dn
prompt = no
[dn]
CN = Test Signature CA
[ca_ext]
basicConstraints = critical,CA:true
keyUsage = critical,keyCertSign,cRLSign
subjectKeyIdentifier = hash
[signer]
basicConstraints = CA:false
keyUsage = critical,digitalSignature,nonRepudiation
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid:always
[qualified]
basicConstraints = CA:false
keyUsage = critical,digitalSignature,nonRepudiation
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid:always
1.3.6.1.5.5.7.1.3 = DER:30:0A:30:08:06:06:04:00:8E:46:01:01
[crl_ext]
authorityKeyIdentifier = keyid:always
CNF
  : > index.txt
  echo 1000 > serial
  openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 3650 -config ca.cnf -extensions ca_ext
  # name, extension section, digest, common name
  while read -r name ext md cn; do
    until openssl genrsa -out "$name.key" 2048 2>/dev/null && full_key "$name.key"; do :; done
    openssl req -new -key "$name.key" -out "$name.csr" -subj "/CN=$cn"
    openssl ca -batch -config ca.cnf -extensions "$ext" -md "$md" -in "$name.csr" -out "$name.pem" -notext
    openssl pkcs12 -export -inkey "$name.key" -in "$name.pem" -passout pass:$pass \
      -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -out "$name.pfx"
  done <<'LIST'
qualified qualified sha256 Test Qualified Signer
unqualified signer sha512 Test Unqualified Signer
revoked qualified sha256 Test Revoked Signer
LIST
  openssl ca -batch -config ca.cnf -revoke revoked.pem
  openssl ca -batch -config ca.cnf -gencrl -out ca.crl.pem
  openssl crl -in ca.crl.pem -outform DER -out ca.crl
  openssl x509 -in ca.pem -outform DER -out ca.cer
  # A self-signed certificate that no store trusts.
  openssl req -x509 -newkey rsa:2048 -nodes -keyout selfsigned.key -days 3650 -sha384 -subj "/CN=Test Self Signed" -outform DER -out selfsigned.cer
fi

if [ ! -f intermediate.crl ]; then
  # A signer under an intermediate CA that only the CA store holds, and one under the self-signed certificate.
  sed -e 's/ca\.pem/intermediate.pem/' -e 's/ca\.key/intermediate.key/' -e 's/index\.txt/intermediate.txt/' ca.cnf > intermediate.cnf
  : > intermediate.txt
  openssl req -new -newkey rsa:2048 -nodes -keyout intermediate.key -subj "/CN=Test Intermediate CA" -out intermediate.csr
  openssl ca -batch -config ca.cnf -extensions ca_ext -in intermediate.csr -out intermediate.pem -notext
  until openssl genrsa -out intermediated.key 2048 2>/dev/null && full_key intermediated.key; do :; done
  openssl req -new -key intermediated.key -out intermediated.csr -subj "/CN=Test Intermediate Signer"
  openssl ca -batch -config intermediate.cnf -extensions qualified -in intermediated.csr -out intermediated.pem -notext
  openssl pkcs12 -export -inkey intermediated.key -in intermediated.pem -certfile intermediate.pem -passout pass:$pass \
    -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -out intermediated.pfx
  openssl ca -batch -config intermediate.cnf -gencrl -out intermediate.crl.pem
  openssl crl -in intermediate.crl.pem -outform DER -out intermediate.crl
  openssl x509 -in intermediate.pem -outform DER -out intermediate.cer
  openssl x509 -req -in qualified.csr -CA selfsigned.cer -CAform DER -CAkey selfsigned.key -set_serial 7 -days 3650 -out untrusted.pem
fi

for name in qualified unqualified revoked; do certmgr -add -c -p $pass My "$name.pfx" >/dev/null; done
certmgr -add -c Trust ca.cer >/dev/null
certmgr -add -c CA ca.cer >/dev/null
certmgr -add -crl CA ca.crl >/dev/null
certmgr -add -c CA intermediate.cer >/dev/null
certmgr -add -crl CA intermediate.crl >/dev/null
echo "test PKI in $dir added to the user's stores"
