#!/bin/bash
# Installs the Debian packages the build, the start and the tests need.
set -e
if ! dpkg -s mono-complete mono-fastcgi-server4 nginx-light python3-aiosmtpd libgdiplus fonts-dejavu-core poppler-utils >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends mono-complete mono-fastcgi-server4 nginx-light python3-aiosmtpd libgdiplus fonts-dejavu-core poppler-utils
fi
