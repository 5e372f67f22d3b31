#!/bin/sh
# Installs, as root, the Debian packages that the build, the tests and the game need.
set -e
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends \
  libsdl2-2.0-0 libopenal-dev libfreeimage-dev ffmpeg xvfb xauth xdotool
# mgcb's SongProcessor runs ffmpeg and ffprobe under these two names.
ln -sf "$(command -v ffmpeg)" /usr/local/bin/mgcb-ffmpeg
ln -sf "$(command -v ffprobe)" /usr/local/bin/mgcb-ffprobe
